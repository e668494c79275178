/*
 * Records a user's audit decision on one of their own salary rows and optionally leaves a message
 * for the table's UID. Page_Load checks the power, setup and login state, then confirmSalary
 * updates Audit on the row matching id, tableid and the caller's un in f1. When exactly one row
 * changes, a non-empty message goes into Msg, addressed to the UID that getsalaryadmin finds.
 * getmsglist then rebuilds that row's thread, using a Hashtable from sender openid to nickname and
 * icon. getmsglist_html_wx renders the same thread as HTML list items.
 */
using System;
using System.Data;
using System.Collections;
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
using System.Text;

public partial class go_salary_confirm : System.Web.UI.Page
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

        JsonData userdata = userclass.checkUserLogin_json();
        if (userdata["login"].ToString() == "yes")
        {
            // The un field of the login data acts as the openid matched against f1 and as the
            // message sender.
            tools.writeMessage(confirmSalary(userdata["un"].ToString()));
        }

        tools.writeMessage(userdata.ToJson());
    }

    protected string confirmSalary(string openid)
    {
        JsonData jd = new JsonData();
        // Convert.ToInt32 turns a missing field into 0 and throws FormatException on non-numeric
        // text.
        int id = Convert.ToInt32(Request.Form["id"]);
        int tableid = Convert.ToInt32(Request.Form["tableid"]);
        int audit = Convert.ToInt32(Request.Form["audit"]);
        string msg = Request.Form["msg"];
        // Both quote kinds are stripped, so a memo of it's "ok" is stored as its ok.
        msg = msg.Replace("\"", "");
        msg = msg.Replace("'", "");

        // Single quotes in openid are doubled as SQL string literals require, and the numeric
        // parts come from Convert.ToInt32.
        int iflag = SqlHelper.ExecuteSql("UPDATE SalaryDetailTable SET Audit="+audit.ToString()+" WHERE TableID="+tableid.ToString()+" AND ID="+id.ToString()+" AND f1='"+openid.Replace("'", "''")+"'");
        jd["result"] = iflag == 1 ? "ok" : "err";

        // The admin UID is both the message recipient and the second user whose nickname and icon
        // are loaded for the thread.
        string adminuser = getsalaryadmin(tableid);
        
        // status stores the audit value, and targetid ties the message to the salary row id rather
        // than to the table.
        if (msg!="" && iflag == 1)
        {
            SqlParameter[] p = new SqlParameter[6];
            p[0] = new SqlParameter("@uid_send", openid);
            p[1] = new SqlParameter("@uid_receive", adminuser);
            p[2] = new SqlParameter("@createdate", DateTime.Now.ToString());
            p[3] = new SqlParameter("@status", audit);
            p[4] = new SqlParameter("@memo", msg);
            p[5] = new SqlParameter("@targetid", id);

            SqlHelper.ExecuteSql("INSERT INTO Msg(uid_send,uid_receive,createdate,status,memo,targetid) VALUES(@uid_send,@uid_receive,@createdate,@status,@memo,@targetid)", p);
        }

        // Only a successful update returns the thread; otherwise list is null in the JSON.
        if (iflag == 1) {
            //reload comment
            jd["list"] = getmsglist(id, openid, adminuser)["list"];
        }
        else {
            jd["list"] = null;
        }


        return jd.ToJson();
    }
    
    protected string getsalaryadmin(int tableid)
    {
        // TOP 1 yields one UID even if several SalaryTable rows shared the id.
        return SqlHelper.GetSingle("SELECT TOP 1 UID FROM SalaryTable WHERE ID="+tableid.ToString()).ToString();
    }

    protected JsonData getmsglist(int targetid,string mob,string adminmob) {

        JsonData jd = new JsonData();
        jd["list"] = new JsonData();
        // Looks up at most two users, the row's owner and the admin, whose details label each
        // message.
        DataTable dt_user = SqlHelper.Query("SELECT TOP 2 OpenID,NickName,ICO FROM UT WHERE openid='"+mob.Replace("'", "''")+"' OR openid='"+adminmob.Replace("'", "''")+"'");

        // Keys are nickname_ or icon_ followed by the openid, so openid 555 gives nickname_555 and
        // icon_555.
        Hashtable hs = new Hashtable();

        for (var ii = 0; ii < dt_user.Rows.Count; ii++) {
            hs.Add("nickname_" + dt_user.Rows[ii]["openid"].ToString(), dt_user.Rows[ii]["nickname"].ToString());
            hs.Add("icon_" + dt_user.Rows[ii]["openid"].ToString(), dt_user.Rows[ii]["ico"].ToString());
        }

        // Messages for the row come newest first, capped at 100.
        DataTable dt = SqlHelper.Query("SELECT TOP 100 * FROM Msg WHERE TargetID="+targetid.ToString()+" ORDER BY ID DESC");
        JsonData jd_each = new JsonData();
        foreach (DataRow dr in dt.Rows) {
            jd_each = new JsonData();
            // Convert.ToString turns a missing key, meaning a sender other than the two users
            // loaded, into an empty string.
            jd_each["send"] = Convert.ToString(hs["nickname_"+dr["uid_send"].ToString()]);
            jd_each["icon"] = Convert.ToString(hs["icon_" + dr["uid_send"].ToString()]);
            jd_each["createdate"] = dr["createdate"].ToString();
            // The memo is HTML-encoded before newlines become <br />, so the inserted breaks are
            // the only markup.
            jd_each["memo"] = Server.HtmlEncode(dr["memo"].ToString()).Replace("\n","<br />");
            jd["list"].Add(jd_each);
        }

        // An empty thread is sent as null rather than as an empty array.
        if (dt.Rows.Count == 0) {
            jd["list"] = null;
        }
        return jd;
    }

    protected string getmsglist_html_wx(int targetid, string mob, string adminmob)
    {

        StringBuilder sb=new StringBuilder();

        DataTable dt_user = SqlHelper.Query("SELECT TOP 2 OpenID,NickName,ICO FROM UT WHERE openid='" + mob.Replace("'", "''") + "' OR openid='" + adminmob.Replace("'", "''") + "'");
        
        Hashtable hs = new Hashtable();

        foreach (DataRow dr in dt_user.Rows) {
            // Unlike getmsglist, the ContainsKey checks here skip a second row for the same
            // openid.
            if (dr["openid"].ToString() == mob)
            {
                if (!hs.ContainsKey("nickname_" + mob))
                {
                    hs.Add("nickname_" + mob, dr["nickname"].ToString());
                    hs.Add("icon_" + mob, dr["ico"].ToString());
                }
            }
            else if (dr["openid"].ToString() == adminmob) {
                if (!hs.ContainsKey("nickname_" + adminmob))
                {
                    hs.Add("nickname_" + adminmob, dr["nickname"].ToString());
                    hs.Add("icon_" + adminmob, dr["ico"].ToString());
                }
            }
        }

        DataTable dt = SqlHelper.Query("SELECT TOP 100 * FROM Msg WHERE TargetID="+targetid.ToString()+" ORDER BY id desc");
        foreach (DataRow dr in dt.Rows) { 
            sb.Append("<li class='wx_li'><div class='wxlogoarea'><div class='smalllogo' style='background-image:url("+Server.HtmlEncode(Convert.ToString(hs["icon_"+dr["uid_send"]]))+")'></div></div><div class='contentarea'><div class='contentinfo'><span class='usernickname'>"+Server.HtmlEncode(Convert.ToString(hs["nickname_"+dr["uid_send"]]))+"</span><span class='msgtime'>"+dr["createdate"]+"</span></div><div class='msgtext'>"+Server.HtmlEncode(dr["memo"].ToString())+"</div></div></li>");
        }

        // Double quotes in the finished HTML become the typographic quote, and CR and LF each
        // become <br />, so a CRLF pair yields two breaks.
        return sb.ToString().Replace("\"", "“").Replace("\n", "<br />").Replace("\r", "<br />");
    }
}
