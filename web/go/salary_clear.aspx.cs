/*
 * Blanks a logged-in user's own salary detail row. clearsalary sets userclear to "1" and empties
 * f2..f50 where f1 equals the user's "un" value and tableid matches the query. Page_Load first
 * writes status messages based on the "power" and "setup" config keys, and it writes the login
 * JSON after clearing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LitJson;
using System.Data.SqlClient;
public partial class go_salary_clear : System.Web.UI.Page
{
   
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("power") == "0")
        {
            tools.writeMessage("{\"result\":\"systemclose\"}");
        }
        if (tools.getWebConfigKeyContent("setup") != "1")
        {
            tools.writeMessage("{\"result\":\"notsetup\"}");
        }
        JsonData result = userclass.checkUserLogin_json();
        if (result["login"].ToString() == "yes")
        {
          
          clearsalary(result["un"].ToString(),Request.QueryString["tableid"]);
           
        }
        tools.writeMessage(result.ToJson());
    }
    protected void clearsalary(string openid, string tableid)
    {
       
       
        JsonData jd = new JsonData();

    
        // The 52 slots hold openid, userclear and tableid, then f2..f50 at indexes 3..51 through
        // i+1 (i=2 goes to par[3]). f1 is never cleared because it holds the user match.
        SqlParameter[] par = new SqlParameter[52];
        par[0] = new SqlParameter("@openid", openid);
      
        par[1] = new SqlParameter("@userclear", "1");
        par[2] = new SqlParameter("@tableid", tableid);
        string str = "";
        for (int i = 2; i <= 50; i++)
        {

            par[i + 1] = new SqlParameter("@f"+i, "");
            str += ",f" + i + "=@f" + i ;


        }

        int result;

        result = SqlHelper.ExecuteSql("UPDATE salarydetailtable SET userclear=@userclear"+str+" WHERE f1=@openid AND tableid=@tableid", par);
       


            // ok is returned only when exactly one row changes. No match, or several rows for the
            // same user and table, gives notfound.
            if (result == 1)
            {
                jd["result"] = "ok";

            }
            else
            {
                jd["result"] ="notfound";

            }
       



            tools.writeMessage(jd.ToJson());
    }
}
