/*
 * Downloads an update package to temp/gzccupdate.zip, the file update_doupdate.aspx later unpacks.
 * After the same login and account-type checks, Page_Load fetches the published update list from
 * the address soft.addr("checkupdateaddr") gives. It compares the first entry's downaddr with the
 * downaddr query value and passes the requested URL to DownLoad, which streams it to disk and
 * writes an ok or err JSON result.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Net;


public partial class go_update_down : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //判断用户是否登陆
        LitJson.JsonData data = userclass.checkUserLogin_json();
        if (data["login"].ToString() == "yes")
        {
            //判断用户权限（管理员）
            if (data["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        string localpath = Server.MapPath("temp/gzccupdate.zip");

        string downaddr = Request.QueryString["downaddr"];
        //只下载平台公布的升级包
        string listedaddr = "";
        try
        {
            // A new Guid in the query string makes each list request URL distinct; if fetching or
            // parsing fails, listedaddr stays empty.
            listedaddr = LitJson.JsonMapper.ToObject(tools.getWebContent(soft.addr("checkupdateaddr") + "?" + Guid.NewGuid(), true, ""))["list"][0]["downaddr"].ToString();
        }
        catch (Exception)
        {
        }
        if (downaddr != listedaddr) tools.writeMessage("{\"result\":\"err\"}");
        DownLoad(downaddr, localpath, "zip");
    }

    public static void DownLoad(string url, string path, string contentType)
    {
        string result = "";
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The body is written byte for byte to path in 512-byte chunks, and FileMode.Create
            // replaces any earlier file there.
            request.ServicePoint.Expect100Continue = false;
            request.Method = "GET";
            request.KeepAlive = true;
            request.ContentType = contentType;

            //获连接后的方法
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (System.IO.Stream stream = response.GetResponseStream())//打开文件流
                {
                    //创建文件  
                    using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        //循环缓冲读取流并写入流  
                        byte[] by = new byte[512];
                        int size = 0;
                        while ((size = stream.Read(by, 0, by.Length)) > 0)//size等于0表示已经读取完了  
                        {
                            fs.Write(by, 0, size);//将数据写入创建好的文件中  
                        }
                    }
                }
            }

            result = "{\"result\":\"ok\"}";

        }
        catch (Exception)
        {
            // Any failure, from building the request to writing the file, gives the same err
            // result with no detail.
            result = "{\"result\":\"err\"}";
        }
        tools.writeMessage(result);
    }
}
