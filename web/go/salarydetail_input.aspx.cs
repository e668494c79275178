/*
 * Inserts one salary detail row into salarydetailtable from the newline-separated form field "v",
 * for table "tid" owned by the user. The year and month come from that salarytable row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using LitJson;
public partial class go_salarydetail_input : System.Web.UI.Page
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

            tools.writeMessage(savesalarydetail(result["un"].ToString()));
        }
        protected string savesalarydetail(string un)
        {

        int tid = Convert.ToInt32( Request.Form["tid"]);
        string senddata = Request.Form["v"];
        string[] arr_r;
        // Each line becomes one column in order. "A\nB\nC" fills f1=A, f2=B and f3=C.
        arr_r = senddata.Split('\n');
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM salarytable WHERE id=" + tid + " AND uid='"+un.Replace("'", "''")+"'");


      

        SqlParameter[] par = new SqlParameter[arr_r.Length];
        String par_str = "";
        String arr_str = "";
        // totalcolumn names the f column that holds the total. The VALUES list reuses that
        // parameter, so with totalcolumn 3 the totalsalary column receives @f3, which is "C". The
        // posted data therefore needs at least that many lines, or @fN has no parameter.
        string totalcolumn = "f" + dr["totalcolumn"];
        for (int i = 0; i < arr_r.Length; i++)
        {

            par[i] = new SqlParameter("@f" + Convert.ToString(i + 1), arr_r[i]);
            par_str = par_str + "f" + Convert.ToString(i + 1) + ",";
            arr_str = arr_str + "@f" + Convert.ToString(i + 1) + ",";
        }
        par_str +="totalsalary,";
        arr_str = arr_str + "@" +totalcolumn+ ",";
        SqlHelper.ExecuteSql("INSERT INTO salarydetailtable(" + par_str + "tableid,year,month) VALUES(" + arr_str + tid+"," + dr["year"] + "," + dr["month"] + ")", par);

        return "{\"result\":\"ok\"}";
        }
    }
