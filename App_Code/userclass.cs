/*
 * Handles login state, login, registration and single-column lookups on table ut. login_New
 * compares the password with its stored MD5 and can write the 3DES-encrypted gzccui cookie.
 * checkUserLogin_json later decrypts that cookie and confirms that the openid on its second line
 * is still an active user. Registration turns away an existing openid and stops at the licensed
 * user count from checkRegInfo, and logout expires the cookie.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using LitJson;

/// <summary>
/// 用户：登录、注册、登录状态。登录cookie gzccui为3DES加密的文本，各行依次为uid、openid、登录时间
/// </summary>
public class userclass
{
    /// <summary>登录状态 {login:yes|no, un, accounttype}；已停用的用户为no</summary>
    public static JsonData checkUserLogin_json()
    {
        JsonData jd = new JsonData();
        jd["login"] = "no";
        jd["un"] = "";
        jd["accounttype"] = "";
        string cookie = tools.readCookies("gzccui");
        if (string.IsNullOrEmpty(cookie)) return jd;
        string[] arr;
        try
        {
            arr = my3des.DecryptString(cookie).Split('\n');
        }
        catch (Exception)
        {
            return jd;
        }
        // Fewer than three lines means the text was not written by login_New; only arr[1], the
        // openid, is checked, not the uid or the time.
        if (arr.Length < 3) return jd;
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 accounttype FROM ut WHERE openid=@openid AND status=1", new SqlParameter("@openid", arr[1]));
        if (dr != null)
        {
            jd["login"] = "yes";
            jd["un"] = arr[1];
            jd["accounttype"] = dr["accounttype"].ToString();
        }
        return jd;
    }

    /// <summary>
    /// 登录，成功返回"0"；"1"用户不存在，"2"密码错误，"3"用户已停用
    /// </summary>
    /// <param name="ismd5">pwd是否已是MD5值</param>
    /// <param name="writecookie">是否写入登录cookie</param>
    /// <param name="recordlogin">是否记录登录时间与次数</param>
    public static string login_New(string un, string pwd, bool ismd5, bool writecookie, bool recordlogin)
    {
        SqlParameter[] sp = { new SqlParameter("@openid", un) };
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM ut WHERE openid=@openid", sp);
        if (dr == null) return "1";
        // The checks run in this order, so a wrong password reports 2 even for a disabled user;
        // with ismd5 the caller's value is compared as it is.
        if (dr["pwd"].ToString() != (ismd5 ? pwd : tools.MD5(pwd))) return "2";
        if (dr["status"].ToString() != "1") return "3";
        if (writecookie)
        {
            // The parts are joined with newlines, the separator checkUserLogin_json splits on.
            tools.responseCookies("gzccui", my3des.EncryptString(dr["uid"] + "\n" + dr["openid"] + "\n" + DateTime.Now.ToString()));
        }
        if (recordlogin)
        {
            SqlHelper.ExecuteSql("UPDATE ut SET lastlogin='" + DateTime.Now.ToString() + "',loginnum=loginnum+1 WHERE openid=@openid", sp);
        }
        return "0";
    }

    public static string userreg_soft(string openid, string pwd, int accounttype, int status)
    {
        // Short form: empty nickname and icon, with fixed values for the rest.
        return userreg_soft(openid, pwd, accounttype, status, "", "", 1, 1, 1, "", "", "", "", "", "");
    }

    /// <summary>
    /// 注册用户，返回 {result:ok|repeat|usernumover}；用户数不能超过授权用户数
    /// </summary>
    public static string userreg_soft(string openid, string pwd, int accounttype, int status, string nickname, string ico,
        int reserved1, int reserved2, int reserved3, string reserved4, string reserved5, string reserved6, string reserved7, string reserved8, string reserved9)
    {
        SqlParameter[] sp = {
            new SqlParameter("@openid", openid),
            new SqlParameter("@pwd", tools.MD5(pwd)),
            new SqlParameter("@nickname", nickname),
            new SqlParameter("@ico", ico),
            new SqlParameter("@status", status),
            new SqlParameter("@accounttype", accounttype),
            new SqlParameter("@createdate", DateTime.Now.ToString())
        };
        string result;
        // The same parameter array serves this lookup and the insert below; the lookup uses only
        // @openid.
        if (SqlHelper.GetSingle("SELECT TOP 1 uid FROM ut WHERE openid=@openid", sp) != null)
        {
            result = "repeat";
        }
        else
        {
            JsonData reg = new soft().checkRegInfo();
            // Registration is refused once the current count reaches the licence, so with usernum
            // 10 and 10 users the next one gets usernumover.
            if (Convert.ToInt32(reg["usernum_curr"].ToString()) >= Convert.ToInt32(reg["usernum"].ToString()))
            {
                result = "usernumover";
            }
            else
            {
                // The password is stored as its MD5, and loginnum and modifypwd start at 0.
                SqlHelper.ExecuteSql("INSERT INTO ut(openid,pwd,nickname,ico,status,accounttype,createdate,loginnum,modifypwd) VALUES(@openid,@pwd,@nickname,@ico,@status,@accounttype,@createdate,0,0)", sp);
                result = "ok";
            }
        }
        // The reply is built by hand as a JSON object with a single result key.
        return "{\"result\":\"" + result + "\"}";
    }

    /// <summary>用户表ut中某列的值，没有时为空</summary>
    public static string getUserInfo(string openid, string field)
    {
        object o = SqlHelper.GetSingle("SELECT TOP 1 " + field + " FROM ut WHERE openid=@openid", new SqlParameter("@openid", openid));
        return o == null ? "" : o.ToString();
    }

    public static void logout()
    {
        HttpCookie cookie = new HttpCookie("gzccui", "");
        // An empty value with an expiry in the past makes the browser drop gzccui.
        cookie.Expires = DateTime.Now.AddDays(-1);
        HttpContext.Current.Response.Cookies.Set(cookie);
    }
}
