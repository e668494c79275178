/*
 * Lets an administrator set another user's password. Page_Load checks the login and accounttype
 * "3", then resetuserpwd stores the MD5 of the posted pwd for the openid given in targetuser. It
 * also sets the modifypwd flag, optionally sends the plain password by SMS through MySMS, and
 * reports ok only when exactly one row changed.
 */
using System;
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

public partial class go_resetuserpwd : System.Web.UI.Page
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
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        this.resetuserpwd();
    }

    protected void resetuserpwd()
    {
        string pwd = Request.Form["pwd"];
        string targetuser = Request.Form["targetuser"];
        // The flag is inverted: initpwd "1" stores modifypwd 0, and any other value, including a
        // missing field, stores 1.
        int initpwd = Request.Form["initpwd"] == "1" ? 0 : 1;
        Boolean sendsms = Request.Form["sendsms"] == "1" ? true : false;

        SqlParameter[] sp = new SqlParameter[3];
        sp[0] = new SqlParameter("@openid", targetuser);
        sp[1] = new SqlParameter("@pwd", tools.MD5(pwd));
        sp[2] = new SqlParameter("@modifypwd", initpwd);
        string re = "";
        // Parameters keep the posted values out of the SQL text itself.
        int iflag = SqlHelper.ExecuteSql("UPDATE ut SET pwd=@pwd,modifypwd=@modifypwd WHERE openid=@openid", sp);
        // The SMS is sent whether or not the update matched a row.
        if (sendsms)
        {
            MySMS my=new MySMS();
            my.sendsms(targetuser, "soft_resetpwd",pwd);
        }

        // iflag counts changed rows, so 0, and any count above 1, both report notfound.
        re = "{\"result\":\"" + (iflag == 1 ? "ok" : "notfound") + "\"}";
        tools.writeMessage(re);
    }
}
