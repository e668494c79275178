/*
 * Forwards the addr query value to the platform address configured as savegzcchomeaddr and relays
 * the reply. Page_Load checks the login and accounttype "3". savegzcchomeaddr signs id, timestamp
 * and addr with signkey and then issues the request.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using System.Web.Configuration;

public partial class go_savegzcchomeaddr : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData userdata = userclass.checkUserLogin_json();
        if (userdata["login"].ToString() == "yes")
        {
            if (userdata["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        this.savegzcchomeaddr();
    }

    protected void savegzcchomeaddr()
    {

        string signkey = tools.getWebConfigKeyContent("signkey");
        string regcode = tools.getWebConfigKeyContent("regcode");

        string platformaddr = soft.addr("savegzcchomeaddr");
        string addr = Request.QueryString["addr"];
        long ts = timehelp.ConvertDateTimeToInt(DateTime.Now);
        JsonData sd = soft.getSoftInfo();
        // addr is URL-encoded in the query but hashed raw, so the signature covers the decoded
        // text. For example, "a b" is sent as a+b and signed as "a b", giving MD5 of id, ts, "a b"
        // and the key in that order.
        platformaddr = platformaddr + "?id=" + sd["id"] + "&ts=" + ts + "&addr=" + Server.UrlEncode(addr) + "&s=" + tools.MD5(sd["id"] + "" + ts + addr + signkey);
        
        string respstr = "";
        try
        {
            respstr = tools.getWebContent(platformaddr, true, "");
        }
        catch (Exception)
        {
            // A failed HTTP call reaches the browser as result err instead of an exception.
            respstr = "{\"result\":\"err\"}";
        }
        tools.writeMessage(respstr);
    }
}
