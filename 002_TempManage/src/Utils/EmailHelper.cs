/*
 * Sends one HTML message, with optional file attachments, to each address in a semicolon-separated
 * list and returns how many sends succeeded. With ssl set it goes through System.Web.Mail, passing
 * authentication, port and SSL as CDO configuration fields. Otherwise it uses
 * System.Net.Mail.SmtpClient with network credentials. A failure for one recipient is appended to
 * errMsg and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Web.Mail;
using Attachment = System.Net.Mail.Attachment;
using MailMessage = System.Web.Mail.MailMessage;

namespace TempManage.Utils
{
    /// <summary>
    /// 发送邮件辅助类
    /// </summary>
    public class EmailHelper
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="contents"></param>
        /// <param name="filesUrl"></param>
        /// <param name="fromEmail"></param>
        /// <param name="fromPassword"></param>
        /// <param name="smtp"></param>
        /// <param name="port"></param>
        /// <param name="ssl"></param>
        /// <param name="toEmail"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static int ToSendEmail(string subject, string contents, List<string> filesUrl, string fromEmail, string fromPassword, string smtp, int port, bool ssl, string toEmail, out string errMsg)
        {
            errMsg = "";
            int succ = 0;
            // Every piece between semicolons gets its own message, with no trimming, so two
            // addresses give two sends and a return value of 2 when both go through.
            var arrEmail = toEmail.Split(';');
            for (var i = 0; i < arrEmail.Length; i++)
            {
                if (ssl)
                {
                    MailMessage mail = new MailMessage();
                    mail.Subject = subject;
                    mail.BodyFormat = MailFormat.Html;
                    mail.Body = contents;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.Priority = System.Web.Mail.MailPriority.Normal;
                    mail.From = fromEmail;
                    mail.To = arrEmail.GetValue(i).ToString();
                    // Attachments are read from each path in filesUrl and sent Base64-encoded. A
                    // null filesUrl means no attachments.
                    if (filesUrl != null)
                    {
                        foreach (var fileUrl in filesUrl)
                        {
                            mail.Attachments.Add(new MailAttachment(fileUrl, MailEncoding.Base64));
                        }
                    }
                    //设置发件人信箱的用户名和密码   
                    mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate",
                        "1");
                    mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername",
                        fromEmail);
                    mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword",
                        fromPassword);
                    //设置端口号465或25(根据说明书设置相应的端口号)   
                    if (port == 0)
                    {
                        // Port 0 means the default, 465 on this path. Because the parameter itself
                        // is overwritten, every later recipient in the loop keeps that value.
                        port = 465;
                    }
                    mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport",
                        port);
                    //开启SSL加密   
                    mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl",
                        true);
                    // SmtpServer is a static property of SmtpMail, so it is set again before each
                    // send.
                    SmtpMail.SmtpServer = smtp;
                    try
                    {
                        SmtpMail.Send(mail);
                        succ++;
                    }
                    catch (Exception ex)
                    {
                        // Errors are concatenated with no separator between recipients, each
                        // written as address, colon, exception message.
                        errMsg += arrEmail.GetValue(i).ToString() + ":" + ex.Message;
                    }
                }
                else
                {
                    SmtpClient smtpCli = new SmtpClient();
                    smtpCli.Host = smtp;
                    smtpCli.EnableSsl = false;//不启用SSL加密    
                    if (port == 0)
                    {
                        // Port 0 falls back to 25 on this plain path, and that value again sticks
                        // for later recipients.
                        port = 25;
                    }
                    smtpCli.Port = port;
                    smtpCli.UseDefaultCredentials = false;//credentials are set below (Mono has no default credentials)
                    smtpCli.Credentials = new System.Net.NetworkCredential(fromEmail, fromPassword);
                    smtpCli.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // The timeout is in milliseconds, so each send may block for up to two
                    // minutes.
                    smtpCli.Timeout = 120000;
                    System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(
                        fromEmail, arrEmail.GetValue(i).ToString());
                    mail.Subject = subject;
                    mail.Body = contents;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = true;
                    // This path marks messages High priority, while the SSL path uses Normal.
                    mail.Priority = System.Net.Mail.MailPriority.High;
                    if (filesUrl != null)
                    {
                        foreach (var fileUrl in filesUrl)
                        {
                            mail.Attachments.Add(new Attachment(fileUrl));
                        }
                    }
                    try
                    {
                        smtpCli.Send(mail);
                        succ++;
                    }
                    catch (Exception ex)
                    {
                        errMsg += arrEmail.GetValue(i).ToString() + ":" + ex.Message;
                    }
                    finally
                    {
                        // Both the message and the client are released after each recipient,
                        // whether or not the send worked. Disposing the message also disposes its
                        // attachments.
                        mail.Dispose();
                        smtpCli.Dispose();
                    }
                }
            }

            // The count covers successful sends only. Comparing it with the number of
            // semicolon-separated pieces tells the caller whether all went out, and errMsg holds
            // the failures.
            return succ;
        }

    }
}
