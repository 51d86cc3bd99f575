using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net.Mail;
using GalvoMex;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Contains mail notification settings.
    /// </summary>
    public class MailNotification : JobNotification
    {
        #region Properties

        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <value>
        /// The server.
        /// </value>
        public string Server { get; private set; }
        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port { get; private set; }
        /// <summary>
        /// Gets the security context.
        /// </summary>
        /// <value>
        /// The security context.
        /// </value>
        public SecurityContext SecurityContext { get; private set; }
        /// <summary>
        /// Gets from.
        /// </summary>
        /// <value>
        /// From.
        /// </value>
        public string From { get; private set; }
        /// <summary>
        /// Gets to.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        public string SendTo { get; private set; }
        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public MailPriority Priority { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MailNotification"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="netGuid">The network object GUID.</param>
        public MailNotification(XmlNode xml, Guid netGuid)
            : base(xml)
        {
            if (xml != null)
            {
                if (Enabled)
                {
                    Server = xml.GetNodeValue(XmlTags.ADDRESS_NAME_XML_TAG);

                    string userName = xml.GetNodeValue(XmlTags.ADDRESS_LOGIN_XML_TAG);
                    if (!string.IsNullOrEmpty(userName))
                    {
                        string password = xml.GetNodeValue(XmlTags.ADDRESS_PASSWORD_XML_TAG);
                        bool isEncrypted = xml.SelectSingleNode(XmlTags.ADDRESS_PASSWORD_XML_TAG).GetBoolAttributeValue(XmlTags.PW_ENCRYPT_XML_TAG, false);
                        this.SecurityContext = new SecurityContext(userName, password, isEncrypted, netGuid);
                    }

                    Port = xml.GetIntNodeValue(XmlTags.ADDRESS_PORT_XML_TAG);
                    From = xml.GetNodeValue(XmlTags.ADDRESS_SENDER_XML_TAG);
                    SendTo = xml.GetNodeValue(XmlTags.ADDRESS_RECEIVER_XML_TAG);
                    Priority = xml.GetEnumNodeValueFromStringNode(XmlTags.PRIORITY_ATTRIBUTE, MailPriority.Normal, false);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sends the notification of a job by mail through the configured SMTP server to the configured recipients
        /// (separated by ';' or ',').
        /// </summary>
        /// <param name="jobInfo">The job information.</param>
        public void SendMessage(JobNotificationInfo jobInfo)
        {
            ELROVANDiagnostics.Trace("Sending SMTP notification");

            using (SmtpClient client = new SmtpClient(Server, Port > 0 ? Port : 25))
            using (MailMessage message = new MailMessage())
            {
                if (SecurityContext != null)
                {
                    client.Credentials = new System.Net.NetworkCredential(SecurityContext.UserName, SecurityContext.PassWord);
                }

                message.From = new MailAddress(From);
                foreach (string recipient in (SendTo ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(recipient.Trim());
                }

                message.Priority = Priority;
                message.Subject = string.Format("Job '{0}': {1}", jobInfo.JobName, jobInfo.Status);
                message.Body = string.Format(
                    "Job: {0}\r\nScheduled: {1}\r\nStatus: {2}\r\nStart: {3}\r\nStop: {4}\r\nDuration: {5}\r\nWhat: {6}\r\nWho: {7}\r\n",
                    jobInfo.JobName, jobInfo.ScheduledDatetime, jobInfo.Status, jobInfo.Start, jobInfo.Stop, jobInfo.Duration, jobInfo.What, jobInfo.Who);

                client.Send(message);
            }

            ELROVANDiagnostics.Trace("Sent SMTP notification");
        }

        /// <summary>
        /// Provides credidable email validation, returns if email is a real email. 
        /// e.g: not validates internal or test addresses.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <returns></returns>
        public static bool IsValidEmailAddress(string emailAddress)
        {
            bool valid = false;

            try
            {
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    valid = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                                @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                                @".)+))([a-zA-Z]{2,5}|[0-9]{1,3})(\]?)$").IsMatch(emailAddress);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return valid;
        }

        #endregion
    }
}
