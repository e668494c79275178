/*
 * Returns, as JSON, the salary entries of the logged-in user: each salarydetailtable row whose f1
 * equals the user's openid. Each entry gives year, month, total, table id and the audit, userclear
 * and viewed flags. Page_Load checks the power and setup switches before it checks the login.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data;
using LitJson;

public partial class go_salary_load : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("power") == "0") tools.writeMessage("{\"result\":\"systemclose\"}");
        if (tools.getWebConfigKeyContent("setup") != "1") tools.writeMessage("{\"result\":\"notsetup\"}");
        JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            tools.writeMessage(loadsalary(loginjs["un"].ToString()));
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

    }

    protected string loadsalary(string uid)
    {
        JsonData jdatapack = new JsonData();
        JsonData salarylist = new JsonData();
        jdatapack["list"] = new JsonData();
        DataTable dt = SqlHelper.Query("SELECT totalsalary,tableid,year,month,audit,userclear,viewed FROM salarydetailtable WHERE f1='" + uid.Replace("'", "''") + "'");
        foreach (DataRow dr in dt.Rows)
        {
            salarylist = new JsonData();
            // Rows whose year is NULL are left out of the list.
            if (!Convert.IsDBNull(dr["year"]))
            {
                salarylist["year"] = Convert.ToInt32(dr["year"]);
                salarylist["month"] = Convert.ToInt32(dr["month"]);
                salarylist["totalsalary"] = dr["totalsalary"].ToString();
                // A NULL flag is reported as 0, so the client always gets a number for audit,
                // userclear and viewed.
                salarylist["audit"] = Convert.IsDBNull(dr["audit"]) ? 0 : Convert.ToInt32(dr["audit"]);//审核状态
                salarylist["userclear"] = Convert.IsDBNull(dr["userclear"]) ? 0 : Convert.ToInt32(dr["userclear"]);//用户自行删除
                salarylist["viewed"] = Convert.IsDBNull(dr["viewed"]) ? 0 : Convert.ToInt32(dr["viewed"]);//如果用户查看后跟上已读图标;
                // The table id is included so the client can ask for that row's details and
                // message thread.
                salarylist["tableid"] = Convert.ToInt32(dr["tableid"]);

                jdatapack["list"].Add(salarylist);
            }
        }
        // "list" becomes null only when the query returned no rows. If every row was skipped for a
        // NULL year, it stays the JsonData created above.
        if (dt.Rows.Count == 0) jdatapack["list"] = null;
        jdatapack["result"] = "ok";
        return jdatapack.ToJson();
    }
}
