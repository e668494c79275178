/*
 * Sets the accounttype of a target user in ut to the value given in the query string, for callers
 * whose accounttype is "3". It answers ok when exactly one row changed and notfound otherwise.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LitJson;
using NetUtilityLib;
using System.Data.SqlClient;
public partial class go_saveuserlevelset : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() != "3") tools.writeMessage("{\"result\":\"notauth\"}");//权限不足 
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");//未登录 
        }
        saveuserlevelset();
    }

    protected void saveuserlevelset()
    {
        string atp = Request.QueryString["accounttype"];
        string tusr = Request.QueryString["targetuser"];

        // Both query-string values are passed as SqlParameter rather than written into the SQL
        // text.
        SqlParameter[] sp = new SqlParameter[2];
        sp[0] = new SqlParameter("@openid", tusr);
        sp[1] = new SqlParameter("@accounttype", atp);
        string returnstr = "";
        int ret = SqlHelper.ExecuteSql("UPDATE ut SET accounttype=@accounttype WHERE openid=@openid",sp);
        // The update count decides the answer: 1 gives "ok", and 0 (no such openid) gives
        // "notfound".
        returnstr = "{\"result\":\"" + (ret == 1 ? "ok" : "notfound") + "\"}";
        tools.writeMessage(returnstr);
    }
}
