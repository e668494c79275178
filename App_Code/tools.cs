/*
 * Small helpers for the current HTTP request and site: appSettings lookup, response output,
 * URL-encoded cookies, MD5 hex digests, GET downloads and time-stamped log lines under the site's
 * temp folder.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Configuration;

/// <summary>
/// 常用工具：配置读取、输出、cookie、MD5、网页获取、日志
/// </summary>
public class tools
{
    /// <summary>web.config中appSettings的值，不存在时为null</summary>
    public static string getWebConfigKeyContent(string key)
    {
        return WebConfigurationManager.AppSettings[key];
    }

    /// <summary>输出内容并结束本次请求</summary>
    public static void writeMessage(string str)
    {
        HttpResponse response = HttpContext.Current.Response;
        response.Write(str);
        // End stops the request by throwing ThreadAbortException, so code after a writeMessage
        // call does not run.
        response.End();
    }

    public static string readCookies(string name)
    {
        HttpCookie cookie = HttpContext.Current.Request.Cookies[name];
        return cookie == null ? null : HttpUtility.UrlDecode(cookie.Value);
    }

    public static void responseCookies(string name, string value)
    {
        // Values are URL-encoded here and decoded by readCookies, so characters like ';' or
        // non-ASCII text round-trip; HttpOnly keeps the cookie from page script.
        HttpCookie cookie = new HttpCookie(name, HttpUtility.UrlEncode(value));
        cookie.HttpOnly = true;
        HttpContext.Current.Response.Cookies.Set(cookie);
    }

    /// <summary>UTF-8文本的MD5，32位大写十六进制</summary>
    public static string MD5(string str)
    {
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
            StringBuilder sb = new StringBuilder();
            // X2 gives two uppercase hex digits per byte, so the 16-byte hash becomes 32
            // characters; null input hashes as the empty string.
            foreach (byte b in hash) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }

    /// <summary>以GET方式获取网页内容；isutf8为false时按charset(空为系统默认)解码；失败时抛出异常</summary>
    public static string getWebContent(string url, bool isutf8, string charset)
    {
        using (WebClient wc = new WebClient())
        {
            // An unknown charset name makes Encoding.GetEncoding throw.
            wc.Encoding = isutf8 ? Encoding.UTF8 : (string.IsNullOrEmpty(charset) ? Encoding.Default : Encoding.GetEncoding(charset));
            return wc.DownloadString(url);
        }
    }

    /// <summary>追加日志到站点temp目录下的文件，filename为空时写入update.log</summary>
    public static void writeLog(string filename, string str)
    {
        // The temp folder has to exist: AppendAllText creates the file but not the directory.
        string path = Path.Combine(HttpRuntime.AppDomainAppPath, "temp", string.IsNullOrEmpty(filename) ? "update.log" : filename);
        File.AppendAllText(path, DateTime.Now.ToString() + " " + str + Environment.NewLine);
    }
}
