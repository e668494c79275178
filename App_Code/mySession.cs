/*
 * Issues and checks captcha sessions without keeping the code on the server. createSessionID signs
 * the session id, timestamp, type and code into s and caches only s under the session id.
 * checkSession rebuilds that signature from what the client sends back and then removes the entry,
 * so each session is checked once. createRndStr makes the code and createCCImg draws it as a PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;

/// <summary>
/// 验证码会话：不在服务器保存验证码，只保存一次性的会话号；s为会话号、时间、类型(1短信，其它为图片)与验证码的签名
/// </summary>
public class mySession
{
    private const string chars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

    public string createRndStr(int len)
    {
        byte[] b = new byte[len];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
        char[] c = new char[len];
        for (int i = 0; i < len; i++) c[i] = chars[b[i] % chars.Length];
        return new string(c);
    }

    /// <summary>返回 [sid, ts, s, t]</summary>
    public string[] createSessionID(int t, string data)
    {
        string sid = Guid.NewGuid().ToString("N");
        string ts = timehelp.ConvertDateTimeToInt(DateTime.Now).ToString();
        string s = sign(sid, ts, t, data);
        // The entry lasts one day, so a session is usable until that expiry or its first check,
        // whichever comes first.
        HttpRuntime.Cache.Insert("mySession_" + sid, s, null, DateTime.Now.AddDays(1), Cache.NoSlidingExpiration);
        return new string[] { sid, ts, s, t.ToString() };
    }

    /// <summary>
    /// 检查验证码：签名相符、会话未用过、在时限内(unit: S秒 M分 H时)，返回ok或错误词；验证码错误也用掉会话
    /// </summary>
    public string checkSession(string sid, string s, string ts, int t, string data, int timeout, string unit)
    {
        long created;
        if (string.IsNullOrEmpty(sid) || string.IsNullOrEmpty(s) || !long.TryParse(ts, out created)) return "sessionerr";
        // A wrong signature removes the cache entry as well, so a failed guess uses up the
        // session.
        if (sign(sid, ts, t, data) != s)
        {
            HttpRuntime.Cache.Remove("mySession_" + sid);
            return "checkcodeerr";
        }
        // Remove returns the stored value, so null here means the session was already checked or
        // the cached entry has expired.
        if (HttpRuntime.Cache.Remove("mySession_" + sid) == null) return "sessionused";
        // Any unit other than S or H counts as minutes, so timeout 5 with unit M allows 300
        // seconds.
        long seconds = unit == "S" ? timeout : unit == "H" ? timeout * 3600 : timeout * 60;
        if (timehelp.ConvertDateTimeToInt(DateTime.Now) - created > seconds) return "timeout";
        return "ok";
    }

    /// <summary>验证码图片，base64的PNG</summary>
    public string createCCImg(string code)
    {
        Random rnd = new Random();
        using (Bitmap bmp = new Bitmap(code.Length * 18 + 10, 32))
        using (Graphics g = Graphics.FromImage(bmp))
        using (Font font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.White);
            for (int i = 0; i < 6; i++)
                g.DrawLine(Pens.LightGray, rnd.Next(bmp.Width), rnd.Next(bmp.Height), rnd.Next(bmp.Width), rnd.Next(bmp.Height));
            for (int i = 0; i < code.Length; i++)
                g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 5 + i * 18, rnd.Next(0, 6));
            bmp.Save(ms, ImageFormat.Png);
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    private static string sign(string sid, string ts, int t, string data)
    {
        // Any t other than 1 signs as 0, and data is upper-cased, so a code typed in lower case
        // still matches.
        return tools.MD5(sid + "|" + ts + "|" + (t == 1 ? "1" : "0") + "|" + (data ?? "").ToUpper() + "|" + tools.getWebConfigKeyContent("des_key"));
    }
}
