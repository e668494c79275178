/*
 * Returns up to 100 messages, newest first, for one target ID that the current user sent or
 * received. Each message carries the sender's nickname and icon and an HTML-encoded memo. The
 * salary table's owner UID is looked up so that both the owner's and the current user's names are
 * available for the messages.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LitJson;
public partial class go_salaryconfirm_load : System.Web.UI.Page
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
            // Convert.ToInt32 turns a missing query value into 0 and throws FormatException on
            // non-numeric text.
            int targetid = Convert.ToInt32(Request.QueryString["id"]);
            int tableid = Convert.ToInt32(Request.QueryString["tableid"]);
            tools.writeMessage(loadsalaryconfirm(targetid, tableid, result["un"].ToString()).ToJson());

        }
        
        tools.writeMessage(result.ToJson());

    }
    protected JsonData loadsalaryconfirm(int targetid, int tableid,string openid)
    {



        string targetopenid = SqlHelper.GetSingle("SELECT TOP 1 UID FROM SalaryTable WHERE ID="+tableid).ToString();
       
            JsonData jd = new JsonData();
            jd["list"] = new JsonData();
            // At most two users are fetched: the current user and the table owner. If they are the
            // same person, one row comes back.
            DataTable dt = SqlHelper.Query("SELECT TOP 2 OpenID,NickName,ICO FROM UT WHERE openid='" + openid.Replace("'", "''") + "' OR openid='" + targetopenid.Replace("'", "''") + "'");
            // Keys take the form "nickname_<openid>" and "icon_<openid>". Hashtable.Add throws if
            // two returned UT rows share an openid.
            Hashtable ht_openid = new Hashtable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                ht_openid.Add("nickname_" + dt.Rows[i]["openid"], dt.Rows[i]["nickname"].ToString());
                ht_openid.Add("icon_" + dt.Rows[i]["openid"], dt.Rows[i]["ico"].ToString());

            }
            DataTable dt_msg = SqlHelper.Query("SELECT TOP 100 * FROM Msg WHERE TargetID=" + targetid + " AND (uid_send='" + openid.Replace("'", "''") + "' OR uid_receive='" + openid.Replace("'", "''") + "') ORDER BY ID DESC");
            JsonData jd_item = new JsonData();
            foreach (DataRow dr in dt_msg.Rows)
            {
                jd_item = new JsonData();

                // A missing Hashtable key yields null, and Convert.ToString(null) gives "". A
                // sender who is neither of the two looked-up users therefore gets an empty name
                // and icon.
                jd_item["send"] = Convert.ToString(ht_openid["nickname_" + dr["uid_send"]]);
                jd_item["icon"] = Convert.ToString(ht_openid["icon_" + dr["uid_send"]]);
                jd_item["createdate"] = dr["createdate"].ToString();
                // The memo is encoded first and newlines are replaced afterwards, so the inserted
                // <br /> tags are the only markup in the output.
                jd_item["memo"] = Server.HtmlEncode(dr["memo"].ToString()).Replace("\n", "<br />");
                jd["list"].Add(jd_item);

            }
            // With no messages, the client receives list as null instead of an empty array.
            if (dt_msg.Rows.Count == 0)
            {
                jd["list"] = null;
            }

            return jd;

        }



        



    }
