/*
 * Emails the caller one of their own salary slips as an HTML table. Page_Load checks the power and
 * setup settings and login. doSendMySalary then loads the detail row by id and the caller's id,
 * and loads its parent table for the headers, year and month. It mails the result from the first
 * emailpost address to the email query value.
 */
using System;
using System.Data;

public class go_sendMySalary : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("power") == "0")
        {
            tools.writeMessage(@"{""result"":""systemclose""}");
        }
        if (tools.getWebConfigKeyContent("setup") != "1")
        {
            tools.writeMessage(@"{""result"":""notsetup""}");
        }

        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            int id = Convert.ToInt32(Request.QueryString["id"]);
            doSendMySalary(loginjs["un"].ToString(), id);
        }
        // The login JSON is written whether or not the caller is logged in.
        tools.writeMessage(loginjs.ToJson());

    }

    protected void doSendMySalary(string openid, int id)
    {
        string email;
        email = Request.QueryString["email"];
        string emailpost = tools.getWebConfigKeyContent("emailpost");
        // emailpost is pipe-separated, and only its first part is used, as the sender address.
        string[] emailpostarr = emailpost.Split('|');
        DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM salarydetailtable WHERE f1='" + openid + "' AND id=" + id);
        int tableid = Convert.ToInt32(dr["tableid"]);
        DataRow sdr = SqlHelper.QueryRow("SELECT TOP 1 * FROM salarytable WHERE id=" + tableid);
        string[] tablehead = sdr["tablehead"].ToString().Split('\n');

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // The slip title combines the parent table's year and month.
        string title = sdr["year"] + "年" + sdr["month"] + "月工资条";
        sb.Append("<table>");
        sb.Append("<caption>" + title + "</caption>");
        for (int i = 0; i < tablehead.Length; i++)
        {
            // Header i pairs with column f(i+1); for example, header 0 pairs with f1.
            sb.Append(@"<tr><td>" + tablehead[i] + @"</td><td>" + dr["f" + Convert.ToString(i + 1)] + @"</td></tr>");
        }
        sb.Append("</table>");

        MyEmail em = new MyEmail("", "", "");

        string strresult = "";
        // Any exception from sendMail becomes result "err", and the exception details are dropped.
        try
        {
            em.sendMail(@emailpostarr[0], @email, @title, @sb.ToString(), "");
            strresult = @"{""result"":""ok""}";
        }
        catch
        {
            strresult = @"{""result"":""err""}";
        }
        tools.writeMessage(strresult);
    }
}
