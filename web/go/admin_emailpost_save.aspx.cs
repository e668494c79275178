/*
 * Stores outgoing-mail settings posted by an administrator into the site's web.config. Page_Load
 * checks the power and setup appSettings flags, then requires a logged-in user whose accounttype
 * is "3" before it calls saveEmailPost. saveEmailPost joins the email, pwd and smtp form fields
 * with "|", writes the result as the emailpost appSetting and replies with a small JSON result.
 */
using System;
using System.Configuration;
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

public partial class go_admin_emailpost_save : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        // A power value of "0" marks the system as switched off, and a setup value other than "1"
        // sends the browser to the setup page.
        if (tools.getWebConfigKeyContent("power") == "0")
        {
            tools.writeMessage("系统关闭");
        }

        if (tools.getWebConfigKeyContent("setup") != "1")
        {
            Response.Redirect("setup/default.aspx");
        }


        JsonData userdata = userclass.checkUserLogin_json();
        if (userdata["login"].ToString() == "yes")
        {
            if (userdata["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
                // The return keeps a request from a non-admin account from reaching saveEmailPost.
                return;
            }
            this.saveEmailPost();
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }
    }

    protected void saveEmailPost()
    {

        string email = Request.Form["email"];
        string pwd = Request.Form["pwd"];
        string smtp = Request.Form["smtp"];

        string ep = email + "|" + pwd + "|" + smtp;

        Configuration config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
        AppSettingsSection appsetting = (AppSettingsSection)config.GetSection("appSettings");
        // Add creates the key when web.config lacks it, because reading Value through a missing
        // key would dereference null.
        if (appsetting.Settings["emailpost"] == null)
        {
            appsetting.Settings.Add("emailpost", ep);
        }
        else
        {
            appsetting.Settings["emailpost"].Value = ep;
        }
        // Saving rewrites web.config on disk, and ASP.NET normally restarts the application when
        // that file changes.
        config.Save();
        tools.writeMessage("{\"result\":\"ok\"}");
    }
}
