/*
 * Forwards an invoice request from an account type 3 user to a remote service and relays its
 * reply. It reads the invoice and delivery fields from the form and probes the configured
 * invoiceaddr once. It then posts those fields with the software id, a timestamp and an MD5
 * signature, and writes the raw response body back.
 */
using System;

public class go_submitinvoice : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() != "3")
            {
                tools.writeMessage(@"{""result"":""notauth""}");
            }
        }
        else
        {
            tools.writeMessage(@"{""result"":""notlogin""}");
        }


        submitinvoice();
    }

    protected void submitinvoice()
    {
        string title = Request.Form["title"];
        string code = Request.Form["code"];
        string addr = Request.Form["addr"];
        string bank = Request.Form["bank"];
        string express_linkman = Request.Form["express_linkman"];
        string express_tel = Request.Form["express_tel"];
        string express_addr = Request.Form["express_addr"];

        string signkey = tools.getWebConfigKeyContent("signkey");
        string regcode = tools.getWebConfigKeyContent("regcode");
        
        string url = soft.addr("invoiceaddr");
        long ts = timehelp.ConvertDateTimeToInt(DateTime.Now);
        LitJson.JsonData sid = soft.getSoftInfo();

        //预获取网页用来检查网络是否畅通
        try
        {
            // Any exception from this probe is ignored, so a failure here does not stop the POST
            // below; errors from the POST itself are not caught.
            tools.getWebContent(url, true, "");
        }
        catch (Exception)
        {

        }

        // s is the MD5 of the id, then the timestamp, then signkey, matching querysmsnum and
        // sendsms.
        string content = "id=" + sid["id"].ToString() + "&ts=" + ts + "&s=" + tools.MD5(sid["id"].ToString() + ts.ToString() + signkey);
        // Each field is URL-encoded so &, = or spaces in it stay inside its own value.
        content += "&title="+Server.UrlEncode(title);
        content += "&code="+Server.UrlEncode(code);
        content += "&addr="+Server.UrlEncode(addr);
        content += "&bank="+Server.UrlEncode(bank);
        content += "&express_linkman="+Server.UrlEncode(express_linkman);
        content += "&express_tel="+Server.UrlEncode(express_tel);
        content += "&express_addr="+Server.UrlEncode(express_addr);
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        request.ContentType = "application/x-www-form-urlencoded";
        request.Method = "POST";
        byte[] bs = System.Text.Encoding.UTF8.GetBytes(content);
        
        // ContentLength is the UTF-8 byte count, which for Chinese text is larger than the
        // character count.
        request.ContentLength = bs.Length;
        using (System.IO.Stream reqStream = request.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }

        System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
        System.IO.Stream stream = response.GetResponseStream();
        string strResut = "";
        using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
        {
            strResut = sr.ReadToEnd();
        }
        tools.writeMessage(strResut);
    }
}
