/*
 * Sends a test email to check the mail settings an admin has posted, and reports the outcome as
 * JSON. Page_Load checks the power and setup switches in web.config. It then requires a logged-in
 * account whose accounttype is "3" before it calls testEmailPost.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LitJson;
using System.Data.SqlClient;

public partial class admin_emailpost_test : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        //总开关
        if (tools.getWebConfigKeyContent("power") == "0") tools.writeMessage("系统关闭");
        //引导开关
        if (tools.getWebConfigKeyContent("setup") != "1") Response.Redirect("setup/default.aspx");
        JsonData loginjs = userclass.checkUserLogin_json();
        // The login JSON from userclass.checkUserLogin_json has "login" set to "yes" only when a
        // user is signed in; accounttype and un are read from the same object.
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");//权限不足 
            }
            else
            {
                testEmailPost();
            }
            
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");//未登录 
        }
    }
    
    
    
    
    /// <summary>
    /// Builds a MyEmail from the posted address, password and SMTP host. It sends from that address
    /// to the same address. Any exception from sendMail gives "err"; otherwise the result is "ok".
    /// </summary>
    protected void testEmailPost()
    {
        string email = Request.Form["email"];
        string pwd = Request.Form["pwd"];
        string smtp = Request.Form["smtp"];
        MyEmail me = new MyEmail(email, pwd, smtp);
        string returnstr = "";
        try
        {
            me.sendMail(email,email, "恭喜！这是工资查查发送的测试邮件", "收到此邮箱表明email服务器配置正确", "");
            returnstr = "{\"result\":\"ok\"}";

        }
        catch
        {
            returnstr = "{\"result\":\"err\"}";
        }

        tools.writeMessage(returnstr);
    }

}
