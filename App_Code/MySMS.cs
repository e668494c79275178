/*
 * Posts one SMS request to the platform's sendsmsaddr as a URL-encoded form and returns the
 * platform's reply text unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

/// <summary>
/// 通过平台发送短信(sendsmsaddr)
/// </summary>
public class MySMS
{
    /// <summary>发送短信，返回平台的应答</summary>
    public string sendsms(string mob, string sendtype, string sendcontent)
    {
        LitJson.JsonData sid = soft.getSoftInfo();
        string ts = timehelp.ConvertDateTimeToInt(DateTime.Now).ToString();
        // s is the MD5 of the software id, the integer timestamp ts and the signkey setting, and
        // the same ts goes out with it so the platform can rebuild s; sendall is sent empty and
        // the free-text fields are URL-encoded.
        string content = "s=" + tools.MD5(sid["id"].ToString() + ts + tools.getWebConfigKeyContent("signkey")) + "&sendtype=" + HttpUtility.UrlEncode(sendtype) + "&sendall=&ts=" + ts + "&mob=" + HttpUtility.UrlEncode(mob) + "&id=" + sid["id"].ToString() + "&sendcontent=" + HttpUtility.UrlEncode(sendcontent);
        using (WebClient wc = new WebClient())
        {
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return wc.UploadString(soft.addr("sendsmsaddr"), content);
        }
    }
}
