using System.Collections.Generic;
using System.Net.Mail;
using System.Net;

namespace LorneLix.Mailing
{
    public class hotmail : MailMessage
    {
        static string hotmailServer = "smtp.live.com";
        static int hotmailPort = 25;
        private string hotmailUserName { get; set; }
        private string hotmailPassword { get; set; }

        private string hotmailReplyTo { get; set; }

        public hotmail(string hotmailUser, string hotmailPass, string remiente, string nombre, string to)
        {
            hotmailUserName = hotmailUser;
            hotmailPassword = hotmailPass;
            hotmailReplyTo = remiente;

            this.Sender = new MailAddress(remiente, "");
            this.From = new MailAddress(hotmailUser, nombre);

            this.To.Add(to);
        }

        public static void rSendMailFromhotmail(string hotmailUser, string hotmailPass, string remiente, string nombre, string subject, string body, string to)
        {
            hotmail gm = new hotmail(hotmailUser, hotmailPass, remiente, nombre, to);
            gm.rSetInfo(body, subject);
            gm.rSend();
            gm.Dispose();
        }

        public static void rSendMailFromhotmail(string hotmailUser, string hotmailPass, string remiente, string nombre, string subject, string body, List<string> to)
        {
            if (to.Count > 0)
            {
                hotmail gm = new hotmail(hotmailUser, hotmailPass, remiente, nombre, to[0]);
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
                mClient.Port = hotmailPort;
                mClient.Host = hotmailServer;
                mClient.EnableSsl = true;
                //Send e - mail alerts use hotmail 
                mClient.Credentials = new NetworkCredential(hotmailUserName, hotmailPassword);
                //Sending 
                mClient.Send(this);
            }

        }


    }
}
