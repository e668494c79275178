/*
 * Answers an update check as JSON. It reads the local serial number from web.config and fetches a
 * release list from a remote address. It then compares that serial with the serial of the list's
 * first entry, and returns the entry along with a flag. The account check runs before the list is
 * fetched.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using LitJson;

public partial class go_checkupdate : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData jd = userclass.checkUserLogin_json();

        if (jd["login"].ToString() == "yes")
        {
            if (jd["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }




        checkUpdate();
    }


    protected void checkUpdate()
    {
        string versionno = tools.getWebConfigKeyContent("version");
        int sn = Convert.ToInt32(tools.getWebConfigKeyContent("sn"));
        // Appending a new Guid as the query string makes each request URL different.
        string page = soft.addr("checkupdateaddr") + "?" + Guid.NewGuid();
        JsonData jd = JsonMapper.ToObject(tools.getWebContent(page, true, ""));
        JsonData list = jd["list"];
        // Only list[0] is compared, so the remote list is read as if its first entry were the
        // release to offer.
        int newsn = Convert.ToInt32(list[0]["sn"].ToString());
        string newversionno = list[0]["version"].ToString();


        JsonData nsjd = new JsonData();
        nsjd["newversion"] = list[0];
        // Example: local sn 5 and remote sn 7 give hasnew 1, while equal serials give 0.
        nsjd["hasnew"] = sn < newsn ? 1 : 0;
        tools.writeMessage(nsjd.ToJson());

    }
}
