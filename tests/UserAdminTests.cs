/*
 * Checks the admin-only user pages of the shared installed site: paging and search in user_load,
 * the licence limit on user_create, status, level, deletion and password reset, and refusal for
 * other roles. Tests add the users they change with AddUser and check each outcome both in the
 * JSON answer and directly in the ut table.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The admin's user management.</summary>
[Collection("installed")]
public class UserAdminTests
{
    readonly InstalledSite site;
    readonly Client admin;

    public UserAdminTests(InstalledSite site)
    {
        this.site = site;
        admin = site.As("admin");
    }

    [Fact]
    public void UserListPagesThroughTheUsersWithTheCounts()
    {
        // Counts users at test time, including those added by other tests in the collection.
        int count = Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM ut"));
        JObject page1 = admin.Json("go/user_load.aspx?currpage=1&ps=2&v=");
        Assert.Equal(count, (int)page1["recordnum"]);
        // Two per page, so pagenum is count/2 rounded up: 5 users give (5+1)/2 = 3 pages.
        Assert.Equal((count + 1) / 2, (int)page1["pagenum"]);
        // usernum stays 0 while usernum_curr matches the real count.
        Assert.Equal(0, (int)page1["usernum"]);
        Assert.Equal(count, (int)page1["usernum_curr"]);
        var uids = page1["list"].Select(u => (string)u["openid"]).ToList();
        Assert.Equal(2, uids.Count);
        JObject page2 = admin.Json("go/user_load.aspx?currpage=2&ps=2&v=");
        Assert.Empty(page2["list"].Select(u => (string)u["openid"]).Intersect(uids));
        // admin, the first user the fixture inserts, is the last entry on the last page.
        JObject first = admin.Json("go/user_load.aspx?currpage=" + ((count + 1) / 2) + "&ps=2&v=");
        Assert.Equal("admin", (string)first["list"].Last["openid"]);
        Assert.Equal("管理员", (string)first["list"].Last["accounttypename"]);
        // v filters by openid, and only manager matches.
        JObject found = admin.Json("go/user_load.aspx?currpage=1&ps=2&v=manager");
        Assert.Equal(new[] { "manager" }, found["list"].Select(u => (string)u["openid"]));
        Assert.Equal(1, (int)found["recordnum"]);
    }

    [Fact]
    public void CreatingUsersMeetsTheLicenceAndCreatesNobody()
    {
        // With no licence no user is made. The answer names the first mobile, successnum is 0, and
        // neither mobile is in ut.
        JObject r = admin.PostJson("go/user_create.aspx", "userlist", "13700000001\n13700000002", "pwd", "123456");
        Assert.Equal("usernumover", (string)r["result"]);
        Assert.Equal("13700000001", (string)r["list"][0]["user"]);
        Assert.Equal(0, (int)r["successnum"]);
        Assert.Null(site.Scalar("SELECT uid FROM ut WHERE openid IN ('13700000001','13700000002')"));
        Assert.Equal("usernull", (string)admin.PostJson("go/user_create.aspx", "userlist", "", "pwd", "1")["result"]);
    }

    [Fact]
    public void DeleteToggleStatusAndLevelChangeTheUser()
    {
        site.AddUser("target", 1);
        // This session is opened before the user is disabled.
        var before = new Client(site);
        before.Login("target", Site.Pwd);
        // The target is named in upper case and is still found.
        Assert.Equal("ok", (string)admin.Json("go/setuserstatus.aspx?targetuser=TARGET")["result"]);
        // Disabling ends the existing session at once: its next request answers notlogin.
        Assert.Equal("{\"result\":\"notlogin\"}", before.Get("go/issue.aspx"));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT status FROM ut WHERE openid='target'")));
        // Logging in as a disabled user answers "3".
        Assert.Equal("3", (string)new Client(site).Login("target", Site.Pwd)["result"]);
        // A second call enables the user again.
        Assert.Equal("ok", (string)admin.Json("go/setuserstatus.aspx?targetuser=target")["result"]);
        Assert.Equal("ok", (string)new Client(site).Login("target", Site.Pwd)["result"]);
        Assert.Equal("ok", (string)admin.Json("go/saveuserlevelset.aspx?accounttype=2&targetuser=target")["result"]);
        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT accounttype FROM ut WHERE openid='target'")));
        Assert.Equal("ok", (string)admin.Json("go/deluser.aspx?targetuser=target")["result"]);
        Assert.Null(site.Scalar("SELECT uid FROM ut WHERE openid='target'"));
        // After deletion, each of the three actions answers notfound.
        Assert.Equal("notfound", (string)admin.Json("go/deluser.aspx?targetuser=target")["result"]);
        Assert.Equal("notfound", (string)admin.Json("go/setuserstatus.aspx?targetuser=target")["result"]);
        Assert.Equal("notfound", (string)admin.Json("go/saveuserlevelset.aspx?accounttype=2&targetuser=target")["result"]);
    }

    [Fact]
    public void ResetPasswordSetsItAndCanTellTheUserBySms()
    {
        site.AddUser("13600000001", 1);
        // initpwd 1 with sendsms 0 sets the password without logging any SMS for the mobile.
        Assert.Equal("ok", (string)admin.PostJson("go/resetuserpwd.aspx", "pwd", "reset1", "targetuser", "13600000001", "initpwd", "1", "sendsms", "0")["result"]);
        Assert.Equal("ok", (string)new Client(site).Login("13600000001", "reset1")["result"]);
        Assert.DoesNotContain(site.Sms(), m => (string)m["mob"] == "13600000001");
        // The + and & in the password test the form encoding. The SMS must carry it unchanged, and
        // Single requires exactly one SMS for the mobile.
        Assert.Equal("ok", (string)admin.PostJson("go/resetuserpwd.aspx", "pwd", "re+set&2", "targetuser", "13600000001", "initpwd", "0", "sendsms", "1")["result"]);
        JObject sms = site.Sms().Single(m => (string)m["mob"] == "13600000001");
        Assert.Equal("soft_resetpwd", (string)sms["sendtype"]);
        Assert.Equal("re+set&2", (string)sms["sendcontent"]);
        Assert.Equal("notfound", (string)admin.PostJson("go/resetuserpwd.aspx", "pwd", "x", "targetuser", "nobody", "initpwd", "1", "sendsms", "0")["result"]);
    }

    [Fact]
    public void AdminJobsRefuseOthers()
    {
        string[] jobs = { "go/user_load.aspx?currpage=1&ps=10", "go/deluser.aspx?targetuser=admin", "go/setuserstatus.aspx?targetuser=admin", "go/saveuserlevelset.aspx?accounttype=1&targetuser=admin", "go/databak.aspx", "go/checkupdate.aspx", "go/querysmsnum.aspx" };
        foreach (string job in jobs)
        {
            // The manager gets notauth and an anonymous client gets notlogin.
            Assert.Equal("notauth", (string)site.As("manager").Json(job)["result"]);
            Assert.Equal("notlogin", (string)new Client(site).Json(job)["result"]);
        }
        Assert.Equal("notauth", (string)site.As("employee").PostJson("go/user_create.aspx", "userlist", "x", "pwd", "y")["result"]);
        // The manager's attempt to set admin's level to 1 left it at 3.
        Assert.Equal(3, Convert.ToInt32(site.Scalar("SELECT accounttype FROM ut WHERE openid='admin'")));
    }
}
