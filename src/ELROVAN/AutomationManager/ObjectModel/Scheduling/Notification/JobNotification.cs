using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Base object model for all job notification types. 
    /// Provides the Enabled option and the job states that will trigger a notification.
    /// </summary>
    public abstract class JobNotification
    {
        /// <summary>
        /// The XML containing the notification settings.
        /// </summary>
        protected XmlNode Xml { get; set; }
        /// <summary>
        /// The list of job states that will trigger a notification.
        /// </summary>
        public List<JobStatusType> JobStatusTypes { get; private set; }
        /// <summary>
        /// When <see langword="true" /> notifications will be send, otherwise notifications are disabled.
        /// </summary>
        public bool Enabled { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobNotification"/> class.
        /// </summary>
        /// <param name="xml">The XML containing the notification settings.</param>
        protected JobNotification(XmlNode xml)
        {
            Xml = xml;
            JobStatusTypes = new List<JobStatusType>();

            if (xml != null)
            {
                Enabled = xml.GetBoolAttributeValue(XmlTags.ENABLED_XML_TAG, false);

                string[] flags = xml.GetNodeValue(XmlTags.JOBSTATUS_XML_TAG).Split('|');

                for (int i = 0; i < flags.Length; i++)
                {
                    string flag = flags[i];
                    JobStatusTypes.Add(flag.ToEnum<JobStatusType>(true, JobStatusType.Unknown, false));
                }
            }
            else
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Determines if the <paramref name="jobStatusType"/> is valid for notifations and if notifications are enabled.
        /// </summary>
        /// <param name="jobStatusType">Job state.</param>
        /// <returns>
        /// <see langref="true"/> if sending notification is alowed, <see langref="false"/> otherwise.
        /// </returns>
        public bool IsValid(JobStatusType jobStatusType)
        {
            return Enabled && JobStatusTypes.Contains(jobStatusType);
        }
    }
}
