/*
 * Sends one HTML, UTF-8 email through an SMTP client built from CommonData host and port, with SSL
 * and the sender's own credentials. Both the client and the message sit in static fields that each
 * call replaces. A true result only means SendAsync returned without throwing; delivery finishes
 * later.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;
using UnityEngine;

public class SendEmail
{
    private static MailMessage mailMessage;

    public SendEmail() { }

    private static SmtpClient smtpClient = null;

    public static bool SendMail(string from, string pwd, string to, string title, string body)
    {
        smtpClient = new SmtpClient(CommonData.SmtpHost, CommonData.SmtpPort);
        smtpClient.EnableSsl = true;            //启用SSL加密
        smtpClient.UseDefaultCredentials = false;   //是否使用系统默认身份验证
        smtpClient.Credentials = new NetworkCredential(from, pwd);
        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;

        mailMessage = new System.Net.Mail.MailMessage(from, to);
        mailMessage.Subject = title; //邮件标题
        mailMessage.Body = body; //邮件主体
        mailMessage.IsBodyHtml = true;
        mailMessage.BodyEncoding = System.Text.Encoding.UTF8;

        try
        {
            // The string is the user token passed back with the client's completion event.
            smtpClient.SendAsync(mailMessage, "000000000");
            return true;
        }

        catch (Exception)
        {
            return false;
        }
    }
}
