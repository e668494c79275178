/*
 * Finishes setup by registering the first account from the posted un and pwd fields. When
 * registration reports ok, it marks the site as set up by writing setup=1 into the appSettings of
 * web.config. Replies are JSON strings with a result field, sent through tools.writeMessage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using LitJson;
using System.Configuration;
using System.Web.Configuration;

public partial class go_setup_createadmin : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        // Two checks come first: the reg key must be 1 and setup must not be 1, and each failed
        // check writes its own result reply.
        if (tools.getWebConfigKeyContent("reg") != "1")
        {
            tools.writeMessage("{\"result\":\"notreg\"}");
        }


        if (tools.getWebConfigKeyContent("setup") == "1")
        {
            tools.writeMessage("{\"result\":\"setuped\"}");
        }

        createadmin();   
    }

    protected void createadmin()
    {
        JsonData jd = new JsonData();
        string un = Request.Form["un"];
        string pwd = Request.Form["pwd"];


        // A missing or empty field gives result bad without calling the registration routine.
        if (string.IsNullOrEmpty(un) || string.IsNullOrEmpty(pwd))
        {
            jd["result"] = "bad";

        }
        else
        {
            jd = LitJson.JsonMapper.ToObject(userclass.userreg_soft(un, pwd, 3, 1, "", "", 1, 1, 1, "", "", "", "", "", ""));
        }


        if (jd["result"].ToString() == "ok")
        {
            Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(System.Web.HttpContext.Current.Request.ApplicationPath);
            AppSettingsSection app = (AppSettingsSection)configuration.GetSection("appSettings");
            // Adds the key when web.config lacks it, and otherwise overwrites the existing value.
            if (app.Settings["setup"] == null)
                app.Settings.Add("setup", "1"); 
            else
                //表示修改配置源   
                app.Settings["setup"].Value = "1";
            //存盘   
            configuration.Save();
        }

        tools.writeMessage(jd.ToJson());


    }

}
