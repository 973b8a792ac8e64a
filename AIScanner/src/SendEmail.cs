using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using UnityEngine;

public class SendEmail
{
    private static MailMessage mailMessage_mai;

    public SendEmail() { }

    private static SmtpClient smtpClient = null;

    /// <summary>
    /// Returns true as soon as SendAsync starts without throwing. Delivery finishes later, so true
    /// does not mean the mail arrived.
    /// </summary>
    public static bool SendMail(string from, string pwd, string to, string title, string body)
    {
        smtpClient = new SmtpClient(CommonData.SmtpHost, CommonData.SmtpPort);
        smtpClient.EnableSsl = true;            //启用SSL加密
        smtpClient.UseDefaultCredentials = false;   //是否使用系统默认身份验证
        var cre_You = new NetworkCredential(from, pwd);
        var credentialCache = new NetworkCredential(from, pwd);
        smtpClient.Credentials = credentialCache;
        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;

        mailMessage_mai = new System.Net.Mail.MailMessage(from, to);
        mailMessage_mai.Subject = title; //邮件标题
        mailMessage_mai.Body = body; //邮件主体
        // The body is sent as UTF-8 HTML, so callers pass markup rather than plain text.
        mailMessage_mai.IsBodyHtml = true;
        mailMessage_mai.BodyEncoding = System.Text.Encoding.UTF8;

        try
        {
            // The second argument is the user token that SmtpClient hands back when the send
            // completes.
            smtpClient.SendAsync(mailMessage_mai, "000000000");
            return true;
        }

        catch (Exception)
        {
            return false;
        }
    }
}
