/*
 * Changes the logged-in user's password after a check-code session test. Page_Load validates the
 * posted sid, s, ts, t and cc through mySession and confirms login. It then takes the account id
 * from the decrypted gzccui cookie and passes it, with the old and new passwords, to modifypwd,
 * which returns modifyok or notfound.
 */
using System;

public class go_modifypwd : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        string cc = Request.Form["cc"].Trim();
        string sid = Request.Form["sid"];
        string ts = Request.Form["ts"];
        // Any value other than "1", including a missing one, becomes "0".
        string t = (Request.Form["t"] == "1" ? "1" : "0");
        string s = Request.Form["s"];
        string pwd = Request.Form["pwd"];
        string pwd_new = Request.Form["pwd_new"];
        mySession ms = new mySession();
        string checkret = ms.checkSession(sid, s, ts, Convert.ToInt32(t), cc, 10, "M");
        if (checkret != "ok")
        {
            tools.writeMessage(@"{""result"":""" + checkret + @"""}");
        }

        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            string gzccUiCook = tools.readCookies("gzccui");
            my3des desclass = new my3des();
            string gzccUiDecry = my3des.DecryptString(gzccUiCook);
            // The decrypted cookie holds newline-separated fields, and the second field is used as
            // the account id. A cookie with fewer than two lines throws at the index below.
            string[] gzccUiArr = gzccUiDecry.Split('\n');
            tools.writeMessage(@"{""result"":" + @"""" + modifypwd(gzccUiArr[1], pwd, pwd_new) + @"""" + @"}");
        }
        else
        {
            tools.writeMessage(@"{""result"":""notlogin""}");
        }
    }

    protected string modifypwd(string un, string pwd_old, string pwd_new)
    {
        string resultcode = "";
        System.Data.SqlClient.SqlParameter[] pars = new System.Data.SqlClient.SqlParameter[]
        {
            new System.Data.SqlClient.SqlParameter("@pwdnew", tools.MD5(pwd_new)),
            new System.Data.SqlClient.SqlParameter("@openid", un),
            new System.Data.SqlClient.SqlParameter("@pwdold", tools.MD5(pwd_old))
        };
        // Both passwords are MD5-hashed, so the row matches only when the stored hash equals the
        // old password's hash. Success requires exactly one changed row. Zero rows, from a wrong
        // old password or an unknown id, or more than one row, gives notfound.
        if (SqlHelper.ExecuteSql("UPDATE  ut SET pwd=@pwdnew WHERE openid=@openid AND pwd=@pwdold", pars) == 1)
        {
            resultcode = "modifyok";
        }
        else
        {
            resultcode = "notfound";
        }
        return resultcode;
    }
}
