/*
 * Sends one HTML mail through SMTP using a login, in UTF-8 and with an optional file attachment.
 * The constructor fills any empty sender address, password or server from the '|'-separated
 * emailpost setting. sendMail then splits the server on ':' to choose the port.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

/// <summary>
/// 发送邮件；参数为空时使用web.config中emailpost的设置(email|密码|smtp服务器[:端口])
/// </summary>
public class MyEmail
{
    private string email;
    private string pwd;
    private string smtp;

    public MyEmail(string email, string pwd, string smtp)
    {
        // A missing emailpost yields one empty field, so ep[0] always exists; the Length checks
        // stop a short setting from indexing past its end, and then pwd or smtp stays as passed.
        string[] ep = (tools.getWebConfigKeyContent("emailpost") ?? "").Split('|');
        this.email = string.IsNullOrEmpty(email) ? ep[0] : email;
        this.pwd = string.IsNullOrEmpty(pwd) && ep.Length > 1 ? ep[1] : pwd;
        this.smtp = string.IsNullOrEmpty(smtp) && ep.Length > 2 ? ep[2] : smtp;
    }

    public void sendMail(string from, string to, string subject, string body, string attachment)
    {
        using (MailMessage mail = new MailMessage(from, to, subject, body))
        {
            mail.IsBodyHtml = true;
            mail.BodyEncoding = Encoding.UTF8;
            mail.SubjectEncoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(attachment)) mail.Attachments.Add(new Attachment(attachment));
            // 'host:2525' connects to host on port 2525, while 'host' alone uses port 25; a port
            // that is not a number makes Convert.ToInt32 throw.
            string[] hostport = smtp.Split(':');
            using (SmtpClient client = new SmtpClient(hostport[0], hostport.Length > 1 ? Convert.ToInt32(hostport[1]) : 25))
            {
                client.Credentials = new NetworkCredential(email, pwd);
                client.Send(mail);
            }
        }
    }
}
