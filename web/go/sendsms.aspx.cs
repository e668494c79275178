/*
 * Sends SMS messages through a remote service for three send types and relays its JSON reply.
 * soft_issuesalary and soft_resetpwd require login; soft_cc instead requires a passing session
 * check and issues a fresh session. Each branch builds sendcontent in its own way. sendsms then
 * posts a signed form to the configured sendsmsaddr, and the reply is parsed as JSON before it is
 * written.
 */
using System;
using System.Data;

public class go_sendsms : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        string sendtype = Request.Form["sendtype"];
        // Only these two send types go through the login checks; soft_cc and any other value skip
        // them.
        if(sendtype=="soft_issuesalary" || sendtype=="soft_resetpwd")
        {
            LitJson.JsonData loginjs = userclass.checkUserLogin_json();
            if(loginjs["login"].ToString()=="yes")
            {
                // Account type 1 is refused for both types, and soft_resetpwd also refuses every
                // type except 3.
                if(loginjs["accounttype"].ToString()=="1" || (sendtype=="soft_resetpwd" && loginjs["accounttype"].ToString()!="3"))
                {
                    tools.writeMessage(@"{""result"":""notauth""}");
                }
            }
            else
            {
                tools.writeMessage(@"{""result"":""notlogin""}");
            }
        }
        string mob = Request.Form["mob"];
        string sendall = Request.Form["sendall"];
        string sendcontent = "";
        LitJson.JsonData jsstr = new LitJson.JsonData();
        if (sendtype == "soft_cc")
        {
            //检查参数
            int t = Convert.ToInt32(Request.Form["t"]);
            string sid = Request.Form["sid"];
            string ts = Request.Form["ts"];
            string s = Request.Form["s"];
            string cc = Request.Form["cc"];
            mySession ms = new mySession();
            string checkret = ms.checkSession(sid, s, ts, t, cc, 10, "M");
            if (checkret != "ok")
            {
                tools.writeMessage(@"{""result"":""" + checkret + @"""}");
            }
            // Makes a four-character random code. Within this branch sendtype is soft_cc, so the
            // stored session value is mob followed by the code; for example, mob "x" and code
            // "ab12" give "xab12".
            string rndcode = ms.createRndStr(4);
            string[] sdr = ms.createSessionID(1, sendtype == "soft_cc" || sendtype=="cc" ? mob + rndcode : rndcode);
            jsstr = LitJson.JsonMapper.ToObject(sendsms(mob, sendtype, sendall, rndcode));
            // The new session fields go into the reply so the client can send them with its next
            // request; sdr indexes 0 to 3 map to sid, ts, s and t.
            jsstr["t"] = sdr[3];
            jsstr["sid"] = sdr[0];
            jsstr["ts"] = sdr[1];
            jsstr["s"] = sdr[2];
        }
        else if (sendtype == "soft_resetpwd")
        {
            sendcontent = Request.Form["pwd"];
            jsstr = LitJson.JsonMapper.ToObject(sendsms(mob, sendtype, sendall, sendcontent));
        }
        else if (sendtype == "soft_issuesalary")
        {
            int[] salarydate = getdate(Convert.ToInt32(Request.Form["tableid"]));
            // The content takes the form "year|month|"; for example, year Y and month M give
            // "Y|M|".
            sendcontent = salarydate[0].ToString() + "|" + salarydate[1].ToString() + "|";
            jsstr = LitJson.JsonMapper.ToObject(sendsms(mob, sendtype, sendall, sendcontent));
        }
        // For any other sendtype, jsstr stays an empty JsonData and no SMS is sent.
        tools.writeMessage(jsstr.ToJson());
    }

    /// <summary>
    /// Returns the salary table's year at index 0 and its month at index 1.
    /// </summary>
    protected int[] getdate(int tableid)
    {
        int[] sdr = new int[2];
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM salarytable WHERE id=" + tableid);
        if (dr == null) tools.writeMessage(@"{""result"":""notfound""}");
        sdr[0] = Convert.ToInt32(dr["year"]);
        sdr[1] = Convert.ToInt32(dr["month"]);
        return sdr;
    }

    protected string sendsms(string mob, string sendtype, string sendall, string sendcontent)
    {
        string strResult = "";
        soft s = new soft();
        LitJson.JsonData sid = soft.getSoftInfo();
        string url = soft.addr("sendsmsaddr");
        long ts=timehelp.ConvertDateTimeToInt(DateTime.Now);
        string strts=ts.ToString();
        // The signature s is the MD5 of the software id, the timestamp string and signkey, the
        // same scheme querysmsnum uses. Caller-supplied fields are URL-encoded so & or = inside
        // them stay within their values.
        string content = "s=" + tools.MD5(sid["id"].ToString() + strts + tools.getWebConfigKeyContent("signkey")) + "&sendtype=" + Server.UrlEncode(sendtype) + "&sendall=" + Server.UrlEncode(sendall) + "&ts=" + strts + "&mob=" + Server.UrlEncode(mob) + "&id=" + sid["id"].ToString() + "&sendcontent=" + Server.UrlEncode(sendcontent);
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        request.ContentType = "application/x-www-form-urlencoded";
        request.Method = "POST";
        byte[] bs = System.Text.Encoding.UTF8.GetBytes(content);

        // ContentLength is the UTF-8 byte count rather than the character count, so non-ASCII
        // content is sized correctly.
        request.ContentLength = bs.Length;
        using (System.IO.Stream reqStream = request.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
        System.IO.Stream stream = response.GetResponseStream();
        using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
        {
            strResult = sr.ReadToEnd();
        }
        return strResult;
    }

    /// <summary>
    /// Posts content as form data to url, writes the UTF-8 reply through tools.writeMessage, and
    /// also returns it.
    /// </summary>
    public static string Post(string url, string content)
    {
        string strResult="";
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        byte[] bs = System.Text.Encoding.UTF8.GetBytes(content);

        request.ContentLength = bs.Length;
        using (System.IO.Stream reqStream = request.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
        System.IO.Stream stream = response.GetResponseStream();
        using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
        {
            strResult=sr.ReadToEnd();
            tools.writeMessage(strResult);
        }
        return strResult;
    }
}
