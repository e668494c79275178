/*
 * Returns, as JSON, the message thread attached to one salary detail row, for a logged-in account
 * whose type is not "1". loadconfirmsalary checks that the requested detail row belongs to a
 * salary table owned by the caller. It then reads the row's f1 value as the other party, and
 * getmsglist resolves both parties' nicknames and icons and lists up to 100 messages for that row,
 * newest first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using LitJson;

public partial class go_admin_confirmsalary_load : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            // Only accounttype "1" is answered with notauth; every other type passes this check.
            if (loginjs["accounttype"].ToString() == "1") tools.writeMessage("{\"result\":\"notauth\"}");//权限不足 
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");//未登录 
        }
        // The "un" field of the login JSON is used as the caller's openid throughout.
        loadconfirmsalary(loginjs["un"].ToString());//直接获取发送者Openid
    }
    
    protected void loadconfirmsalary(string openid)
    {
        JsonData result = new JsonData();

        // A missing tableid or id converts to 0; a non-numeric value makes Convert.ToInt32 throw.
        int tableid = Convert.ToInt32(Request.QueryString["tableid"]);
        int id = Convert.ToInt32(Request.QueryString["id"]);
        
        // The join limits the match to detail rows whose parent salarytable has uid equal to the
        // caller, so a row from another owner's table returns null. Single quotes in openid are
        // doubled to keep it inside the SQL string literal.
        DataRow dr = SqlHelper.QueryRow( "SELECT TOP 1 * FROM salarytable st INNER JOIN salarydetailtable sdt  ON sdt.tableid=st.id WHERE sdt.id=" + id + " AND tableid=" + tableid + " AND uid='" + openid.Replace("'", "''") + "'");
        if (dr == null)
        {
            result["result"] = "notfound";
            tools.writeMessage(result.ToJson());
        }
        result["result"] = "ok";

        //获取数据
        object o = SqlHelper.GetSingle("SELECT TOP 1 f1 FROM salarydetailtable WHERE tableid=" + tableid + " AND id=" + id);
        // f1 of the detail row is treated as the employee's openid, the same column salary_load
        // filters a user's rows by.
        string openid_recstr = (o).ToString();
        string openid_now = openid_recstr.ToString();

        result["list"] = this.getmsglist(id, openid, openid_now)["list"];
        tools.writeMessage(result.ToJson());//返回处理结果
    }
   
    /**
     * 获取留言簿列表
     */
    protected JsonData getmsglist(int targetid, string openid_admin, string openid_user)
    {
        //根据openid搜索用户信息       

        //返回留言结果
        JsonData result = new JsonData();
        // Returns an object whose "list" holds one entry per message, with sender nickname, icon,
        // date and display-ready text.
        result["list"] = new JsonData();
        
        // TOP 2 is enough because at most the two given openids can match. The loop fills a
        // Hashtable keyed "nickname_<openid>" and "icon_<openid>". If both openids are equal, only
        // the first branch runs. The ContainsKey checks keep Hashtable.Add from throwing when the
        // same openid comes back twice.
        DataTable dtt = SqlHelper.Query("SELECT TOP 2 OpenID,NickName,ICO FROM UT WHERE openid='" + openid_user.Replace("'", "''") + "' OR openid='" + openid_admin.Replace("'", "''") + "'");
        Hashtable htuserinfo = new Hashtable();
        foreach (DataRow dr in dtt.Rows)
        {
            if (dr["openid"].ToString()==openid_user)
            {
                if (!htuserinfo.ContainsKey( "nickname_" + openid_user))
                {
                   htuserinfo.Add("nickname_" + openid_user, dr["nickname"].ToString());
                   htuserinfo.Add("icon_" + openid_user, dr["ico"].ToString());
                }
            }
            else if (dr["openid"].ToString() == openid_admin)
            {
                if (!htuserinfo.ContainsKey("nickname_" + openid_admin))
                {
                    htuserinfo.Add("nickname_" + openid_admin, dr["nickname"].ToString());
                    htuserinfo.Add("icon_" + openid_admin, dr["ico"].ToString());
                }                
            }

        }
        DataTable dt = SqlHelper.Query("SELECT TOP 100 * FROM Msg WHERE TargetID=" + targetid + " ORDER BY ID DESC");
        JsonData jd = new JsonData();
        foreach (DataRow dr in dt.Rows)
        {
            jd = new JsonData();
            // A sender who is neither party has no key, so the Hashtable lookup yields null and
            // Convert.ToString turns it into an empty string.
            jd["send"] = Convert.ToString(htuserinfo["nickname_" + dr["uid_send"].ToString()]);
            jd["icon"] = Convert.ToString(htuserinfo["icon_" + dr["uid_send"].ToString()]);

            jd["createdate"] = dr["createdate"].ToString();
            // The memo is HTML-encoded first, so the only markup in the output is the <br /> tags
            // put in for newlines.
            jd["memo"] = Server.HtmlEncode(dr["memo"].ToString()).Replace("\n", "<br />");







            result["list"].Add(jd);
        }
        // With no messages, "list" becomes null instead of an empty array.
        if (dt.Rows.Count == 0) result["list"] = null;
        return result;

    }
}
