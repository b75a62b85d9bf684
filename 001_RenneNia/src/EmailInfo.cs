/*
 * Keeps the SMTP settings together with a success message and a failure message, and sends either
 * one through a shared private Send. Send does nothing when no server or no recipients are set.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace RenneNia
{
    /// <summary>
    /// Who is told, and how, when a process, chore or trace succeeds or fails; sends through
    /// System.Net.Mail to the SMTP server it names.
    /// </summary>
    [Serializable]
    public class EmailInfo
    {
        public EmailInfo()
        {
            // Port 25 is the default until another port is set.
            SmtpPort = 25;
        }

        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool EnableSsl { get; set; }
        public string SmtpUserName { get; set; }
        public string SmtpPassword { get; set; }
        public string From { get; set; }

        public bool NotifyOnSuccess { get; set; }
        public string SuccessRecipients { get; set; }
        public string SuccessSubject { get; set; }
        public string SuccessBody { get; set; }

        public bool NotifyOnFailure { get; set; }
        public string ErrorRecipients { get; set; }
        public string ErrorSubject { get; set; }
        public string ErrorBody { get; set; }

        public void SendSuccessEmail()
        {
            Send(SuccessRecipients, SuccessSubject, SuccessBody);
        }

        public void SendErrorEmail()
        {
            Send(ErrorRecipients, ErrorSubject, ErrorBody);
        }

        private void Send(string recipients, string subject, string body)
        {
            if (String.IsNullOrEmpty(SmtpServer) || String.IsNullOrEmpty(recipients))
                return;
            using (var message = new MailMessage())
            using (var client = new SmtpClient(SmtpServer, SmtpPort))
            {
                // Without From, the sender becomes noreply@ followed by SmtpServer.
                message.From = new MailAddress(String.IsNullOrEmpty(From) ? "noreply@" + SmtpServer : From);
                // Recipients may be separated by semicolons or commas; empty entries are dropped
                // and each one is trimmed, so "a; b," gives two addresses.
                foreach (string recipient in recipients.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    message.To.Add(recipient.Trim());
                message.Subject = subject ?? "";
                message.Body = body ?? "";
                client.EnableSsl = EnableSsl;
                // Credentials are set only when a user name is given; otherwise the client sends
                // without any.
                if (!String.IsNullOrEmpty(SmtpUserName))
                    client.Credentials = new NetworkCredential(SmtpUserName, SmtpPassword);
                // Nothing here catches errors, so a malformed address or a failed send throws to
                // the caller of SendSuccessEmail or SendErrorEmail.
                client.Send(message);
            }
        }
    }
}
