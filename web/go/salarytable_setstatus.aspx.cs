/*
 * Toggles the status of a salary table owned by the logged-in user. Page_Load reads tableid and
 * status and applies the same login and accounttype "1" checks as the delete page. setstatus then
 * flips the stored status in SQL, keyed by id and the caller's uid.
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

public partial class go_salarytable_setstatus : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        int tableid = Convert.ToInt32(Request.QueryString["tableid"]);
        int status = Convert.ToInt32(Request.QueryString["status"]);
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

        tools.writeMessage(this.setstatus(tableid, status,userdata["un"].ToString()));
    }



    protected string setstatus(int tableid,int status,string un)
    {
        // The reply is ok even when no row matched.
        string re = "{\"result\":\"ok\"}";
        // ABS(status-1) maps 0 to 1 and 1 to 0, while a stored 2 would become 1.
        SqlHelper.ExecuteSql("UPDATE salarytable SET status=ABS(status-1) WHERE id=" + tableid.ToString() + " AND uid='"+un.Replace("'", "''")+"'");
        return re;
    }
}
