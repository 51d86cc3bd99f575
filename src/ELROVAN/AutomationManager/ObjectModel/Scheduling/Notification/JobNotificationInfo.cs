using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using GalvoMex;
using System;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Contains info about job.
    /// </summary>
    public class JobNotificationInfo
    {
        #region Fields

        private const string DATE_FORMAT = "dd-MM-yyyy HH:mm:ss";
        private const string DATE_FORMAT_DISPLAY = "DD-MM-YYYY HH:NN:SS";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the job.
        /// </summary>
        /// <value>
        /// The name of the job.
        /// </value>
        public string JobName { get; private set; }
        /// <summary>
        /// Gets or sets the scheduled date time.
        /// </summary>
        /// <value>
        /// The scheduled date time.
        /// </value>
        public string ScheduledDatetime { get; private set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; private set; }
        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public string Start { get; private set; }
        /// <summary>
        /// Gets or sets the stop.
        /// </summary>
        /// <value>
        /// The stop.
        /// </value>
        public string Stop { get; private set; }
        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public string Duration { get; private set; }
        /// <summary>
        /// Gets or sets the what.
        /// </summary>
        /// <value>
        /// The what.
        /// </value>
        public string What { get; private set; }
        /// <summary>
        /// Gets or sets the who.
        /// </summary>
        /// <value>
        /// The who.
        /// </value>
        public string Who { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobNotificationInfo"/> class.
        /// </summary>
        /// <param name="entity">The job.</param>
        public JobNotificationInfo(MasterJobEntity entity)
        {
            JobName = string.IsNullOrEmpty(entity.Description) ? "Unknown" : entity.Description;
            switch (entity.ScheduleDateTime)
            {
                case XmlTags.ON_REBOOT_VALUE:
                case XmlTags.ON_LOG_ON_VALUE:
                    if (entity.RecurringJobGuid != null)
                        ScheduledDatetime = "Recurring job";
                    else ScheduledDatetime = XmlTags.ON_EVENT_VALUE;
                    break;
                case XmlTags.WHEN_APPROVED_VALUE:
                    ScheduledDatetime = "When approved";
                    break;
                default:
                    if (!entity.IsNow)
                        ScheduledDatetime = entity.IsLocalTime ? string.Format("{0} (Server time)", entity.ScheduleDateTime.ToDate(DateTime.Now).ToString(DATE_FORMAT)) : string.Format("{0} (UTC)", entity.ScheduleDateTime.ToDate(DateTime.UtcNow).ToString(DATE_FORMAT));
                    else ScheduledDatetime = "On client execute";
                    break;
            }

            Status = Job.GetStatusText(entity.Status);
            Start = entity.StartDateTime == null ? string.Empty : string.Format("{0} (UTC)", entity.StartDateTime.Value.ToString(DATE_FORMAT));
            Stop = entity.StopDateTime == null ? string.Empty : string.Format("{0} (UTC)", entity.StopDateTime.Value.ToString(DATE_FORMAT));
            if (entity.StopDateTime != null && entity.StartDateTime != null)
            {
                TimeSpan duration = entity.StopDateTime.Value.Subtract(entity.StartDateTime.Value);
                Duration = string.Format("{0}:{1}:{2}", ((int)duration.TotalHours).ToString("00"), duration.Minutes.ToString("00"), duration.Seconds.ToString("00"));
            }
            else Duration = "Running";
            What = entity.ModuleName;
            Who = entity.Who;
        }

        #endregion
    }
}
