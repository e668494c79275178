/*
 * Deletes a salary table and its detail rows for the logged-in user. Page_Load reads tableid and
 * answers accounttype "1" and anonymous callers with a JSON result. delsalarytable removes the
 * salarytable row only where uid equals the caller's un, and clears salarydetailtable only when
 * that delete affected a row.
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

public partial class go_salarytable_del : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        int tableid = Convert.ToInt32(Request.QueryString["tableid"]);

        JsonData userdata = userclass.checkUserLogin_json();
        if (userdata["login"].ToString() == "yes")
        {
            if (userdata["accounttype"].ToString() == "1")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        tools.writeMessage(this.delsalarytable(tableid, userdata["un"].ToString()));
    }

    protected string delsalarytable(int tableid, string un)
    {
        string re = "ok";

        // Checking the row count first means another user's table id deletes nothing, and its
        // detail rows stay in place.
        if (SqlHelper.ExecuteSql("DELETE FROM salarytable WHERE id=" + tableid.ToString() + " AND uid='" + un.Replace("'", "''") + "'") > 0)
            SqlHelper.ExecuteSql("DELETE FROM salarydetailtable WHERE tableid=" + tableid.ToString());

        // Plain text ok is returned in every case, not JSON.
        return re;
    }
}
