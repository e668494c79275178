/*
 * Exercises pages that call the platform named by the platform setting, in two classes.
 * PlatformSetupTests uses the new site for the system check and a refused registration.
 * PlatformTests uses the installed site for SMS codes, password and salary messages, the system
 * page, updates, SMS counts, invoices, the home address and billing. Sent SMS are read back
 * through site.Sms as records with mob, sendtype and sendcontent fields.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Jobs that talk to the vendor's platform (its stand-in) before setup: the system check and registration.</summary>
[Collection("new")]
public class PlatformSetupTests
{
    readonly NewSite site;

    public PlatformSetupTests(NewSite site) { this.site = site; }

    [Fact]
    public void SystemCheckReportsTheFactsAndTheNewerUpdate()
    {
        JObject j = new Client(site).Json("go/setup/systemcheck.aspx");
        // accupdateserver ok means the platform answered; the newer version is reported, and url
        // is the site's own default page.
        Assert.Equal("ok", (string)j["accupdateserver"]);
        Assert.Equal(1, (int)j["filewrite"]);
        Assert.Equal(site.Config("version"), (string)j["version"]);
        Assert.Equal("1.0.1", (string)j["newversion"]["version"]);
        Assert.Equal(1, (int)j["hasnew"]);
        Assert.Equal(site.Url("go/default.aspx"), (string)j["url"]);
        string platform = site.Config("platform");
        // Pointing the platform at port 1 on the local host makes the check report bad and hasnew
        // 0.
        site.SetConfig("platform", "http://127.0.0.1:1/");
        try
        {
            Site.WaitFor(() => (string)new Client(site).Json("go/setup/systemcheck.aspx")["accupdateserver"] == "bad");
            Assert.Equal(0, (int)new Client(site).Json("go/setup/systemcheck.aspx")["hasnew"]);
        }
        finally
        {
            // Restored in finally and then waited on, so later tests reach the platform again.
            site.SetConfig("platform", platform);
        }
        Site.WaitFor(() => (string)new Client(site).Json("go/setup/systemcheck.aspx")["accupdateserver"] == "ok");
    }

    [Fact]
    public void RegistrationIsRefusedAndNothingIsSaved()
    {
        string key = site.Config("des_key");
        JObject j = new Client(site).Json("go/submitsoftreg.aspx?regname=公司&email=a@b.c&mob=13800000000");
        // A refused registration must leave reg, regcode and des_key as they were and write no
        // publickey.config.
        Assert.Equal("refused", (string)j["result"]);
        Assert.Equal("0", site.Config("reg"));
        Assert.Equal("", site.Config("regcode"));
        Assert.Equal(key, site.Config("des_key"));
        Assert.False(File.Exists(Path.Combine(site.Web, "publickey.config")));
    }
}

/// <summary>Jobs that talk to the vendor's platform once the site is set up.</summary>
[Collection("installed")]
public class PlatformTests
{
    readonly InstalledSite site;

    public PlatformTests(InstalledSite site) { this.site = site; }

    [Fact]
    public void SmsCodeAfterACaptchaRegistersAgainstTheLicence()
    {
        var c = new Client(site);
        var (j, code) = c.Captcha();
        string[] form = { "sendtype", "soft_cc", "t", "2", "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"], "mob", "13500000001" };
        // A wrong captcha stops sendsms before anything is sent, so no message is recorded for the
        // number.
        Assert.Equal("checkcodeerr", (string)c.PostJson("go/sendsms.aspx", form.Concat(new[] { "cc", code == "2222" ? "3333" : "2222" }).ToArray())["result"]);
        Assert.DoesNotContain(site.Sms(), m => (string)m["mob"] == "13500000001");
        (j, code) = c.Captcha();
        form[5] = (string)j["sid"]; form[7] = (string)j["ts"]; form[9] = (string)j["s"];
        // sendsms answers with a new session (t, sid, ts, s) for the SMS code; that session plus
        // the code read from the recorded message is what registration submits.
        JObject r = c.PostJson("go/sendsms.aspx", form.Concat(new[] { "cc", code }).ToArray());
        Assert.Equal("ok", (string)r["result"]);
        JObject sms = site.Sms().Single(m => (string)m["mob"] == "13500000001");
        Assert.Equal("soft_cc", (string)sms["sendtype"]);
        string smscode = (string)sms["sendcontent"];
        JObject reg = c.PostJson("go/userreg_submit.aspx", "t", (string)r["t"], "sid", (string)r["sid"], "ts", (string)r["ts"], "s", (string)r["s"], "cc", smscode, "un", "13500000001", "pwd", "p1", "resetpwd", "");
        // The SMS code is accepted, but the licence is full, so registration ends at usernumover.
        Assert.Equal("usernumover", (string)reg["result"]);
    }

    [Fact]
    public void ResetPasswordAndIssueSalarySmsAreSent()
    {
        var c = new Client(site);
        // Resetting a password by SMS needs a login and the admin account type; a manager gets
        // notauth, and neither refusal sends anything.
        Assert.Equal("notlogin", (string)c.PostJson("go/sendsms.aspx", "sendtype", "soft_resetpwd", "mob", "13500000002", "pwd", "np")["result"]);
        Assert.Equal("notauth", (string)site.As("manager").PostJson("go/sendsms.aspx", "sendtype", "soft_resetpwd", "mob", "13500000002", "pwd", "np")["result"]);
        Assert.DoesNotContain(site.Sms(), m => (string)m["mob"] == "13500000002");
        // The password contains +, &, = and %, and must reach the platform unchanged through the
        // form encoding.
        Assert.Equal("ok", (string)site.As("admin").PostJson("go/sendsms.aspx", "sendtype", "soft_resetpwd", "mob", "13500000002", "pwd", "n+p&q=1%")["result"]);
        Assert.Equal("n+p&q=1%", (string)site.Sms().Single(m => (string)m["mob"] == "13500000002")["sendcontent"]);
        Assert.Equal("notlogin", (string)c.PostJson("go/sendsms.aspx", "sendtype", "soft_issuesalary", "mob", "13500000003", "tableid", "1")["result"]);
        // A salary table owned by manager is inserted directly, and its id is taken as the highest
        // one.
        site.Exec("INSERT INTO SalaryTable(uid,tablehead,createdate,year,month,status) VALUES('manager','手机号\n工资','" + DateTime.Now + "',2026,11,1)");
        string tableid = site.Scalar("SELECT MAX(id) FROM SalaryTable").ToString();
        Assert.Equal("ok", (string)site.As("manager").PostJson("go/sendsms.aspx", "sendtype", "soft_issuesalary", "mob", "13500000003", "sendall", "0", "tableid", tableid)["result"]);
        JObject sms = site.Sms().Single(m => (string)m["mob"] == "13500000003");
        // The content is the table's year and month, each followed by '|'.
        Assert.Equal("2026|11|", (string)sms["sendcontent"]);
        // An employee may not issue salary messages.
        Assert.Equal("notauth", (string)site.As("employee").PostJson("go/sendsms.aspx", "sendtype", "soft_issuesalary", "mob", "1", "tableid", tableid)["result"]);
    }

    [Fact]
    public void SystemPageShowsTheFactsTheLicenceAndThePlatformConfig()
    {
        string page = site.As("admin").Get("go/system_index.aspx");
        Assert.Contains("<div id=\"sysinfo\">", page);
        // The page shows the processor count and the user count from ut; the licensed-count span
        // is empty here.
        Assert.Contains("CPU核心数：" + Environment.ProcessorCount, page);
        Assert.Contains("授权用户数/已使用数：<span style='color:#3a3'></span>个/<span style='color:#f60'>" + site.Scalar("SELECT COUNT(1) FROM ut") + "</span>", page);
        Assert.Contains("submitsoftregbt", page);
        Assert.Contains("var softconfig={\"name\":\"工资查查\"", page);
        // Even with a from parameter, the address field holds the site's own default page.
        Assert.Contains("value='" + site.Url("go/default.aspx") + "'", site.As("admin").Get("go/system_index.aspx?from=a/b"));
        Assert.Equal("{\"result\":\"notauth\"}", site.As("manager").Get("go/system_index.aspx"));
    }

    [Fact]
    public void UpdateIsFoundDownloadedAndApplied()
    {
        var admin = site.As("admin");
        JObject check = admin.Json("go/checkupdate.aspx");
        Assert.Equal(1, (int)check["hasnew"]);
        string down = (string)check["newversion"]["downaddr"];
        // A download address that is not an update package answers err and leaves no
        // gzccupdate.zip in go/temp.
        Assert.Equal("err", (string)admin.Json("go/update_down.aspx?downaddr=" + Uri.EscapeDataString(site.Url("go/help.aspx")))["result"]);
        Assert.False(File.Exists(Path.Combine(site.Web, "go", "temp", "gzccupdate.zip")));
        Assert.Equal("ok", (string)admin.Json("go/update_down.aspx?downaddr=" + Uri.EscapeDataString(down))["result"]);
        Assert.True(File.Exists(Path.Combine(site.Web, "go", "temp", "gzccupdate.zip")));
        // Applying the package writes its notes file, leaves art empty and moves sn, version and
        // updatenotes to the new release.
        Assert.Equal("ok", (string)admin.Json("go/update_doupdate.aspx")["result"]);
        Assert.True(File.Exists(Path.Combine(site.Web, "go", "update_notes.txt")));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM art")));
        Assert.Equal("101", site.Config("sn"));
        Assert.Equal("1.0.1", site.Config("version"));
        Assert.Equal("http://gzcc.example/go/update_notes.txt", site.Config("updatenotes"));
        Site.WaitFor(() => admin.Get("go/help.aspx").Contains("工资查查独立版V1.0.1"));
        // Once applied, a second apply answers currisnew and the check finds nothing newer.
        Assert.Equal("currisnew", (string)admin.Json("go/update_doupdate.aspx")["result"]);
        Assert.Equal(0, (int)admin.Json("go/checkupdate.aspx")["hasnew"]);
    }

    [Fact]
    public void SmsCountInvoiceAndHomeAddressAreKeptByThePlatform()
    {
        var admin = site.As("admin");
        admin.Post("go/sendsms.aspx", "sendtype", "soft_resetpwd", "mob", "13500000004", "pwd", "x");
        // The used count the platform reports equals the number of messages it has recorded.
        Assert.Equal(site.Sms().Count, (int)admin.Json("go/querysmsnum.aspx")["usednum"]);
        Assert.Equal("ok", (string)admin.PostJson("go/submitinvoice.aspx", "title", "某公司", "code", "91110000", "addr", "北京", "bank", "工行", "express_linkman", "张三", "express_tel", "13800000000", "express_addr", "北京市")["result"]);
        JObject inv = admin.Json("go/invoice_query.aspx");
        Assert.Equal("某公司", (string)inv["invoice"]["title"]);
        Assert.Equal("张三", (string)inv["invoice"]["express_linkman"]);
        Assert.Equal("ok", (string)admin.Json("go/savegzcchomeaddr.aspx?addr=http://gzcc.example/go/default.aspx")["result"]);
        // The saved address is read back from the platform's homeaddr.json file.
        Assert.Equal("http://gzcc.example/go/default.aspx", (string)JObject.Parse(File.ReadAllText(Path.Combine(site.Data, "platform", "homeaddr.json")))[""]);
    }

    [Fact]
    public void BillingAnswersUnpaidAndChangesNothing()
    {
        var admin = site.As("admin");
        // Both billing calls answer unpaid and leave regcode empty and expiredate unset.
        Assert.Equal("unpaid", (string)admin.Json("go/queryorder.aspx?ordercode=A1")["result"]);
        Assert.Equal("unpaid", (string)admin.Json("go/submituserupdate.aspx?v=100&buytype=soft")["result"]);
        Assert.True(string.IsNullOrEmpty(site.Config("regcode")));
        Assert.Null(site.Config("expiredate"));
    }
}
