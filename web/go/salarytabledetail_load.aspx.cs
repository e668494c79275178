/*
 * Returns one salary table and its rows as JSON to the table's owner, after checking login and
 * that the account type is not 1. loadsalarytabledetail finds the table by tid and owner, splits
 * its stored header text into column names, and joins detail rows to user data. It then builds a
 * JSON object with month, year, status, datanum, createdate, head and list. An XML string is built
 * alongside, but only the JSON is returned.
 */
using System;
using System.Data;

public class go_salarytabledetail_load : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if(loginjs["login"].ToString()=="yes")
        {
            if(loginjs["accounttype"].ToString()=="1")
            {
                tools.writeMessage(@"{""result"":""notauth""}");
            }
        }
        else
        {
            tools.writeMessage(@"{""result"":""notlogin""}");
        }

        tools.writeMessage(loadsalarytabledetail(Convert.ToInt32(Request.QueryString["tid"]), loginjs["un"].ToString()));
    }

    protected string loadsalarytabledetail(int tableid, string un)
    {
        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        strb.Append(@"<?xml version=""1.0""?>");
        strb.Append(@"<r>");
        #region 新的读取方式
        LitJson.JsonData tbljson = new LitJson.JsonData();
        LitJson.JsonData trjson = new LitJson.JsonData();
        tbljson["list"] = new LitJson.JsonData();
        tbljson["head"] = new LitJson.JsonData();
        // Only a table whose uid equals the caller's un is found; otherwise list is set to null.
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM SalaryTable WHERE  id="+tableid.ToString()+" AND uid='"+un+"'");
        string strsql;
        if(dr!=null)
        {
            // Headers are separated by newlines, and trailing newlines are trimmed so no empty
            // last column appears. For example, "Name\nBase\n" gives two headers.
            string[] tablehead = dr["tablehead"].ToString().TrimEnd('\n').Split('\n');

            // The LEFT JOIN keeps detail rows whose f1 matches no user; their nickname, ico and
            // userclear come back as DBNull.
            strsql = "SELECT SDT.*,UT.nickname,ut.ico,userclear FROM SalaryDetailTable SDT LEFT JOIN UT ON UT.openid=sdt.f1 WHERE TableID=" + tableid;

            DataTable datadt = SqlHelper.Query(strsql);
            strb.Append("<info datanum='"+datadt.Rows.Count+"' createdate='"+dr["createdate"]+"' m='"+dr["month"]+"' y='"+dr["year"]+"'></info>");
            tbljson["month"] = Convert.ToInt32(dr["month"]);
            tbljson["year"] = Convert.ToInt32(dr["year"]);
            tbljson["status"] = Convert.ToInt32(dr["status"]);
            tbljson["datanum"] = datadt.Rows.Count;
            // The "D" format is the current culture's long date pattern.
            tbljson["createdate"] = Convert.ToDateTime(dr["createdate"]).ToString("D");

            for (int i = 0; i < tablehead.Length; i++)
            {
                strb.Append("<th>" + tablehead[i] + "</th>");
                tbljson["head"].Add(tablehead[i]);
            }
            foreach (DataRow tr in datadt.Rows)
            {
                trjson = new LitJson.JsonData();
                strb.Append(@"<i id='"+tr["id"]+@"' viewed='" + tr["viewed"] + @"' y='" + tr["year"] + @"' m='" + tr["month"] + @"'>");
                strb.Append("<nickname>" + Server.HtmlEncode(tr["nickname"].ToString()) + "</nickname>");
                strb.Append("<ico>" + tr["ico"] + "</ico>");
                strb.Append("<totalsalary>" + tr["totalsalary"] + "</totalsalary>");
                strb.Append("<userclear>" + tr["userclear"] + "</userclear>");
                
                trjson["id"] = Convert.ToInt32(tr["id"]);
                trjson["audit"] = tr["audit"].ToString();
                // A missing viewed or userclear becomes 0 instead of throwing on DBNull.
                trjson["viewed"] = (Convert.IsDBNull(tr["viewed"]) ? 0 : Convert.ToInt32(tr["viewed"]));
                trjson["year"] = Convert.ToInt32(tr["year"]);
                trjson["month"] = Convert.ToInt32(tr["month"]);
                trjson["userclear"] = (Convert.IsDBNull(tr["userclear"]) ? 0 : Convert.ToInt32(tr["userclear"]));
                trjson["totalsalary"] = tr["totalsalary"].ToString();
                
                trjson["value"] = new LitJson.JsonData();
                // Values are read from f1 up to the header count, so two headers read f1 and f2.
                // The table must have at least that many f columns. Values are HTML-encoded in the
                // JSON as well.
                for (int i = 1; i <= tablehead.Length; i++)
                {
                    strb.Append("<i"+i+">"+Server.HtmlEncode(tr["f"+i.ToString()].ToString())+"</i"+i+">");
                    trjson["value"].Add(Server.HtmlEncode(tr["f" + i.ToString()].ToString()));
                }
                strb.Append(@"</i>");
                tbljson["list"].Add(trjson);
            }
            // A table with no rows gives list null rather than an empty array.
            if (datadt.Rows.Count == 0)
            {
                tbljson["list"] = null;
            }
        }
        else
        {
            strb.Append("<m>notfound</m>");
            tbljson["list"] = null;
        }
        
        strb.Append(@"</r>");
        return tbljson.ToJson();
        #endregion
    }
}
