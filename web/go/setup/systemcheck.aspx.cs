/*
 * Reports the server environment to the setup page as one JSON object. It covers runtime and OS
 * versions, CPU count, page size, site folder and root URL, whether the page folder is writable,
 * whether the update server answers, and whether a newer release exists. Update checks are wrapped
 * so that a network or parse failure still yields a reply.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using LitJson;
using System.Web.Configuration;

using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

public partial class go_setup_systemcheck : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("setup") == "1")
        {
            tools.writeMessage("{\"result\":\"setuped\"}");
        }
    
        getsysinfo();
    }

    protected void getsysinfo()
    {
        JsonData jd = new JsonData();
        jd["net"]=(  System.Environment.Version.ToString() );
        jd["is64"] = (System.Environment.Is64BitOperatingSystem ? 64 : 32);
        jd["os"] = (System.Environment.OSVersion.VersionString );
        jd["cpunum"] = (System.Environment.ProcessorCount );
        // mem carries the system page size in bytes.
        jd["mem"] = (System.Environment.SystemPageSize.ToString() );
        jd["dir"] = (GetRootPath() );
        jd["version"] = (tools.getWebConfigKeyContent("version") );
        jd["urldir"] = (GetRootURI(HttpContext.Current.Request));
        jd["accupdateserver"] = (checkupdateserver() );



        // A write probe: saving a.txt in this folder gives filewrite 1, and any exception gives 0.
        string serverpath = Server.MapPath("a.txt");
        try
        {
            File.WriteAllText(serverpath, "bbb");
            jd["filewrite"] =1;
        }
        catch
        {
            jd["filewrite"] = 0;
        }
        jd["iis"] = (Request.ServerVariables["SERVER_SOFTWARE"].ToString() );

        string uri = Request.Url.AbsoluteUri;
        // Drops the last two path segments, so .../go/setup/systemcheck.aspx becomes .../go, and
        // then /default.aspx is appended.
        uri=uri.Substring(0,uri.LastIndexOf('/'));
        uri = uri.Substring(0, uri.LastIndexOf('/')) + "/default.aspx";

        jd["url"]=(uri);


        // Any exception in checkUpdate, from the request to the parsing, reports newversion empty
        // and hasnew 0.
        try
        {
            JsonData newcheckId = checkUpdate();
            jd["newversion"] = newcheckId["newversion"];
            jd["hasnew"] = newcheckId["hasnew"];
        }
        catch
        {
            jd["newversion"] = "";
            jd["hasnew"] = 0;
        }

        tools.writeMessage(jd.ToJson());

    }

    protected JsonData checkUpdate()
    {
        string version = tools.getWebConfigKeyContent("version");
        int sn = Convert.ToInt32(tools.getWebConfigKeyContent("sn"));

        // A fresh GUID as the query string makes every request URL distinct.
        string getStr = soft.addr("checkupdateaddr") + "?" + Guid.NewGuid().ToString();
       

      

        JsonData checkResult = JsonMapper.ToObject(tools.getWebContent(getStr,true,""));
        JsonData o = checkResult["list"];


        int sncheck = Convert.ToInt32(o[0]["sn"].ToString());
        string versioncheck = o[0]["version"].ToString();

        JsonData ret = new JsonData();
        ret["newversion"] = o[0];
        // hasnew is 1 only when the local sn is below the first listed sn: sn 5 against 7 gives 1,
        // and 7 against 7 gives 0.
        ret["hasnew"] = (sn >= sncheck) ? 0 : 1;


        return ret;
    }



    /// <summary>
    /// Returns ok when the fetch completes without an exception and bad otherwise; the fetched
    /// content is ignored.
    /// </summary>
    protected string checkupdateserver()
    {
        string ret = "";
        try
        {
            tools.getWebContent(soft.addr("checkupdateserver"), true, "");
            ret = "ok";
        }
        catch
        {
            ret = "bad";
        }



        return ret;

    }

    public static string GetRootURI(HttpRequest Req)
    {
        string ret = "";
        if (Req != null)
        {
            string str = Req.Url.GetLeftPart(UriPartial.Authority);
            if ((Req.ApplicationPath == null) || (Req.ApplicationPath == "/"))
            {
                ret = str;
            }
            else
            {
                ret = str + Req.ApplicationPath;
            }
        }
        return ret;
    }

    public static string GetRootPath()
    {
        string appPath = "";
        HttpContext current = HttpContext.Current;
        if (current != null)
        {
            appPath = current.Server.MapPath("~");
        }
        else
        {
            // Outside a request, falls back to the base directory and trims one trailing
            // backslash, so C:\site\ becomes C:\site.
            appPath = AppDomain.CurrentDomain.BaseDirectory;
            if (Regex.Match(appPath, @"\\$", RegexOptions.Compiled).Success)
            {
                appPath = appPath.Substring(0, appPath.Length - 1);
            }
        }
        return appPath;
    }

}
