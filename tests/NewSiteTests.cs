/*
 * Checks the site before setup: the redirect to the setup wizard, the power switch, refusals
 * without a licence, the captcha image and the pages reachable without login. Each test gets one
 * fresh Client. Settings changed with SetConfig are restored in finally blocks, and WaitFor polls
 * until the site reflects them.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The site as shipped (setup 0): the wizard's pages, the licence, the captcha and the pages open to all.</summary>
[Collection("new")]
public class NewSiteTests
{
    readonly NewSite site;
    readonly Client client;

    public NewSiteTests(NewSite site)
    {
        this.site = site;
        client = new Client(site);
    }

    [Fact]
    public void HomeRedirectsToTheWizardUntilSetupAndClosesWhenPowerIsOff()
    {
        var r = client.Send("go/default.aspx");
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        Assert.EndsWith("setup/default.aspx", r.Headers.Location.ToString());
        // power 0 closes the site. It is restored in finally so a failed wait cannot leave later
        // tests facing a closed site, and the test then waits for the redirect to return.
        site.SetConfig("power", "0");
        try
        {
            Site.WaitFor(() => client.Get("go/default.aspx") == "系统关闭");
        }
        finally
        {
            site.SetConfig("power", "1");
        }
        Site.WaitFor(() => client.Send("go/default.aspx").StatusCode == HttpStatusCode.Found);
    }

    [Fact]
    public void WizardPageTellsTheScriptTheSiteIsNotRegistered()
    {
        Assert.Contains("<script>$reg=0;</script>", client.Get("go/setup/default.aspx"));
    }

    [Fact]
    public void CreatingTheDatabaseOrTheAdminIsRefusedWithoutALicence()
    {
        // Even full database settings are refused with notreg, and setup stays 0.
        Assert.Equal("notreg", (string)client.PostJson("go/setup/createdb.aspx", "dbmode", "script", "serverip", "127.0.0.1," + site.SqlPort, "dbname", "other", "dbusername", "sa", "dbpwd", "x", "dbpath", "/tmp", "Integrated_Security", "false")["result"]);
        Assert.Equal("notreg", (string)client.PostJson("go/setup/createadmin.aspx", "un", "boss", "pwd", "secret")["result"]);
        Assert.Equal("0", site.Config("setup"));
    }

    [Fact]
    public void CaptchaIsAPngOfAFourCharacterCodeAndAnSmsCodeNeedsAMobile()
    {
        var (j, code) = client.Captcha();
        Assert.Equal("ok", (string)j["result"]);
        // The img field is a data URI; after its prefix the decoded bytes must start with the PNG
        // signature.
        byte[] png = Convert.FromBase64String(((string)j["img"]).Substring("data:image/png;base64,".Length));
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        Assert.Equal(4, code.Length);
        // t 1 asks for an SMS code, and without a mobile the page answers bad.
        Assert.Equal("bad", (string)client.Json("go/getCheckCode.aspx?t=1")["result"]);
    }

    [Fact]
    public void PagesOpenToAllAndPagesBehindLogin()
    {
        Assert.Contains("帮助", client.Get("go/help.aspx"));
        Assert.Contains("工资查查独立版V" + site.Config("version"), client.Get("go/help.aspx"));
        Assert.Equal("{\"result\":\"notlogin\"}", client.Get("go/issue.aspx"));
        Assert.Equal("{\"result\":\"notlogin\"}", client.Get("go/user_index.aspx"));
        // system_index redirects to the wizard instead of answering notlogin while setup is not
        // done.
        Assert.EndsWith("setup/default.aspx", client.Send("go/system_index.aspx").Headers.Location.ToString());
    }

    [Fact]
    public void SendSmsSubmitEchoesThePostedKeys()
    {
        // The reply lists the posted keys, each followed by a semicolon.
        Assert.Equal("mob;sendtype;", client.Post("go/sendsms_submit.aspx", "mob", "13800000000", "sendtype", "x"));
        Assert.Equal("", client.Get("go/querysms.aspx"));
        Assert.Equal("", client.Get("go/submitsoftupdate.aspx"));
    }
}
