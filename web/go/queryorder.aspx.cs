/*
 * Looks up an order on the platform service and, when the reply reports buytype soft, stores the
 * returned registration code and expiry date in web.config. queryOrder signs ordercode together
 * with the software id, timestamp and signkey, then fetches queryorderaddr. It updates appSettings
 * only for a result of ok and echoes the raw response text to the caller.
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

public partial class go_queryorder : System.Web.UI.Page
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

        this.queryOrder();
    }

    protected void queryOrder()
    {
        string ordercode = Request.QueryString["ordercode"];
        string signkey = tools.getWebConfigKeyContent("signkey");
        JsonData jd = soft.getSoftInfo();
        string regcode = tools.getWebConfigKeyContent("regcode");
        string platformaddr = soft.addr("queryorderaddr");   
        long ts = timehelp.ConvertDateTimeToInt(DateTime.Now);

        // The signature order is id, ordercode, ts, signkey, so id 7, ordercode A1 and ts 100 hash
        // "7A1100" followed by the key. The ordercode goes into the URL exactly as received.
        platformaddr = platformaddr + "?id=" + jd["id"] + "&ordercode=" + ordercode + "&ts=" + ts + "&s=" + tools.MD5(jd["id"] + ordercode + ts + signkey);
        
        string respstr = "";
        try
        {
            respstr = tools.getWebContent(platformaddr, true, "");
        }
        catch (Exception)
        {
            respstr = "{\"result\":\"err\"}";
        }

        //更改本地配置文件
        JsonData rsjd = JsonMapper.ToObject(respstr);
        // Parsing happens after the catch, so the err fallback is parsed too. Its result is not
        // ok, so the short-circuit skips the update without reading buytype.
        if (rsjd["result"].ToString() == "ok" && rsjd["buytype"].ToString() == "soft")
        {
            Configuration config = WebConfigurationManager.OpenWebConfiguration(Request.ApplicationPath);
            AppSettingsSection appsetting = (AppSettingsSection)config.GetSection("appSettings");
            // Each key is added when absent and overwritten otherwise, so repeated queries leave a
            // single regcode entry and a single expiredate entry.
            if (appsetting.Settings["regcode"] == null)
            {
                appsetting.Settings.Add("regcode", rsjd["regcode"].ToString());
            }
            else
            {
                appsetting.Settings["regcode"].Value = rsjd["regcode"].ToString();
            }

            if (appsetting.Settings["expiredate"] == null)
            {
                appsetting.Settings.Add("expiredate", rsjd["expiredate"].ToString());
            }
            else
            {
                appsetting.Settings["expiredate"].Value = rsjd["expiredate"].ToString();
            }

            // Both values are staged first and then written in one Save.
            config.Save();
        }


        tools.writeMessage(respstr);
    }
}
