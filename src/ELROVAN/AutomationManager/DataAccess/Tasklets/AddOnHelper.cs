/*
 * Keeps process-wide flags that record which add-on features the database schema level allows.
 * SetCurrentDBLevel stores a level and sets three flags from rising thresholds, where a level of 0
 * means no level is known yet. CheckCurrentDBLevel reports whether a level has been set and
 * whether add-ons are supported.
 */
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tasklets
{
    public class AddOnHelper
    {
        /// <summary>
        /// The thresholds rise by one per feature, so a level that supports a later feature also
        /// supports every earlier one.
        /// </summary>
        private const int MIN_DBLEVEL_FOR_ADDONS = 62;
        private const int MIN_DBLEVEL_FOR_ADDONS_HELP = 63;
        private const int MIN_DBLEVEL_FOR_CORE_PACK = 64;


        static AddOnHelper()
        {
            // A level of 0 is the "not retrieved" marker that SetCurrentDBLevel also uses.
            CurrentDBLevel = 0;
        }

        public static bool DBSupportsAddOns { get; private set; }
        public static bool DBSupportsAddOnHelp { get; private set; }
        public static bool DBSupportsCorePack { get; private set; }


        private static bool CurrentDBLevelRetrieved { get; set; } = false;
        private static int CurrentDBLevel { get; set; }

        /// <summary>
        /// Same check as the overload below, with the retrieved flag thrown away.
        /// </summary>
        public static Result CheckCurrentDBLevel()
        {
            return CheckCurrentDBLevel(out bool dbLevelRetrieved);
        }

        /// <summary>
        /// Fails with "LevelNotRetrieved" until SetCurrentDBLevel has been given a level other than
        /// 0.
        /// </summary>
        public static Result CheckCurrentDBLevel(out bool dbLevelRetrieved)
        {
            dbLevelRetrieved = CurrentDBLevelRetrieved;

            if (!dbLevelRetrieved)
            {
                return new FailedResult("LevelNotRetrieved");
            }

            if (DBSupportsAddOns)
            {
                return Result.OKResult;
            }

            return new FailedResult("DBTooLowForAddOns");
        }

        /// <summary>
        /// For example, a level of 63 sets add-ons and help to true and core pack to false, while a
        /// level of 0 clears all three flags.
        /// </summary>
        public static void SetCurrentDBLevel(int currentDBLevel)
        {
            CurrentDBLevel = currentDBLevel;

            if (currentDBLevel == 0)
            {
                CurrentDBLevelRetrieved = false;

                DBSupportsAddOns = false;
                DBSupportsAddOnHelp = false;
                DBSupportsCorePack = false;
            }
            else
            {
                CurrentDBLevelRetrieved = true;

                DBSupportsAddOns = currentDBLevel >= MIN_DBLEVEL_FOR_ADDONS;
                DBSupportsAddOnHelp = currentDBLevel >= MIN_DBLEVEL_FOR_ADDONS_HELP;
                DBSupportsCorePack = currentDBLevel >= MIN_DBLEVEL_FOR_CORE_PACK;
            }
        }
    }
}
