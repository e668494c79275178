/*
 * Deletes salary detail rows from one salary table for the comma-separated values posted as mob.
 * Page_Load runs the login and account-type checks and then calls delSalaryDetail. delSalaryDetail
 * confirms the table id belongs to the caller's un, deletes matching rows one value at a time, and
 * reports the total count.
 */
using System;
using System.Data;

public class admin_salarydetail_del : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() == "1")
            {
                tools.writeMessage(@"{""result"":""notauth""}");
            }
        }
        else
        {
            tools.writeMessage(@"{""result"":""notlogin""}");
        }

        delSalaryDetail(loginjs["un"].ToString());
    }

    protected void delSalaryDetail(string openid)
    {
        int tableid = Convert.ToInt32(Request.Form["tableid"]);
        // This lookup finds the table only when its uid equals the caller id passed in as openid.
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM salarytable WHERE id=" + tableid + " AND uid='" + openid + "'");
        if (dr == null)
        {
            tools.writeMessage(@"{""result"":""notfound""}");
        }
        string mob = Request.Form["mob"];
        string[] mobarr = mob.Split(',');
        int numi = 0;
        // Empty parts from leading, trailing or doubled commas are skipped. For example, "a,,b,"
        // splits into four parts and runs two deletes. numi adds up each ExecuteSql return, so if
        // a removes 1 row and b removes 0, num is "1".
        for (int i = 0; i < mobarr.Length; i++)
        {
            if (mobarr[i] != "")
            {
                numi+=SqlHelper.ExecuteSql("DELETE FROM salarydetailtable WHERE tableid=" + tableid + " AND f1=@f1", new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@f1", mobarr[i]) });
            }

        }
        tools.writeMessage(@"{""result"":""ok"",""num"":""" + numi + @"""}");
    }
}
