/*
 * Asks a remote service how many SMS messages remain and relays its reply unchanged; only account
 * type 3 is allowed through the checks. The request is a GET to the configured querysmsaddr
 * carrying the software id, a timestamp, and s, the MD5 of id, timestamp and the configured
 * signkey concatenated.
 */
using System;

public class go_querysmsnum : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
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

        querysmsnum();
    }

    protected void querysmsnum()
    {
        string url = soft.addr("querysmsaddr");
        long ts = timehelp.ConvertDateTimeToInt(DateTime.Now);
        LitJson.JsonData sid = soft.getSoftInfo();
        url = url + "?id=" + sid["id"].ToString() + "&ts=" + ts + "&s=" + tools.MD5(sid["id"].ToString() + ts.ToString() + tools.getWebConfigKeyContent("signkey"));
        tools.writeMessage(tools.getWebContent(url,true,""));
    }
}
