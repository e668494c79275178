/*
 * Checks, through an admin client made for each test, that mail settings are stored in the
 * emailpost setting and used for test mail. It also checks that an employee can mail the slip of
 * their own salary row, and that database and site backups are zipped and then cleared. Sent mail
 * is read from the text site.Mail returns, and settings through site.Config. WaitFor retries until
 * the site reflects a changed setting.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Mail settings and mail, and the backups.</summary>
[Collection("installed")]
public class MailAndBackupTests
{
    readonly InstalledSite site;
    readonly Client admin;

    public MailAndBackupTests(InstalledSite site)
    {
        this.site = site;
        admin = site.As("admin");
    }

    [Fact]
    public void EmailSettingsAreSavedAndTheTestMailIsSent()
    {
        string smtp = "127.0.0.1:" + site.SmtpPort;
        Assert.Equal("ok", (string)admin.PostJson("go/admin_emailpost_save.aspx", "email", "hr@gzcc.test", "pwd", "secret", "smtp", smtp)["result"]);
        // The three fields are joined with '|' in the order MyEmail's constructor reads them.
        Assert.Equal("hr@gzcc.test|secret|" + smtp, site.Config("emailpost"));
        // Retried until the system page reports the setting as set.
        Site.WaitFor(() => admin.Get("go/system_index.aspx").Contains("(已设置)"));
        Assert.Equal("ok", (string)admin.PostJson("admin/emailpost_test.aspx", "email", "test47@gzcc.test")["result"]);
        Site.WaitFor(() => site.Mail().Contains("To: test47@gzcc.test"), 20);
        Assert.Equal("notauth", (string)site.As("manager").PostJson("admin/emailpost_test.aspx", "email", "x@gzcc.test")["result"]);
    }

    [Fact]
    public void TestMailFailsWhenNoMailServerListens()
    {
        string[] saved = site.Config("emailpost").Split('|');
        // A port chosen to differ from the test SMTP port, so that sending fails.
        string nowhere = "127.0.0.1:" + (site.SmtpPort == 1 ? 2 : 1);
        Assert.Equal("ok", (string)admin.PostJson("go/admin_emailpost_save.aspx", "email", saved[0], "pwd", saved[1], "smtp", nowhere)["result"]);
        Site.WaitFor(() => (string)admin.PostJson("admin/emailpost_test.aspx", "email", "none@gzcc.test")["result"] == "err");
        // The saved settings are restored, then the test waits for a test mail to succeed again.
        Assert.Equal("ok", (string)admin.PostJson("go/admin_emailpost_save.aspx", "email", saved[0], "pwd", saved[1], "smtp", saved[2])["result"]);
        Site.WaitFor(() => (string)admin.PostJson("admin/emailpost_test.aspx", "email", "back@gzcc.test")["result"] == "ok");
    }

    [Fact]
    public void EmployeeMailsTheSlipOfTheirRow()
    {
        site.AddUser("13300000001", 1);
        var manager = site.As("manager");
        // The manager creates a salary table with two header columns and inputs one row keyed by
        // the new employee's mobile number.
        string tid = manager.Post("go/saveST.aspx", "month", "7", "year", "2026", "totalcol", "3", "th", "姓名\n合计", "modifytid", "0");
        manager.Post("go/salarydetail_input.aspx", "tid", tid, "v", "13300000001\n李四\n6500");
        string id = site.Scalar("SELECT id FROM SalaryDetailTable WHERE tableid=" + tid).ToString();
        var employee = new Client(site);
        employee.Login("13300000001", Site.Pwd);
        // The employee asks for their own row by its id and names the address to send it to.
        Assert.Equal("ok", (string)employee.Json("go/sendMySalary.aspx?id=" + id + "&email=lisi@gzcc.test")["result"]);
        Site.WaitFor(() => site.Mail().Contains("To: lisi@gzcc.test"), 20);
        string message = site.Mail().Substring(site.Mail().LastIndexOf("To: lisi@gzcc.test"));
        // The body is taken from the lines after the first blank line up to a '---' boundary and
        // decoded from base64 as UTF-8.
        string body = string.Concat(message.Split('\n').SkipWhile(l => l.Trim() != "").TakeWhile(l => !l.StartsWith("---")));
        string html = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim()));
        // The slip lists the mobile number first, then each header column with its value.
        Assert.Equal("<table><caption>2026年7月工资条</caption><tr><td>手机号</td><td>13300000001</td></tr><tr><td>姓名</td><td>李四</td></tr><tr><td>合计</td><td>6500</td></tr></table>", html);
    }

    [Fact]
    public void DatabaseAndSiteBackupsAreZippedAndCleared()
    {
        JObject files = admin.Json("go/filebak.aspx");
        Assert.Equal("ok", (string)files["result"]);
        JObject db = admin.Json("go/databak.aspx");
        Assert.Equal("ok", (string)db["result"]);
        string dbbak = Path.Combine(site.Web, "go", "dbbak");
        Assert.True(File.Exists(Path.Combine(dbbak, (string)db["file"])));
        // The database backup sits beside its zip under the name without .zip. Its first bytes
        // show a SQLite file, and the zip entry has the same size; that entry is named by the full
        // path without its leading slash.
        string bak = Path.Combine(dbbak, ((string)db["file"]).Replace(".zip", ""));
        Assert.Equal("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(bak), 0, 15));
        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(dbbak, (string)db["file"])))
            Assert.Equal(new FileInfo(bak).Length, zip.GetEntry(bak.TrimStart('/')).Size);
        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(dbbak, (string)files["file"])))
        {
            Assert.NotNull(zip.GetEntry(Path.Combine(site.Web, "web.config").TrimStart('/')));
            // The site zip leaves out files under dbbak.
            Assert.DoesNotContain(zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>(), e => e.IsFile && e.Name.Contains("/dbbak/"));
        }
        // 3 matches the database zip, its unzipped copy and the site zip made above.
        Assert.Equal(3, (int)admin.Json("go/clearbak.aspx")["num"]);
        Assert.Empty(Directory.GetFiles(Path.Combine(site.Web, "dbbak")));
        Assert.Empty(Directory.GetFiles(dbbak));
    }
}
