using System;
using System.Linq;

using GalvoMex;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Entities.Licenses
{
    public class CollectionSettingsEntity
    {
        const string COLLECTION_ROOT_ELEMENT_NAME = "usagecollection";
        const string COLLECTION_PERIOD = "period";
        const string COLLECTION_PERIOD_CLOSE_DATETIME = "close";
        const string COLLECTION_ITEM_TO_REPORT = "report";

        public string CurrentPeriod { get; set; }
        public DateTime PeriodCloseDateTime { get; set; }
        public Guid UsageToReport { get; set; }

        /// <summary>
        /// Creates an instance with default values.
        /// </summary>
        /// <param name="utcDateTime">Current UTC date and time.</param>
        /// <param name="entity">On success populated with a <see cref="CollectionSettingsEntity"/> instance.</param>
        /// <returns>A <see cref="Result"/> instance encapsulating the outcome of the attempted operation.</returns>
        /// <remarks>
        /// The default period is based on UTC date provided. The close date time is set to the last day of the month provided
        /// and at 11:59:59 PM.
        /// </remarks>
        public static Result GetDefault(DateTime utcDateTime, out CollectionSettingsEntity entity)
        {
            entity = null;

            try
            {
                Result r = new DataOKResult();

                entity = new CollectionSettingsEntity();
                r = SetProperties(entity, utcDateTime);

                return r;
            }
            catch (Exception ex)
            {
                entity = null;
                return new FailedResult(ex);
            }
        }

        public static Result FromXml(String collectionSettings, out CollectionSettingsEntity entity)
        {
            entity = null;

            try
            {
                var r = new DataOKResult();

                if (!String.IsNullOrEmpty(collectionSettings))
                {
                    var xmldoc = XmlOperations.CreateDocument(collectionSettings);
                    if (xmldoc != null)
                        if (xmldoc.DocumentElement != null)
                        {
                            entity = new CollectionSettingsEntity();

                            entity.UsageToReport = XmlOperations.GetGuidNodeValue(xmldoc.DocumentElement, COLLECTION_ITEM_TO_REPORT, Guid.Empty);
                            entity.CurrentPeriod = XmlOperations.GetNodeValue(xmldoc.DocumentElement, COLLECTION_PERIOD);
                            entity.PeriodCloseDateTime = XmlOperations.GetDateTimeNodeValue(xmldoc.DocumentElement, COLLECTION_PERIOD_CLOSE_DATETIME, DateTime.MinValue);

                            r = new DataOKResult(1);
                        }
                }

                return r;
            }
            catch (Exception ex)
            {
                entity = null;
                return new FailedResult(ex);
            }
        }       

        public static Result ToXml(CollectionSettingsEntity entity, out String collectionSettings)
        {
            collectionSettings = String.Empty;

            try
            {
                var r = new DataOKResult();

                if (entity != null)
                {
                    var xmldoc = XmlOperations.CreateDocument(String.Format(JupiterMessages.CREATEXMLROOTELEMENTFORMAT, COLLECTION_ROOT_ELEMENT_NAME));
                    if (xmldoc != null)
                        if (xmldoc.DocumentElement != null)
                        {
                            XmlOperations.SetNodeValue(xmldoc.DocumentElement, COLLECTION_PERIOD, entity.CurrentPeriod);
                            XmlOperations.SetDateTimeNodeValue(xmldoc.DocumentElement, COLLECTION_PERIOD_CLOSE_DATETIME, entity.PeriodCloseDateTime);
                            XmlOperations.SetGuidNodeValue(xmldoc.DocumentElement, COLLECTION_ITEM_TO_REPORT, entity.UsageToReport);

                            collectionSettings = xmldoc.DocumentElement.OuterXml;

                            r = new DataOKResult(1);
                        }
                }

                return r;
            }
            catch (Exception ex)
            {
                entity = null;
                return new FailedResult(ex);
            }
        }

        static Result SetProperties(CollectionSettingsEntity entity, DateTime dt)
        {
            Result r = new DataOKResult();

            try
            {
                entity.CurrentPeriod = String.Format(JupiterMessages.USAGECOLLECTIONMONTH, dt);

                entity.UsageToReport = Guid.Empty;

                var daysInMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
                entity.PeriodCloseDateTime = new DateTime(dt.Year, dt.Month, daysInMonth, 23, 59, 59);

                r = new DataOKResult(1);
            }
            catch (Exception ex)
            {
                r = new FailedResult(ex);
            }

            return r;
        }

        /// <summary>
        /// Changes properties to the next month.
        /// </summary>
        /// <returns>A <see cref="Result"/> instance encapsulating the outcome of the attempted operation.</returns>
        /// <remarks>
        /// This method assumes <see cref="CurrentPeriod"/> is in the form yyyy-MM and leaves the instance unchanged when it is not.
        /// When calculating the new period it will utilize <see cref="DateTime.AddMonths(Int32)"/>
        /// so that annoying December to January issue is avoided.
        /// 
        /// The days in the new month are used to calculate <see cref="PeriodCloseDateTime"/> so it will work for all months.
        /// <see cref="PeriodCloseDateTime"/> close time is set to 11:59:59 PM for that date.
        /// 
        /// <see cref="UsageToReport"/> property is changed to empty guid.
        /// </remarks>
        public Result UpdateToNextPeriod()
        {
            var hyphenAt = 7; // CurrentPeriod is in the form yyyy-MM

            try
            {
                Result r = new DataOKResult();

                // Expected length and a hyphen?
                if ((CurrentPeriod.Length == hyphenAt) && (CurrentPeriod.Contains('-')))
                {
                    // Split at hyphen to get values
                    var split = CurrentPeriod.Split('-');
                    if (int.TryParse(split[0], out int year) && int.TryParse(split[1], out int month))
                    {
                        var dt = new DateTime(year, month, 1);
                        var nextMonth = dt.AddMonths(1);

                        r = SetProperties(this, nextMonth);
                    }
                }

                return r;
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }
    }
}
