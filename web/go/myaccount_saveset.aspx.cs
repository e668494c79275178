/*
 * Updates the signed-in user's icon or nickname. The user's key comes from the second
 * newline-separated field of the decrypted gzccui cookie. The form field action chooses which
 * column is written. Each save method reports "ok", "err" or "nullvalue" as plain text rather than
 * JSON.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using LitJson;

public partial class go_myaccount_saveset : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        userclass cls = new userclass();
        JsonData jd = userclass.checkUserLogin_json();

        if (jd["login"].ToString() != "yes")
        {
            tools.writeMessage("notlogin");
        }




        string cookieValue = tools.readCookies("gzccui");
        my3des my3des = new my3des();
        string strPlainText = my3des.DecryptString(cookieValue);
        // Element 1 of the split cookie text is used as the openid for both updates.
        string[] tmpArr = strPlainText.Split('\n');
        string un = tmpArr[1];

        string action = Request.Form["action"];

        // An action other than ico or nickname makes no change, and this method writes nothing for
        // it.
        if (action == "ico")
        {
            JsonData jdt = userclass.checkUserLogin_json();
            string ico = Request.Form["ico"];
            tools.writeMessage(saveico(tmpArr[1], ico));
        }
        else if (action == "nickname")
        {

            string ico = Request.Form["nickname"];
            tools.writeMessage(savenickname(tmpArr[1], ico));
        }



    }




    protected string saveico(string openid, string ico)
    {
        // A null or empty icon is rejected before any database access.
        if (String.IsNullOrEmpty(ico)) return "nullvalue";
        string ret;

        SqlParameter[] Par ={
                               new SqlParameter("@ico", Server.HtmlDecode(ico)),
                               new SqlParameter("@openid", (object)openid ?? DBNull.Value)
                            };
        // "ok" needs ExecuteSql to return exactly 1, so both zero and several matching rows give
        // "err".
        ret = SqlHelper.ExecuteSql("UPDATE ut SET ico=@ico WHERE openid=@openid", Par) == 1 ? "ok" : "err";
        JsonData jd = userclass.checkUserLogin_json();
        return ret;

    }
    protected string savenickname(string openid, string nickname)
    {
        // An empty nickname returns "nullvalue" and leaves the row unchanged.
        if (String.IsNullOrEmpty(nickname)) return "nullvalue";
        string ret;

        SqlParameter[] Par ={
                               new SqlParameter("@nickname", Server.HtmlDecode(nickname)),
                               new SqlParameter("@openid", (object)openid ?? DBNull.Value)
                            };
        ret = SqlHelper.ExecuteSql("UPDATE ut SET nickname=@nickname WHERE openid=@openid", Par) == 1 ? "ok" : "err";
        JsonData jd = userclass.checkUserLogin_json();
        return ret;

    }




}
