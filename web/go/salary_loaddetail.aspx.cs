/*
 * Returns one user's published salary detail for a given year and month. The page checks the power
 * and setup config keys and the login state. It then takes the user key from the decrypted gzccui
 * cookie and calls loadsalarydetail. That method turns each matching detail row into a list of
 * header/value pairs, marks the row as viewed, and blanks the whole result if the registration
 * check fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using LitJson;

public partial class go_salary_loaddetail : System.Web.UI.Page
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

        JsonData jd = userclass.checkUserLogin_json();

        if (jd["login"].ToString() == "yes")
        {


            string cookieValue = tools.readCookies("gzccui");
            my3des my3des = new my3des();
            string strPlainText = my3des.DecryptString(cookieValue);
            string[] tmpArr = strPlainText.Split('\n');

            // Convert.ToInt32 turns a missing y or m into 0.
            int year = Convert.ToInt32(Request.QueryString["y"]);
            int month = Convert.ToInt32(Request.QueryString["m"]);
            string uid = tmpArr[1];
            tools.writeMessage(loadsalarydetail(uid, year, month));


        }


        // The serialized login-check result is written after the branch above, whether or not the
        // user is logged in.
        tools.writeMessage(jd.ToJson());
    }







    protected string loadsalarydetail(string uid, int year, int month)
    {
        JsonData jd = new JsonData();
        JsonData jdb = new JsonData();
        string retJson = "";

        // Single quotes are doubled because uid is placed inside a quoted SQL literal.
        string safeUid = uid == null ? null : uid.Replace("'", "''");
        // The join keeps only rows whose parent SalaryTable has Status=1, and the result is capped
        // at 100 rows.
        DataTable dt = SqlHelper.Query("SELECT TOP 100 * FROM SalaryDetailTable SDT INNER JOIN SalaryTable ST ON ST.id=SDT.TableID WHERE SDT.f1='" + safeUid + "' AND  SDT.month=" + month + " AND SDT.year=" + year + " AND ST.Status=1 ORDER BY SDT.Year,SDT.Month DESC");

        if (dt.Rows.Count >= 1)
        {
            string[] tablehead = new string[0];
            int intCurCol = 0;
            jd["data"] = new JsonData();
            JsonData tjd = new JsonData();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                jdb = new JsonData();

                // Backslashes are removed before splitting on newline. Each header at index i
                // pairs with column f(i+1), so the headers "Name\nBase" read f1 and f2.
                tablehead = dr["tablehead"].ToString().Replace(@"\", "").Split('\n');

                jdb["unitsid"] = dr["UnitsID"].ToString();
                jdb["year"] = dr["year"].ToString();
                jdb["un"] = dr["uid"].ToString();
                jdb["month"] =dr["month"].ToString();
                // The dddd part prints the weekday name in the current thread culture.
                jdb["createdate"] = Convert.ToDateTime(dr["createdate"]).ToString("yyyy年MM月dd日 HH点(dddd)");
                jdb["tablecontent"] = new JsonData();


                intCurCol = 0;
                for (; intCurCol < tablehead.Length; intCurCol++)
                {
                    tjd = new JsonData();
                    tjd["field"] = tablehead[intCurCol];
                    // Double quotes in values become single quotes.
                    tjd["value"] = dr["f" + Convert.ToString(intCurCol + 1)].ToString().Replace("\"", "'");

                    jdb["tablecontent"].Add(tjd);
                }
                // Viewed is set in the database, but the viewed value returned below comes from
                // the row as it was read, so the first load still reports the old value.
                SqlHelper.ExecuteSql("UPDATE SalaryDetailTable SET Viewed=1 WHERE ID=" + dr["id"]);
                jdb["audit"] = dr["audit"].ToString();
                jdb["viewed"] = dr["viewed"].ToString();
                jdb["userclear"] = dr["userclear"].ToString();
                jdb["hiddeninput"] = "1";
                jdb["hiddenform"] = "1";
                jdb["id"] = dr["id"].ToString();
                jdb["tableid"] = dr["tableid"].ToString();
                // The ok and bad fields carry CSS class strings for the confirm buttons.
                jdb["ok"] = "glyphicon glyphicon-ok-sign confirmbt confirmok_normal";
                jdb["bad"] = "glyphicon glyphicon-remove confirmbt confirmbad_normal ";
                jd["data"].Add(jdb);
            }
            jd["result"] = "ok";
        }
        else
        {
            jd["result"] = "notdata";
            jd["data"] = "";
        }
        jd["login"] = "yes";
        retJson = jd.ToJson();
        retJson = retJson.Replace("\r", "");
        retJson = retJson.Replace("\n", "");

        soft sf = new soft();
        JsonData regjd = sf.checkRegInfo();
        // When registration info is not "ok", the whole payload is replaced with {"result":"bad"}.
        // The Viewed updates above have already run by then.
        if(regjd["result"].ToString()!="ok"){
            jd = new JsonData();
            jd["result"]="bad";
        }


        return jd.ToJson();
    }

    protected string getSalaryMemo(int tableid)
    {
        string strMemo = "";
        // Takes the first art row for the table and appends its creation date. When no row exists,
        // it returns the fixed text shown in the else branch.
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM art WHERE tableid=" + tableid);
        if (dr != null)
        {
            strMemo = dr["artcontent"].ToString() + "(发布日期:" + dr["createdate"].ToString() + ")";
        }
        else
        {
            strMemo = "无";
        }
        return strMemo;


    }

    
}
