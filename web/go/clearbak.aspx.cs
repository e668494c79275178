/*
 * Deletes every file in the dbbak folder beside this page and reports how many files were removed.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using LitJson;
using System.IO;

public partial class go_clearbak : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData jd = userclass.checkUserLogin_json();

        if (jd["login"].ToString() == "yes")
        {
            if (jd["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }




        clearbak();
    }


    protected void clearbak()
    { 
         
       // MapPath resolves dbbak relative to this page's folder.
       string savePath = Server.MapPath("dbbak");
       DirectoryInfo di = new DirectoryInfo(savePath);
       int num=0;
       // GetFiles lists only top-level files, so subfolders and their contents are left in place.
       foreach (FileInfo fi in di.GetFiles())
        {
            fi.Delete();
            num++;

        }
       // Example: three deleted files yield {"result":"ok","num":3}.
       tools.writeMessage("{\"result\":\"ok\",\"num\":" + num.ToString() + "}");
    }
}
