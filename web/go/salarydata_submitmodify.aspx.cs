/*
 * Saves one edited cell of a salary detail row. Page_Load reads tableid, id, column number c and
 * value from the form. savemodify checks that the salary table belongs to the user, refuses rows
 * with audit=1, and updates column f<c>. The result is JSON, or an empty string when the column is
 * out of range.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LitJson;

public partial class go_salarydata_submitmodify : System.Web.UI.Page
{
 

    protected void Page_Load(object sender, EventArgs e)
    {
        int tableid = Convert.ToInt32(Request.Form["tableid"]);
        int id = Convert.ToInt32(Request.Form["id"]);
        int col = Convert.ToInt32(Request.Form["c"]);
        string value = Request.Form["value"];
        JsonData result = userclass.checkUserLogin_json();

        if (result["login"].ToString() == "yes")
        {

            string userdata = tools.readCookies("gzccui");
            my3des md3 = new my3des();
            string[] userinfoarray = my3des.DecryptString(userdata).Split('\n');
        }
        else
        {
            tools.writeMessage("notlogin");
        }

        tools.writeMessage(savemodify(tableid, id, col, value,result["un"].ToString()));
    }
    

    protected  string savemodify(int tableid, int id,int col,string value,string openid)
    {
        // col is spliced into the column name of the UPDATE, so this range is what limits it to
        // f1..f50.
        if (col<1||col>50)
        {
            return "";
        }

        string msgjson = "";
        SqlParameter[] par;

        if (SqlHelper.GetSingle("SELECT TOP 1 id FROM salarytable WHERE id=" + tableid + " AND uid='" + (openid ?? "").Replace("'", "''") + "'") != null)
        {
            // The audit check looks up the detail row by id alone, without tableid.
            if (SqlHelper.GetSingle("SELECT TOP 1 f1 FROM salarydetailtable WHERE id=" + id + " AND audit=1") != null)
            {
                msgjson = "{\"result\":\"err\",\"msg\":\"已确认的工资不能修改\"}";
                return msgjson;

            }

            par = new SqlParameter[3];
            par[0] = new SqlParameter("@tableid", tableid);
            par[1] = new SqlParameter("@id", id);
            // Straight quotes become typographic ones before HTML encoding, so 5'00 is stored as
            // 5’00.
            par[2] = new SqlParameter("@value", Server.HtmlEncode(value.Replace("\"","“").Replace("'","’")));
            SqlHelper.GetSingle("SELECT audit FROM salarydetailtable WHERE tableid=@tableid AND id=@id", par);
            // ok is returned only when exactly one row matches both tableid and id.
            if (SqlHelper.ExecuteSql("UPDATE salarydetailtable SET f" + col + "=@value WHERE tableid=@tableid AND id=@id", par) == 1)
            {
                msgjson = "{\"result\":\"ok\",\"msg\":\"\"}";
            }
            else
            {
                // The echoed value is the form text as sent, before the quote replacement and
                // encoding.
                msgjson = "{\"result\":\"err\",\"msg\":\"\",\"value\":\"" + value + "\"}";

            }

        }
        else
        {
            msgjson = "{\"result\":\"err\",\"msg\":\"发生错误\"}";
        }

        return msgjson;
    }
}
