/*
 * Starts one private copy of the web site per fixture. Site copies web/ to a temp folder, points
 * web.config and connectionStrings.config at freshly picked loopback ports, runs scripts/start.sh
 * with those ports in its environment, and waits first for the database port and then for the help
 * page. Tests reach the site through Client, which keeps cookies and solves the login captcha, and
 * reach the database directly through Exec and Scalar. The collection definitions give every test
 * class in a collection the same Site, and the assembly attribute runs tests one at a time so they
 * never race on it. Dispose stops the script's process group and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Hosts a copy of web/ through scripts/start.sh on free loopback ports, with its own data folder; stops it on Dispose.
/// Installed: the state the wizard leaves (database made with its statements and sql.txt, setup 1) and the users
/// admin (3), manager (2) and employee (1), inserted directly. The licence is never passed: reg stays 0.
/// </summary>
public class Site : IDisposable
{
    /// <summary>
    /// Found once per test run by walking up from the test binaries.
    /// </summary>
    public static readonly string Repo = FindRepo();
    public readonly string Dir, Web, Data;
    /// <summary>
    /// All four ports are picked as the object is built, before the constructor body runs, so the
    /// config edits and the script see the same values.
    /// </summary>
    public readonly int SitePort = FreePort(), SqlPort = FreePort(), PlatformPort = FreePort(), SmtpPort = FreePort();
    readonly Process process;
    /// <summary>
    /// Logged-in clients keyed by openid, filled by As.
    /// </summary>
    readonly Dictionary<string, Client> logins = new Dictionary<string, Client>();
    public const string Pwd = "pass1234";

    /// <summary>
    /// installed decides whether setup is marked done and whether the database and the three users
    /// are made; NewSite passes false and InstalledSite true.
    /// </summary>
    protected Site(bool installed)
    {
        // A fresh GUID-named folder keeps each fixture's files apart.
        Dir = Path.Combine(Path.GetTempPath(), "gzcc-test-" + Guid.NewGuid().ToString("N"));
        Web = Path.Combine(Dir, "web");
        Data = Path.Combine(Dir, "data");
        Copy(Path.Combine(Repo, "web"), Web);
        // Only keys already present in web.config can be set, because Setting returns null for a
        // missing key.
        EditConfig(x =>
        {
            Setting(x, "platform").SetAttributeValue("value", "http://127.0.0.1:" + PlatformPort + "/");
            Setting(x, "emailpost").SetAttributeValue("value", "gzcc@localhost||127.0.0.1:" + SmtpPort);
            if (installed) Setting(x, "setup").SetAttributeValue("value", "1");
        });
        string connections = Path.Combine(Web, "connectionStrings.config");
        XDocument cs = XDocument.Load(connections);
        // Points the first add element at the database behind this fixture's SQL port, before the
        // site starts and reads it.
        cs.Root.Element("add").SetAttributeValue("connectionString", ConnectionString("gzcc"));
        cs.Save(connections);
        // setsid gives the script a session of its own, so Dispose can signal its whole process
        // group and reach every child it starts.
        var psi = new ProcessStartInfo("setsid", "bash " + Path.Combine(Repo, "scripts", "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["WEB"] = Web;
        psi.EnvironmentVariables["DATA"] = Data;
        psi.EnvironmentVariables["SITE_PORT"] = SitePort.ToString();
        // The FastCGI port is only handed to the script, so it is not kept.
        psi.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
        psi.EnvironmentVariables["SQL_PORT"] = SqlPort.ToString();
        psi.EnvironmentVariables["PLATFORM_PORT"] = PlatformPort.ToString();
        psi.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
        process = Process.Start(psi);
        // Connect throws until the SQL server listens, and WaitFor swallows that until its
        // deadline.
        WaitFor(() => { using (var c = new TcpClient()) c.Connect("127.0.0.1", SqlPort); return true; });
        if (installed)
        {
            CreateDatabase("gzcc");
            AddUser("admin", 3);
            AddUser("manager", 2);
            AddUser("employee", 1);
        }
        // Any error or timeout counts as not ready; the help page must contain the site's title
        // text.
        WaitFor(() => new Client(this).Get("go/help.aspx").Contains("工资查查"));
    }

    public void Dispose()
    {
        // The minus before the id makes kill address the process group set up by setsid, not just
        // the one process.
        Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        process.WaitForExit(20000);
        // Waits up to 20 s for the script to end; if files are still held, the folder's
        // IOException is ignored.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    public string Url(string path) => "http://127.0.0.1:" + SitePort + "/" + path;

    /// <summary>
    /// Signs in with SQL authentication to the fixture's own SQL port; db picks the catalog.
    /// </summary>
    public string ConnectionString(string db) =>
        "Data Source=127.0.0.1," + SqlPort + ";Initial Catalog=" + db + ";Persist Security Info=True;User ID=sa;password=gzcc;Integrated Security=false";

    // The wizard's own statements (go_setup_createdb.createDB and createTable).
    public void CreateDatabase(string dbname)
    {
        // Connects to master, because the target database does not exist yet.
        using (var conn = new SqlConnection(ConnectionString("master")))
        {
            conn.Open();
            var cmd = new SqlCommand("SELECT name FROM master.dbo.sysdatabases WHERE name = @dbname", conn);
            cmd.Parameters.AddWithValue("@dbname", dbname);
            // Stops the fixture if a database of that name already exists, so installing never
            // reuses one.
            Assert.Null(cmd.ExecuteScalar());
            cmd.Parameters.Clear();
            cmd.CommandText = "CREATE DATABASE [" + dbname + "]  ON (NAME = N'" + dbname + "_Data', FILENAME = N'c:\\db\\" + dbname + ".mdf' , SIZE = 5, FILEGROWTH = 10%) LOG ON (NAME = N'" + dbname + "_Log', FILENAME = N'c:\\db\\" + dbname + "_log.LDF' , SIZE = 12, FILEGROWTH = 10%) COLLATE Chinese_PRC_CI_AS";
            cmd.ExecuteNonQuery();
            // sql.txt from the copied site holds the table script, with $DBName$ as its
            // placeholder.
            cmd.CommandText = File.ReadAllText(Path.Combine(Web, "go", "setup", "sql.txt")).Replace("$DBName$", dbname);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Inserts the user directly, with the password stored as the uppercase hex MD5 of Pwd, status
    /// 1 unless told otherwise, and login counters at zero.
    /// </summary>
    public void AddUser(string openid, int accounttype, int status = 1) =>
        Exec("INSERT INTO ut(openid,pwd,nickname,ico,status,accounttype,createdate,loginnum,modifypwd) VALUES('" + openid + "','" + MD5(Pwd) + "','','', " + status + "," + accounttype + ",'" + DateTime.Now + "',0,0)");

    /// <summary>
    /// Opens a new connection for each call and returns the affected row count.
    /// </summary>
    public int Exec(string sql)
    {
        using (var conn = new SqlConnection(ConnectionString("gzcc")))
        {
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns the first column of the first row; null when the query returns no rows.
    /// </summary>
    public object Scalar(string sql)
    {
        using (var conn = new SqlConnection(ConnectionString("gzcc")))
        {
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteScalar();
        }
    }

    /// <summary>
    /// Reads the file on each call, so it sees what the site wrote; a missing key gives null.
    /// </summary>
    public string Config(string key) => (string)Setting(XDocument.Load(ConfigFile), key)?.Attribute("value");

    public void SetConfig(string key, string value) => EditConfig(x => Setting(x, key).SetAttributeValue("value", value));

    string ConfigFile => Path.Combine(Web, "web.config");

    void EditConfig(Action<XDocument> edit)
    {
        XDocument x = XDocument.Load(ConfigFile);
        edit(x);
        x.Save(ConfigFile);
    }

    /// <summary>
    /// First add element under appSettings with that key, or null.
    /// </summary>
    static XElement Setting(XDocument x, string key) => x.Descendants("appSettings").Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);

    /// <summary>The messages the platform stand-in was asked to send.</summary>
    public List<JObject> Sms()
    {
        // One JSON object per line; a missing file means nothing was sent yet.
        string file = Path.Combine(Data, "platform", "sms.log");
        return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToList() : new List<JObject>();
    }

    /// <summary>What the mail server printed of the messages it received.</summary>
    public string Mail() => File.ReadAllText(Path.Combine(Data, "run", "mail.log"));

    /// <summary>A client logged in as openid (password Pwd) through the captcha and submitlogin, kept for the fixture.</summary>
    public Client As(string openid)
    {
        // Logs in once per openid. Later calls return the same client and session, so a test that
        // disables or deletes that user affects the rest of the fixture.
        if (!logins.ContainsKey(openid))
        {
            var c = new Client(this);
            Assert.Equal("ok", c.Login(openid, Pwd)["result"].ToString());
            logins[openid] = c;
        }
        return logins[openid];
    }

    /// <summary>
    /// Uppercase hex, two digits per byte, 32 characters, matching what AddUser stores.
    /// </summary>
    public static string MD5(string text) =>
        string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));

    /// <summary>
    /// Calls ready every 500 ms until it returns true.
    /// </summary>
    public static void WaitFor(Func<bool> ready, int seconds = 120)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (true)
        {
            try { if (ready()) return; }
            catch (Exception) when (DateTime.Now < end) { }
            // Reached when ready returned false; the default 120 s allows about 240 tries.
            if (DateTime.Now >= end) throw new TimeoutException("not ready in " + seconds + " s");
            Thread.Sleep(500);
        }
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the site
        // can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Copies recursively. File.Copy throws if a target file exists, which the fresh folder rules
    /// out.
    /// </summary>
    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    static string FindRepo()
    {
        string d = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "gzcc.csproj"))) d = Path.GetDirectoryName(d);
        return d;
    }
}

/// <summary>The site as shipped: setup 0, no database.</summary>
public class NewSite : Site { public NewSite() : base(false) { } }

/// <summary>The site as the wizard leaves it, with its three users.</summary>
public class InstalledSite : Site { public InstalledSite() : base(true) { } }

/// <summary>
/// Test classes marked with these names share one fixture instance, made before their first test
/// and disposed after their last.
/// </summary>
[CollectionDefinition("new")] public class NewCollection : ICollectionFixture<NewSite> { }
[CollectionDefinition("installed")] public class InstalledCollection : ICollectionFixture<InstalledSite> { }

/// <summary>
/// A browser: its own cookies, no redirects followed. A request that meets the site's restart after a web.config
/// change can go unanswered under Mono's fastcgi server, so a request gives up after 30 s and WaitFor tries again.
/// </summary>
public class Client
{
    readonly Site site;
    readonly HttpClient http;
    public readonly CookieContainer Cookies = new CookieContainer();

    public Client(Site site)
    {
        this.site = site;
        // Redirects are not followed, so tests can read Location; each request gives up after 30
        // s.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) };
    }

    /// <summary>
    /// Blocks on the task: GET when form is null, POST otherwise.
    /// </summary>
    public HttpResponseMessage Send(string path, HttpContent form = null) =>
        (form == null ? http.GetAsync(site.Url(path)) : http.PostAsync(site.Url(path), form)).Result;

    public string Get(string path) => Send(path).Content.ReadAsStringAsync().Result;

    /// <summary>
    /// pairs alternate name and value; an odd count throws at the last name.
    /// </summary>
    public string Post(string path, params string[] pairs)
    {
        var form = new List<KeyValuePair<string, string>>();
        for (int i = 0; i < pairs.Length; i += 2) form.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
        return Send(path, new FormUrlEncodedContent(form)).Content.ReadAsStringAsync().Result;
    }

    public JObject Json(string path) => JObject.Parse(Get(path));

    public JObject PostJson(string path, params string[] pairs) => JObject.Parse(Post(path, pairs));

    /// <summary>A captcha session from getCheckCode, its code found from the signature with the site's des_key.</summary>
    public (JObject session, string code) Captcha(int t = 2, string mob = "")
    {
        JObject j = Json("go/getCheckCode.aspx?t=" + t + "&mob=" + mob);
        // For t = 1 the mobile becomes part of the signed text, so it is passed on as the prefix.
        return (j, Solve(j, t == 1 ? mob : "", site.Config("des_key")));
    }

    /// <summary>
    /// Rebuilds the signed bytes as sid|ts|t|PREFIX, then four code bytes, then |key. It tries
    /// every four-character code from the 32-character alphabet, at most 32^4 = 1,048,576 MD5
    /// hashes, until one equals the 16 bytes hex-encoded at the start of s.
    /// </summary>
    public static string Solve(JObject j, string prefix, string key)
    {
        const string chars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        // Any t other than "1" is signed as 0.
        int t = (string)j["t"] == "1" ? 1 : 0;
        byte[] head = Encoding.UTF8.GetBytes(j["sid"] + "|" + j["ts"] + "|" + t + "|" + prefix.ToUpper());
        byte[] tail = Encoding.UTF8.GetBytes("|" + key);
        // Four zero bytes hold the code's place and are overwritten for each candidate, so the
        // buffer is built only once.
        byte[] buf = head.Concat(new byte[4]).Concat(tail).ToArray();
        string s = (string)j["s"];
        byte[] want = Enumerable.Range(0, 16).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
        using (var md5 = System.Security.Cryptography.MD5.Create())
            foreach (char a in chars) foreach (char b in chars) foreach (char c in chars) foreach (char d in chars)
            {
                buf[head.Length] = (byte)a; buf[head.Length + 1] = (byte)b; buf[head.Length + 2] = (byte)c; buf[head.Length + 3] = (byte)d;
                if (md5.ComputeHash(buf).SequenceEqual(want)) return "" + a + b + c + d;
            }
        throw new InvalidOperationException("no code matches the captcha's signature");
    }

    /// <summary>
    /// Takes a default captcha (t = 2) and posts the solved code with sid, ts and s so the server
    /// can check it. Returns submitlogin's JSON, whose result is "ok" on success.
    /// </summary>
    public JObject Login(string un, string pwd)
    {
        var (j, code) = Captcha();
        return PostJson("go/submitlogin.aspx", "un", un, "pwd", pwd, "cc", code, "sid", (string)j["sid"], "ts", (string)j["ts"], "s", (string)j["s"]);
    }
}
