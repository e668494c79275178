/*
 * Drives the installed site over HTTP with xUnit to check login and logout, captcha rules,
 * registration against the licence, password changes, account settings and the menu for each
 * account type. Each test builds its own Client, whose cookie container carries the login cookie
 * between requests. Results are read from the JSON result field or the page text.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Login, registration, passwords and the account's own settings.</summary>
[Collection("installed")]
public class AccountTests
{
    readonly InstalledSite site;

    public AccountTests(InstalledSite site) { this.site = site; }

    [Fact]
    public void LoginWithAValidCaptchaSetsTheCookieAndLogoutEndsIt()
    {
        var c = new Client(site);
        // While logged in as employee, issue.aspx answers notauth rather than notlogin; after
        // logout, which replies with a redirect, it answers notlogin, showing the cookie no longer
        // logs in.
        var r = c.Login("employee", Site.Pwd);
        Assert.Equal("ok", (string)r["result"]);
        Assert.NotNull(c.Cookies.GetCookies(new Uri(site.Url("")))["gzccui"]);
        Assert.Equal("{\"result\":\"notauth\"}", c.Get("go/issue.aspx"));
        Assert.Equal(HttpStatusCode.Found, c.Send("go/logout.aspx").StatusCode);
        Assert.Equal("{\"result\":\"notlogin\"}", c.Get("go/issue.aspx"));
    }

    [Fact]
    public void LoginRefusesAWrongPasswordAnUnknownUserADisabledUserAndAWrongCaptcha()
    {
        var c = new Client(site);
        // The codes follow login_New: 2 for a wrong password, 1 for an unknown user, 3 for a user
        // added as disabled.
        Assert.Equal("2", (string)c.Login("employee", "wrong")["result"]);
        Assert.Equal("1", (string)c.Login("nobody", Site.Pwd)["result"]);
        site.AddUser("disabled", 1, 0);
        Assert.Equal("3", (string)c.Login("disabled", Site.Pwd)["result"]);
        var (j, code) = c.Captcha();
        // Choosing between two values guarantees a code that differs from the real one.
        string wrong = code == "2222" ? "3333" : "2222";
        Assert.Equal("checkcodeerr", (string)c.PostJson("go/submitlogin.aspx", "un", "employee", "pwd", Site.Pwd, "cc", wrong, "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"])["result"]);
        // Empty captcha fields are refused as notcheckcode.
        Assert.Equal("notcheckcode", (string)c.PostJson("go/submitlogin.aspx", "un", "employee", "pwd", Site.Pwd, "cc", "", "sid", "", "ts", "", "s", "")["result"]);
    }

    [Fact]
    public void ACaptchaIsGoodForOneTryOnly()
    {
        var c = new Client(site);
        var (j, code) = c.Captcha();
        // The code is sent lower-cased and still passes, because signing upper-cases it.
        string[] form = { "un", "employee", "pwd", Site.Pwd, "cc", code.ToLower(), "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"] };
        Assert.Equal("ok", (string)c.PostJson("go/submitlogin.aspx", form)["result"]);
        // Posting the same form again finds the session already used.
        Assert.Equal("sessionused", (string)c.PostJson("go/submitlogin.aspx", form)["result"]);
        (j, code) = c.Captcha();
        // Indexes 5, 7, 9 and 11 hold the values of cc, sid, ts and s; a wrong code uses up the
        // session, so the right code sent afterwards gets sessionused.
        form[5] = code == "2222" ? "3333" : "2222"; form[7] = (string)j["sid"]; form[9] = (string)j["ts"]; form[11] = (string)j["s"];
        Assert.Equal("checkcodeerr", (string)c.PostJson("go/submitlogin.aspx", form)["result"]);
        form[5] = code;
        Assert.Equal("sessionused", (string)c.PostJson("go/submitlogin.aspx", form)["result"]);
    }

    [Fact]
    public void RegistrationMeetsTheLicenceAndResetsAnExistingPassword()
    {
        site.AddUser("13900000009", 1);
        var c = new Client(site);
        // Reg uses a picture captcha (t 2). Reset first has sendsms send an SMS code and reads it
        // from the platform's recorded messages. It then submits that code with the session
        // sendsms returned.
        JObject Reg(string un, string reset)
        {
            var (j, code) = c.Captcha();
            return c.PostJson("go/userreg_submit.aspx", "t", "2", "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"], "cc", code, "un", un, "pwd", "newpass", "resetpwd", reset);
        }
        JObject Reset(string mob, string un)
        {
            var (j, code) = c.Captcha();
            JObject r = c.PostJson("go/sendsms.aspx", "sendtype", "soft_cc", "t", "2", "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"], "cc", code, "mob", mob);
            string smscode = (string)site.Sms().Last(m => (string)m["mob"] == mob)["sendcontent"];
            return c.PostJson("go/userreg_submit.aspx", "t", (string)r["t"], "sid", (string)r["sid"], "ts", (string)r["ts"], "s", (string)r["s"], "cc", smscode, "un", un, "pwd", "newpass", "resetpwd", "yes");
        }
        // The licence is full here, so a new number gets usernumover, while the existing number
        // gets repeat because the duplicate check runs first.
        Assert.Equal("usernumover", (string)Reg("13900000010", "")["result"]);
        Assert.Equal("repeat", (string)Reg("13900000009", "")["result"]);
        // With resetpwd set, a picture-captcha code is refused as checkcodeerr.
        Assert.Equal("checkcodeerr", (string)Reg("13900000009", "yes")["result"]);
        // An SMS code sent to one number cannot reset another number's password.
        Assert.Equal("checkcodeerr", (string)Reset("13900000010", "13900000009")["result"]);
        Assert.Equal("ok", (string)c.Login("13900000009", Site.Pwd)["result"]);
        // A reset through an SMS to the same number succeeds, a number with no account gets
        // notfound, and the new password then logs in.
        Assert.Equal("modifyok", (string)Reset("13900000009", "13900000009")["result"]);
        Assert.Equal("notfound", (string)Reset("13900000010", "13900000010")["result"]);
        Assert.Equal("ok", (string)c.Login("13900000009", "newpass")["result"]);
        // None of these attempts created the extra user.
        Assert.Null(site.Scalar("SELECT uid FROM ut WHERE openid='13900000010'"));
    }

    [Fact]
    public void ModifyPasswordNeedsTheOldOne()
    {
        site.AddUser("changer", 1);
        var c = new Client(site);
        c.Login("changer", Site.Pwd);
        JObject Modify(string old, string now)
        {
            var (j, code) = c.Captcha();
            return c.PostJson("go/modifypwd.aspx", "cc", code, "sid", (string)j["sid"], "ts", (string)j["ts"], "t", "2", "s", (string)j["s"], "pwd", old, "pwd_new", now);
        }
        // A wrong old password answers notfound and leaves the password unchanged.
        Assert.Equal("notfound", (string)Modify("wrong", "other1")["result"]);
        Assert.Equal("modifyok", (string)Modify(Site.Pwd, "other1")["result"]);
        // Fresh clients carry no cookie, so these logins test only the stored password.
        Assert.Equal("2", (string)new Client(site).Login("changer", Site.Pwd)["result"]);
        Assert.Equal("ok", (string)new Client(site).Login("changer", "other1")["result"]);
    }

    [Fact]
    public void AccountSettingsAreSavedAndShownInTheMenu()
    {
        site.AddUser("nick", 1);
        var c = new Client(site);
        c.Login("nick", Site.Pwd);
        // The nickname carries entity text and the icon name a quote, and the menu must show both
        // escaped as asserted below.
        Assert.Equal("ok", c.Post("go/myaccount_saveset.aspx", "action", "nickname", "nickname", "小王&lt;i&gt;"));
        Assert.Equal("ok", c.Post("go/myaccount_saveset.aspx", "action", "ico", "ico", "5.png'"));
        Assert.Equal("nullvalue", c.Post("go/myaccount_saveset.aspx", "action", "nickname", "nickname", ""));
        string page = c.Get("go/help.aspx");
        Assert.Contains("<span id='mynickname'>小王&lt;i&gt;[nick]</span>", page);
        // The quote in the icon name comes back as an HTML entity.
        Assert.Contains("img/ico/5.png&#39;);", page);
        Assert.Equal("notlogin", new Client(site).Post("go/myaccount_saveset.aspx", "action", "ico", "ico", "1.png"));
    }

    [Fact]
    public void TheMenuFollowsTheAccountType()
    {
        string employee = site.As("employee").Get("go/help.aspx"), manager = site.As("manager").Get("go/help.aspx"), admin = site.As("admin").Get("go/help.aspx");
        // Menu links appear or not by account type, and the pages apply the same rule: a manager
        // asking for user_index gets notauth.
        Assert.DoesNotContain("issue.aspx", employee);
        Assert.Contains("issue.aspx", manager);
        Assert.DoesNotContain("user_index.aspx", manager);
        Assert.Contains("user_index.aspx", admin);
        Assert.Contains("system_index.aspx", admin);
        Assert.Contains("工资管理", site.As("manager").Get("go/issue.aspx"));
        Assert.Contains("用户管理", site.As("admin").Get("go/user_index.aspx"));
        Assert.Equal("{\"result\":\"notauth\"}", site.As("manager").Get("go/user_index.aspx"));
    }

    [Fact]
    public void HomeScreenShowsOnceSetUp()
    {
        // Without a cookie the home page shows the brand and the login button.
        string home = new Client(site).Get("go/default.aspx");
        Assert.Contains("<span class=\"navbar-brand\">工资查查</span>", home);
        Assert.Contains("toLoginBt", home);
    }
}
