/*
 * Lets an account type 3 user flip another user's status flag, where the target is the targetuser
 * query value, and replies ok or notfound.
 */
using System;

public class go_setuserstatus : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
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

        setuserstatus();
    }

    protected void setuserstatus()
    {
        string jsonstr="";
        string targetuser=Request.QueryString["targetuser"];
        // ABS(status-1) swaps 0 and 1; other values map to their distance from 1, so 2 becomes 1.
        // Only exactly one updated row counts as ok.
        if (SqlHelper.ExecuteSql("UPDATE ut SET status=ABS(status-1) WHERE openid=@openid", new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@openid", targetuser) }) == 1)
        {
            jsonstr=@"{""result"":""ok""}";
        }
        else
        {
            jsonstr=@"{""result"":""notfound""}";
        }
        tools.writeMessage(jsonstr);
    }
}
