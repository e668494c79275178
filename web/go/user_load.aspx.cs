/*
 * Returns one page of the user list as JSON for an administrator. Page_Load checks the login and
 * accounttype "3", then passes currpage, ps and v to loaduserlist. loaduserlist counts the
 * matching users and selects the page by UID. It adds paging totals and the usernum and
 * usernum_curr counts from soft.checkRegInfo, then maps each row with a label for its account
 * type.
 */
using System;
using System.Data;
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
using System.Linq;

public partial class go_user_load : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData userdata = userclass.checkUserLogin_json();
        if (userdata["login"].ToString() == "yes")
        {
            if (userdata["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }
        int p = Convert.ToInt32(Request.QueryString["currpage"]);
        int ps = Convert.ToInt32(Request.QueryString["ps"]);
        string v = Request.QueryString["v"];
        string condition = Request.QueryString["condition"];
        // An empty condition is passed, so loaduserlist filters with 0=0, and v becomes the openid
        // filter.
        tools.writeMessage(loaduserlist(p, ps, "", v));
    }

    protected string loaduserlist(int p, int ps,string condition,string openid) 
    {
        // 0=0 is a WHERE clause that is always true, used when there is no condition.
        condition = condition == "" ? " 0=0 " : condition;
        JsonData jd = new JsonData();
        JsonData tmpjd=new JsonData(); 
        int usercount = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM ut WHERE " + condition + (string.IsNullOrEmpty(openid) ? "" : " AND openid='" + openid.Replace("'", "''") + "'")));
        
        var sql = "SELECT TOP " + ps + " * FROM (SELECT TOP " + Convert.ToString(p * ps) + " * FROM UT WHERE " +condition+ " ORDER BY UID DESC ) AS TT ORDER BY UID";
        if (!string.IsNullOrEmpty(openid))
        {
            // Paging counts back from the oldest UID. The inner query takes the first usercount -
            // ps*(p-1) UIDs in ascending order, and its max is the newest UID for page p. The
            // outer query then takes ps rows at or below that UID, newest first. With 25 users and
            // ps 10, p 1 shows ranks 25 to 16, and p 3 takes the top 5 and shows ranks 5 to 1.
            sql = "SELECT TOP " + ps + " * FROM ut where (uid<=(select max(uid) from	(select top (" + Convert.ToString(usercount - ps * (p - 1)) + ") uid from ut WHERE openid='"+openid.Replace("'", "''")+"' order by uid  )as tb)  AND openid='"+openid.Replace("'", "''")+"' AND " + condition + ")order by uid  desc";
        }
        else {
            sql = "SELECT TOP " + ps + " * FROM ut where (uid<=(select max(uid) from	(select top (" + Convert.ToString(usercount - ps * (p - 1)) + ") uid from ut WHERE " + condition + " order by uid  )as tb)  AND " + condition + ")order by uid  desc"; 
        }

        DataTable dt = SqlHelper.Query(sql);
        jd["recordnum"]=usercount;
        // recordnum and pagenum give the client the total and the last page for its pager.
        jd["pagenum"]=this.getpagenum(usercount, ps);
        jd["pagesize"] = ps;
        jd["currpage"] = p;

        //获取该机构上传使用数
        soft so = new soft();
        // checkRegInfo supplies usernum and usernum_curr, which are copied into the reply.
        JsonData regdata=so.checkRegInfo();
        jd["usernum"] = regdata["usernum"];
        jd["usernum_curr"] = regdata["usernum_curr"];

        jd["list"] = new JsonData();
        for (var i = 0; i < dt.Rows.Count; i++) {
            DataRow dr = dt.Rows[i];
            tmpjd = new JsonData();
            tmpjd["openid"] = dr["openid"].ToString();
            tmpjd["nickname"] = dr["nickname"].ToString();
            tmpjd["ico"] = dr["ico"].ToString();
            tmpjd["status"] = dr["status"].ToString();
            tmpjd["accounttype"] = dr["accounttype"].ToString();
            // "3" is labelled administrator, "1" salary viewer, and any other value salary
            // administrator.
            tmpjd["accounttypename"] = dr["accounttype"].ToString() == "3" ? "管理员" : dr["accounttype"].ToString() == "1" ? "工资查询人" : "工资管理员";
            tmpjd["createdate"] = dr["createdate"].ToString();
            tmpjd["lastlogin"] = dr["lastlogin"].ToString();
            tmpjd["loginnum"] = dr["loginnum"].ToString();
            jd["list"].Add(tmpjd);
        }

        return jd.ToJson();
    }

    protected int getpagenum(int num,int ps)
    {
        int pagenum = 1;
        // Ceiling division: 25 users with ps 10 give 3 pages, 20 give 2, and 0 users give 0
        // despite the initial 1. A ps of 0 gives infinity or NaN, which makes Convert.ToInt32
        // throw OverflowException.
        pagenum = Convert.ToInt32( Math.Ceiling(Convert.ToDouble(num) / Convert.ToDouble(ps)));
        return pagenum;
    }
}
