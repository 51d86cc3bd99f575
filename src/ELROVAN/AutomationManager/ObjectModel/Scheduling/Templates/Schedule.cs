using System;
using System.Linq;
using System.Xml;
using GalvoMex;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Time;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// Represents a recurring schedule.
    /// </summary>
    public class RecurringSchedule
    {        
        #region Constants
        
        private const String ELEMENT_SCHEDULE			= "Schedule";
        private const String ELEMENT_IS_LOCALTIME		= "IsLocalTime";
        
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Gets or sets the Xml node containing the schedule information.
        /// </summary>
        public XmlDocument Xml { get; set; }
        
        /// <summary>
        /// Gets or sets whether the scheduled time is the local time of the managed machine or UTC time.
        /// </summary>
        public Boolean IsLocalTime { get; set; }
        
        /// <summary>
        /// Gets or sets the IntervalType of the schedule.
        /// </summary>
        public IntervalType IntervalType { get; set; }
        
        /// <summary>
        /// Gets or sets the Period of the schedule.
        /// </summary>
        public String Period { get; set; }
        
        /// <summary>
        /// Gets or sets the Interval of the schedule.
        /// </summary>
        public Int32 Interval { get; set; }
        
        /// <summary>
        /// Gets or sets the Time of day for the schedule.
        /// </summary>
        public TimeSpan Time { get; set; }
        
        /// <summary>
        /// Gets or sets the EffectiveDate for the schedule.
        /// </summary>
        public DateTime? EffectiveDate { get; set; }
        
        /// <summary>
        /// Gets or sets the the re-schedule strategy for this class instance.
        /// </summary>
        public RescheduleStrategy RescheduleStrategy { get; set; }
        
        #endregion

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringSchedule"/> class with default settings.
        /// </summary>
        public RecurringSchedule()
        {            
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringSchedule"/> class with argument values.
        /// </summary>
        /// <param name="xml"><see cref="XmlDocument"/> containing the schedule information.</param>
        /// <param name="isLocalTime"><see cref="Boolean"/> indicating whether the schedule time is local time of the managed machines.</param>
        public RecurringSchedule(XmlDocument xml, Boolean isLocalTime)
        {
            this.Load(xml, isLocalTime);
        }
        
        #endregion
        
        #region Private Methods
        
        /// <summary>
        /// Loads recurring schedule information from a specified Xml document.
        /// </summary>
        /// <param name="xml"><see cref="XmlDocument"/> from which to load the information.</param>
        /// <param name="isLocalTime"><see cref="Boolean"/> indicating whether the schedule time is local time of the managed machines.</param>
        private void Load(XmlDocument xml, Boolean isLocalTime)
        {
            this.Xml = xml;
            this.IsLocalTime = isLocalTime;
            
            try
            {   
	            //Load the Schedule node.
	            XmlNode scheduleNode = xml.DocumentElement;
	            
	            this.IntervalType = XmlOperations.GetEnumNodeValueFromStringNode<IntervalType>(scheduleNode, "Type", IntervalType.Every, false);
	            this.Period = XmlOperations.GetNodeValue(scheduleNode, "Period");
	            this.Interval = XmlOperations.GetIntNodeValue(scheduleNode, "Interval");
	            
	           	String timeStr = XmlOperations.GetNodeValue(scheduleNode, "Time");
	           	
	           	//First try the old date/time format for the time part (DDMMYYYY HH:MM)
	           	DateTime scheduleDateTime;
	           	
	           	if (DateTime.TryParseExact(timeStr, "ddMMyyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out scheduleDateTime))
	           	{
	           		this.Time = new TimeSpan(scheduleDateTime.Hour, scheduleDateTime.Minute, 0);
	           	}
	           	else //Fall back to trying the time-only format (HH:mm)
	           	{
	           		if (DateTime.TryParseExact(timeStr, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out scheduleDateTime))
	           		{
	           			this.Time = new TimeSpan(scheduleDateTime.Hour, scheduleDateTime.Minute, 0);
	           		}
	           		else
	           		{
	           			//Fall back to just using 23:59.
	           			this.Time = new TimeSpan(23, 59, 0);
	           		}
	           	}
	           	
	           	if (XmlOperations.GetBoolNodeValue(scheduleNode, "IsEffectiveDateUsed", true) == true)
	           	{	           		
		            String effectiveDate = XmlOperations.GetNodeValue(scheduleNode, "EffectiveDate");
		            String effectiveTime = XmlOperations.GetNodeValue(scheduleNode, "EffectiveTime");
		            
		            if (String.IsNullOrEmpty(effectiveDate) == false && String.IsNullOrEmpty(effectiveTime) == false)
		            {
		            	this.EffectiveDate = (effectiveDate + " " + effectiveTime).ToDate(Constants.NullDate);
		            }
	           	}
	           	
	           	//Set the re-scheduling strategy based on the current configration.
	            this.RescheduleStrategy = ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates.RescheduleStrategy.Create(this);
            }
            catch (Exception)
            {
            	this.RescheduleStrategy = null;
            }
        }
        
        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Gets the date and time of the next recurring schedule.
        /// </summary>
        /// <param name="prevScheduleDateTime">Previous schedule date time or null.</param>
        /// <returns>The next recurring schedule date and time.</returns>
        public DateTime? GetNextRecurringScheduleDate(DateTime? prevScheduleDateTime)
        {
            DateTime? scheduleDate = prevScheduleDateTime;
            Boolean isFirstSchedule = false;

            if (scheduleDate.HasValue == false)
            {
                // Without a previous schedule this is the first run, which is based on the EffectiveDate.
                isFirstSchedule = true;

                if (EffectiveDate.HasValue)
                {
                    if (IntervalType.Equals(IntervalType.Every) && (Period.Equals(TimeUnits.APPLY_UPDATES_LEAD_TIME_PERIOD) || Period.Equals(TimeUnits.ADD_TIME_PERIOD_DAYS)))
                    {
                        // Use the EffectiveDate as it is.
                        scheduleDate = EffectiveDate;
                    }
                    else
                    {
                        DateTime effective = EffectiveDate.Value;
                        scheduleDate = new DateTime(effective.Year, effective.Month, effective.Day, Time.Hours, Time.Minutes, 0);
                    }
                }
                else
                {
                    // No EffectiveDate set, so default to the current time.
                    scheduleDate = ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates.RescheduleStrategy.GetCurrentDateTime(IsLocalTime);
                }
            }

            if (this.RescheduleStrategy == null)
            {
                return null;
            }

            return this.RescheduleStrategy.GetNextRecurringScheduleDate(scheduleDate.Value, IsLocalTime, isFirstSchedule);
        }

        /// <summary>
        /// Stores the schedule in the given node (see <see cref="CreateFromXml"/>).
        /// </summary>
        /// <param name="recurringScheduleNode">XmlNode to contain the RecurringSchedule</param>
        public void ToXml(XmlNode recurringScheduleNode)
        {
            if (this.Xml != null && this.Xml.DocumentElement != null)
            {
                XmlOperations.ImportXmlNode(recurringScheduleNode, ELEMENT_SCHEDULE, this.Xml.DocumentElement);
            }

            XmlOperations.SetBoolNodeValue(recurringScheduleNode, ELEMENT_IS_LOCALTIME, this.IsLocalTime);
        }

        /// <summary>
        /// Create from Xml
        /// </summary>
        /// <param name="recurringScheduleNode">XmlNode containing the RecurringSchedule</param>
        /// <returns>RecurringSchedule</returns>
        public static RecurringSchedule CreateFromXml(XmlNode recurringScheduleNode)
        {
            XmlNode scheduleNode = recurringScheduleNode.SelectSingleNode(ELEMENT_SCHEDULE);
            XmlDocument scheduleDoc = null;
            if (scheduleNode != null)
                scheduleDoc = XmlOperations.CreateDocument(scheduleNode.InnerXml, XmlEncodingType.UTF_16);

            Boolean isLocalTime = XmlOperations.GetBoolNodeValue(recurringScheduleNode, ELEMENT_IS_LOCALTIME, false);

            return new RecurringSchedule(scheduleDoc, isLocalTime);
        }

        #endregion
    }

    /// <summary>
    /// Contains settings used to create When element of schedule.
    /// </summary>
    public class WhenSettings
    {
        #region Constants

        private const string ELEMENT_SCHEDULE_DATETIME = "ScheduleDateTime";
        private const string ELEMENT_IS_LOCALTIME = "IsLocalTime";
        private const string ELEMENT_IS_NOW = "IsNow";
        private const string ELEMENT_USE_WAKE_ON_LAN = "UseWakeOnLan";
        private const string ELEMENT_OFFLINE_AGENTS_NEXT_BOOT = "OfflineAgentsNextBoot";
        private const string ELEMENT_RECURRING_SCHEDULE = "RecurringSchedule";

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the schedule date and time.
        /// </summary>
        public string ScheduleDateTime { get; private set; }

        /// <summary>
        /// Gets a bool indicating whether the time specified in ScheduleDateTime
        /// is in local time (time is saved in UTC and converted when retreived).
        /// </summary>
        public bool IsLocalTime { get; private set; }

        /// <summary>
        /// Gets or sets whether the schedule should run immediately.
        /// </summary>
        public bool IsNow { get; set; }

        /// <summary>
        /// Gets a bool indicating where to use Wake On Lan or not, valid for scheduled and recurring schedules only.
        /// </summary>
        public bool UseWakeOnLan { get; private set; }

        /// <summary>
        /// Gets a bool indicating whether the job should run the next time any of the offline agents boots
        /// rather than running a wake on lan job.
        /// </summary>
        public bool OfflineAgentsNextBoot { get; private set; }

        /// <summary>
        /// Get the recurring schedule information.
        /// If 'IsRecurring' is true this class contains information about the recurring interval.
        /// </summary>
        public RecurringSchedule RecurringSchedule { get; private set; }

        /// <summary>
        /// Gets a bool indicating whether the schedule is recurring,
        /// and if true then the RecurringSchedule class contains additional interval information.
        /// </summary>
        public bool IsRecurring
        {
            get { return (this.RecurringSchedule != null); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the WhenSettings class.
        /// </summary>
        protected WhenSettings(string scheduleDateTime,
            bool isLocalTime, bool isNow, bool useWakeOnLan, bool offlineAgentsNextBoot, RecurringSchedule recurringSchedule)
        {
            this.ScheduleDateTime = scheduleDateTime;
            this.IsLocalTime = isLocalTime;
            this.IsNow = isNow;
            this.UseWakeOnLan = useWakeOnLan;
            this.OfflineAgentsNextBoot = offlineAgentsNextBoot;
            this.RecurringSchedule = recurringSchedule;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the information from this When Settings instance as Xml inside the provided node.
        /// </summary>
        /// <param name="whenNode">Parent XmlNode This node will contain the new element for When Settings.</param>
        public virtual void ToXml(XmlNode whenNode)
        {
            XmlOperations.SetNodeValue(whenNode, WhenSettings.ELEMENT_SCHEDULE_DATETIME,
                this.ScheduleDateTime);
            XmlOperations.SetBoolNodeValue(whenNode, WhenSettings.ELEMENT_IS_LOCALTIME,
                this.IsLocalTime);
            XmlOperations.SetBoolNodeValue(whenNode, WhenSettings.ELEMENT_IS_NOW,
                this.IsNow);
            XmlOperations.SetBoolNodeValue(whenNode, WhenSettings.ELEMENT_USE_WAKE_ON_LAN,
                this.UseWakeOnLan);
            XmlOperations.SetBoolNodeValue(whenNode, WhenSettings.ELEMENT_OFFLINE_AGENTS_NEXT_BOOT,
                this.OfflineAgentsNextBoot);

            if (this.RecurringSchedule != null)
            {
                XmlNode recurringScheduleNode =
                    XmlOperations.CreateNode(whenNode, WhenSettings.ELEMENT_RECURRING_SCHEDULE);
                this.RecurringSchedule.ToXml(recurringScheduleNode);
            }
        }

        /// <summary>
        /// Creates a new WhenSettings instance from xml.
        /// </summary>
        /// <param name="whenNode">Parent node that may contain a RecurringSchedule node.</param>
        /// <returns></returns>
        public static WhenSettings CreateFromXml(XmlNode whenNode)
        {
            string scheduleDateTime = XmlOperations.GetNodeValue(whenNode,
                WhenSettings.ELEMENT_SCHEDULE_DATETIME);
            bool isLocalTime = XmlOperations.GetBoolNodeValue(whenNode,
                WhenSettings.ELEMENT_IS_LOCALTIME, false);
            bool isNow = XmlOperations.GetBoolNodeValue(whenNode,
                WhenSettings.ELEMENT_IS_NOW, false);
            bool useWakeOnLan = XmlOperations.GetBoolNodeValue(whenNode,
                WhenSettings.ELEMENT_USE_WAKE_ON_LAN, false);
            bool offlineAgentsNextBoot = XmlOperations.GetBoolNodeValue(whenNode,
                WhenSettings.ELEMENT_OFFLINE_AGENTS_NEXT_BOOT, false);

            RecurringSchedule recurringSchedule = null;
            XmlNode recurringScheduleNode = whenNode.SelectSingleNode(WhenSettings.ELEMENT_RECURRING_SCHEDULE);
            if (recurringScheduleNode != null)
            {
                recurringSchedule = RecurringSchedule.CreateFromXml(recurringScheduleNode);
            }

            return new WhenSettings(scheduleDateTime, isLocalTime, isNow, useWakeOnLan, offlineAgentsNextBoot, recurringSchedule);
        }

        #endregion
    }

    /// <summary>
    /// Schedule that will run once immediately when it is deployed.
    /// </summary>
    public class WhenImmediate : WhenSettings
    {
        /// <summary>
        /// Creates a new instance of the WhenImmediate class.
        /// </summary>
        /// <param name="useWakeOnLan">True to indicated "Use Wake On Lan",
        /// meaning machine(s) will be powered on before the schedule is run.</param>
        public WhenImmediate(bool useWakeOnLan) : this(useWakeOnLan, false)
        {
        }

        /// <summary>
        /// Creates a new instance of the WhenImmediate class.
        /// </summary>
        /// <param name="useWakeOnLan">True to indicated "Use Wake On Lan",
        /// meaning machine(s) will be powered on before the schedule is run.</param>
        /// <param name="offlineAgentsNextBoot">True to indicated "Next Boot for offline agents"</param>
        public WhenImmediate(bool useWakeOnLan, bool offlineAgentsNextBoot)
            : base(TimeManager.GetSystemUtcDateTime().ToString("u"), true, true, useWakeOnLan, offlineAgentsNextBoot, null)
        {
        }
    }

    /// <summary>
    /// Schedule that will run ONCE on a specified date and time.
    /// </summary>
    public class WhenScheduled : WhenSettings
    {
        /// <summary>
        /// Creates a new instance of the WhenScheduled class.
        /// </summary>
        /// <param name="scheduledDateTime">The date and time when the machines should be updated.</param>
        /// <param name="isLocalTime">True to indicate that "Local Time"
        /// should be used for the schedule time (instead of UTC).</param>
        /// <param name="useWakeOnLan">True to indicated "Use Wake On Lan",
        /// meaning machine(s) will be powered on before the schedule is run.</param>
        public WhenScheduled(DateTime scheduledDateTime, bool isLocalTime, bool useWakeOnLan)
            : base(scheduledDateTime.ToString("u"), isLocalTime, false, useWakeOnLan, false, null)
        {
        }
    }

    /// <summary>
    /// Schedule that runs at specified intervals.
    /// </summary>
    public class WhenRecurring : WhenSettings
    {
        /// <summary>
        /// Creates a new instance of the WhenRecurring class.
        /// </summary>
        /// <param name="schedule">The RecurringSchedule object containing the schedule information.</param>
        /// <param name="useWakeOnLan">True to indicated "Use Wake On Lan",
        /// meaning machine(s) will be powered on before the schedule is run.</param>
        public WhenRecurring(RecurringSchedule schedule, bool useWakeOnLan)
            : base(string.Empty, schedule.IsLocalTime, false, useWakeOnLan, false, schedule)
        {
        }
    }

    /// <summary>
    /// Schedule that will run at next boot.
    /// </summary>
    public class WhenNextBoot : WhenSettings
    {
        public WhenNextBoot(bool onResume) : base(onResume ? "AtNextBootOrResume" : "AtNextBoot", false, false, false, false, null)
        {
        }
    }

    /// <summary>
    /// Schedule that will run at every boot.
    /// </summary>
    public class WhenEveryBoot : WhenSettings
    {
        public WhenEveryBoot(bool onResume) : base(onResume ? "AtEveryBootOrResume" : "AtEveryBoot", false, false, false, false, null)
        {
        }
    }

    /// <summary>
    /// Schedule that will run when new agent connects to the Configuration Server
    /// </summary>
    public class WhenNewAgent : WhenSettings
    {
        public WhenNewAgent() : base("agent", false, true, false, false, null)
        {
        }
    }
}
