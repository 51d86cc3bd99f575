/*
 * Read-only view over a master job's full definition: module, recurrence, schedule, flags, timeout
 * and parallel scheduling, all read straight from the entity. It loads through MasterJobDataAccess
 * from active data or from history, passing true as the third argument where MasterJob passes
 * false. An instance is created only when the result reports affected records. Neither loader
 * catches exceptions, so failures thrown by the data layer reach the caller, who also owns the
 * client.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Helpers;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    public class MasterJobSchema : MasterJobBase
    {
        public bool IsProject => Entity.IsProject;

        public Guid ModuleId => Entity.ModuleGuid;

        public string ModuleName => Entity.ModuleName;

        public bool IsRecurring => Entity.IsRecurring;

        public bool Enabled => Entity.Enabled;

        public XmlDocument RecurringSchedule => Entity.RecurringSchedule;

        public bool IsLocalTime => Entity.IsLocalTime;

        public MasterJobFlags Flags => Entity.Flags;

        /// <summary>
        /// Kept as the entity's string; no parsing into DateTime takes place here.
        /// </summary>
        public string ScheduleDateTime => Entity.ScheduleDateTime;

        public bool IsWOL => Entity.IsWOL;

        public bool IsNow => Entity.IsNow;

        public int Timeout => Entity.Timeout;

        /// <summary>
        /// Renamed view of Entity.IsScheduledInParallel.
        /// </summary>
        public bool ScheduleInParallel => Entity.IsScheduledInParallel;
        
        /// <summary>
        /// Private, so instances come only from the two loaders.
        /// </summary>
        private MasterJobSchema(MasterJobEntity masterJobEntity)
            : base(masterJobEntity)
        {
        }

        public static Result TryLoad(IDbClient dbClient, Guid masterjobId, out MasterJobSchema masterJobSchema)
        {
            masterJobSchema = null;
            MasterJobEntity data;
            var result = MasterJobDataAccess.TryGetActiveData(dbClient, masterjobId, true, out data);
            // A success without records leaves masterJobSchema null while still returning that
            // result.
            if (result.HasRecordsAffected)
            {
                masterJobSchema = new MasterJobSchema(data);
            }

            // Returned unchanged, so callers see the data layer's own result.
            return result;
        }

        public static Result TryLoadFromHistory(IDbClient dbClient, Guid masterjobId, out MasterJobSchema masterJobSchema)
        {
            masterJobSchema = null;
            MasterJobEntity data;
            // Same flow as TryLoad, but the data comes from TryGetHistoryData.
            var result = MasterJobDataAccess.TryGetHistoryData(dbClient, masterjobId, true, out data);
            if (result.HasRecordsAffected)
            {
                masterJobSchema = new MasterJobSchema(data);
            }

            return result;
        }
    }
}
