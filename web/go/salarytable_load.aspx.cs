/*
 * Lists up to 1000 salary tables owned by the user, highest ID first, as JSON holding each table's
 * numeric settings and title. Page_Load runs the login check, writing notauth for account type
 * "1", and reads the y and m query values, which it does not pass to loadsalarytable.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LitJson;

public partial class go_salarytable_load : System.Web.UI.Page
{
 
    
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData result = userclass.checkUserLogin_json();
        if (result["login"].ToString() == "yes")
        {
            if (result["accounttype"].ToString() == "1")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        int year = Convert.ToInt32(Request.QueryString["y"]);
        int month = Convert.ToInt32(Request.QueryString["m"]);
        tools.writeMessage(loadsalarytable(result["un"].ToString()));
    }

    protected string loadsalarytable(string un)
    {
        JsonData targetlist = new JsonData();
        JsonData jd = new JsonData();
       
        string sqlstr = "SELECT TOP 1000 * FROM salarytable WHERE uid='" + (un ?? "").Replace("'", "''") + "' ORDER BY id desc";


        targetlist["list"] = new JsonData();
        DataTable dt = SqlHelper.Query(sqlstr);
        foreach (DataRow dr in dt.Rows)
        {
            jd = new JsonData();
            // id, year, month and status are converted without a DBNull check, and Convert.ToInt32
            // throws on DBNull, so these columns must hold values.
            jd["id"] = Convert.ToInt32(dr["id"]);
            jd["year"] = Convert.ToInt32(dr["year"]);
            jd["month"] = Convert.ToInt32(dr["month"]);
          
            jd["status"] = Convert.ToInt32(dr["status"]);
           
            if (Convert.IsDBNull(dr["issuedate"]))
            {
                jd["issuedate"] = "";
            }
            else
            {
                // yyMMdd gives six digits, two each for year, month and day.
                jd["issuedate"] = Convert.ToDateTime(dr["issuedate"]).ToString("yyMMdd");
            }

            // Null settings become 0 so the client always receives numbers for these fields.
            jd["datastartrow"] =Convert.IsDBNull( dr["datastartrow"])?0: Convert.ToInt32(dr["datastartrow"]);
            jd["mobcolumnindex"] = Convert.IsDBNull(dr["mobcolumnindex"]) ? 0 :Convert.ToInt32(dr["mobcolumnindex"]);
            jd["rownum"] = Convert.IsDBNull(dr["rownum"]) ? 0 : Convert.ToInt32(dr["rownum"]);
            jd["colnum"] = Convert.IsDBNull(dr["colnum"]) ? 0 : Convert.ToInt32(dr["colnum"]);
            jd["totalColumn"] = Convert.IsDBNull(dr["totalColumn"]) ? 0 : Convert.ToInt32(dr["totalColumn"]);
            jd["dataendrow"] = Convert.IsDBNull(dr["dataendrow"]) ? 0 : Convert.ToInt32(dr["dataendrow"]);
            jd["headrow"] = Convert.IsDBNull(dr["headrow"]) ? 0 : Convert.ToInt32(dr["headrow"]);
           
            jd["title"] = Convert.ToString( dr["title"]) ;
            targetlist["list"].Add(jd);
        }

        // With no tables, list is sent as null rather than an empty array.
        if (dt.Rows.Count == 0)
        {
            targetlist["list"] = null;

        }

        return targetlist.ToJson();

    }



}
