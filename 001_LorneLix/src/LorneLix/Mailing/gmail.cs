using System.Collections.Generic;
using System.Net.Mail;
using System.Net;

namespace LorneLix.Mailing
{
    public class gmail : MailMessage
    {
        static string gmailServer = "smtp.gmail.com";
        static int gmailPort = 587;
        private string gmailUserName { get; set; }
        private string gmailPassword { get; set; }

        private string gmailReplyTo { get; set; }

        public gmail(string gmailUser, string gmailPass, string remiente, string nombre, string to)
        {
            gmailUserName = gmailUser;
            gmailPassword = gmailPass;
            gmailReplyTo = remiente;

            this.Sender = new MailAddress(remiente, "");
            this.From = new MailAddress(gmailUser, nombre);

            this.To.Add(to);
        }

        public static void rSendMailFromGmail(string gmailUser, string gmailPass, string remiente, string nombre, string subject, string body, string to)
        {
            gmail gm = new gmail(gmailUser, gmailPass, remiente, nombre, to);
            gm.rSetInfo(body, subject);
            gm.rSend();
            gm.Dispose();
        }

        public static void rSendMailFromGmail(string gmailUser, string gmailPass, string remiente, string nombre, string subject, string body, List<string> to)
        {
            if (to.Count > 0)
            {
                gmail gm = new gmail(gmailUser, gmailPass, remiente, nombre, to[0]);
                gm.rSetInfo(body, subject);

                foreach (string s in to.GetRange(1, to.Count - 1))
                {
                    gm.rAddTo(s);
                }

                gm.rSend();
                gm.Dispose();
            }
        }
        public void rSetInfo(string body, string subject)
        {
            this.IsBodyHtml = true;
            this.Body = body;
            this.Subject = subject;
        }

        public void rSetSender(string sender)
        {
            this.Sender = new MailAddress(sender);
        }

        public void rAddTo(string to)
        {
            this.To.Add(to);
        }

        public void rAddAttachment(string pathFile)
        {
            this.Attachments.Add(new Attachment(pathFile));
        }

        public void rSend()
        {
            // smtp settings 
            using (SmtpClient mClient = new SmtpClient())
            {
                mClient.Port = gmailPort;
                mClient.Host = gmailServer;
                mClient.EnableSsl = true;
                //Send e - mail alerts use gmail 
                mClient.Credentials = new NetworkCredential(gmailUserName, gmailPassword);
                //Sending 
                mClient.Send(this);
            }

        }


    }
}
