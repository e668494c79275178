/*
 * Lets a logged-in user blank their own salary detail row. Fields f2 through f49 are set to empty
 * strings and userclear to 1, while f1 stays and keeps the row tied to the user. The update
 * matches only a row whose f1 is the caller's openid and whose id is the one given.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LitJson;
public partial class go_clearMySalary : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("power") == "0") tools.writeMessage("{\"result\":\"systemclose\"}");
        if (tools.getWebConfigKeyContent("setup") != "1") tools.writeMessage("{\"result\":\"notsetup\"}");
        JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            int id = Convert.ToInt32(Request.QueryString["id"]);
            //执行清除
            clearMySalary(loginjs["un"].ToString(), id);

        }

        tools.writeMessage(loginjs.ToJson());
    }

    protected void clearMySalary(string openid, int id)
    {
        string returnstr = "";
        string updatesql = "";
        // The loop runs for i = 2 to 49 and gives "f2='',f3='',…,f49='',". The trailing comma is
        // then followed by userclear=1.
        for (int i = 2; i < 50; i++)
        {
            updatesql += "f" + i + "='',";
        }
        string sqlstr = "UPDATE salarydetailtable SET " + updatesql + "userclear=1 WHERE f1='" + openid.Replace("'", "''") + "' AND id=" + id;
        // Success means exactly one row was changed; a wrong id or a row owned by someone else
        // changes 0 rows and gives "err".
        if (SqlHelper.ExecuteSql(sqlstr) == 1)
        {
            returnstr = "{\"result\":\"ok\"}";
        }
        else
        {
            returnstr = "{\"result\":\"err\"}";
        }
        tools.writeMessage(returnstr);
    }



}
