/*
 * Logs a user in from a posted name, password and check code. Page_Load rejects empty fields and
 * verifies the check code through mySession with t fixed at 0. It then calls userclass.login_New
 * and replies with result ok when that returns "0", otherwise with the returned code, and echoes
 * the code as value either way.
 */
using System;

public class go_submitlogin : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The name is lowercased and trimmed, so differently cased or padded input reaches
        // login_New in the same form.
        string un = Request.Form["un"].ToLower().Trim();
        string pwd = Request.Form["pwd"];
        string cc = Request.Form["cc"].Trim();
        string sid = Request.Form["sid"];
        string ts = Request.Form["ts"];
        string t = "0";
        string s = Request.Form["s"];
        if (string.IsNullOrEmpty(un))
        {
            tools.writeMessage(@"{""result"":""null""}");
        }
        if (string.IsNullOrEmpty(pwd))
        {
            tools.writeMessage(@"{""result"":""null""}");
        }
        if (string.IsNullOrEmpty(cc))
        {
            tools.writeMessage(@"{""result"":""notcheckcode""}");
        }

        mySession ms = new mySession();
        string checkret = ms.checkSession(sid, s, ts, Convert.ToInt32(t), cc, 10, "M");
        if (checkret != "ok")
        {
            tools.writeMessage(@"{""result"":" + @"""" + checkret + @"""" + @"}");
        }

        userclass uc = new userclass();

        string loginres = userclass.login_New(un, pwd, false, true, true);
        // For example, a return of "0" gives {"result":"ok","value":"0"}, and a return of "2"
        // gives result "2" and value "2".
        string json = @"{""result"":""" + (loginres == "0" ? @"ok" : loginres) + @""",""value"":""" + loginres + @"""}";
        tools.writeMessage(json);
    }
}
