/*
 * Saves, checks and deletes rows in the Addons table, and shapes each INSERT or UPDATE to the
 * columns that the database level allows. Every public method first calls DBSupportsAddOns, which
 * copies AddOnHelper's flags into private static fields the first time a level is available. The
 * private insert and update builders read those cached fields, so they rely on that check having
 * already run. TrySaveAddOn runs an existence query to choose between update and insert, and
 * TrySaveAddOns repeats this for each entity.
 */
using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.Tasklets
{
    public class AddOnsDataAccess
    {
        /// <summary>
        /// Once _dbLevelChecked is set, nothing in this class resets these copies, so later calls
        /// to AddOnHelper.SetCurrentDBLevel do not change them.
        /// </summary>
        private static bool _dbLevelChecked = false;
        private static bool _dbSupportsAddOns = false;
        private static bool _dbSupportsAddOnHelp = false;
        private static bool _dbSupportsCorePack = false;

        /// <summary>
        /// While no level has been retrieved, this returns false without caching anything, so a
        /// later call tries again.
        /// </summary>
        private static bool DBSupportsAddOns()
        {
            if (!_dbLevelChecked)
            {
                Result result = AddOnHelper.CheckCurrentDBLevel(out bool dbLevelRetrieved);

                if (!dbLevelRetrieved)
                {
                    return false;
                }

                _dbLevelChecked = true;

                _dbSupportsAddOns = AddOnHelper.DBSupportsAddOns;
                _dbSupportsCorePack = AddOnHelper.DBSupportsCorePack;
                _dbSupportsAddOnHelp = AddOnHelper.DBSupportsAddOnHelp;
            }

            return (_dbSupportsAddOns);
        }

        /// <summary>
        /// Stops at the first entity that fails and returns that result, so entities saved before
        /// it stay saved. An empty sequence gives OKResult, and null is returned when add-ons are
        /// unsupported.
        /// </summary>
        public static Result TrySaveAddOns(IDbClient dbClient, IEnumerable<AddOnEntity> addons)
        {
            if (!DBSupportsAddOns())
            {
                return (null);
            }

            Result result;

            foreach (AddOnEntity addon in addons)
            {
                result = TrySaveAddOn(dbClient, addon);

                if (!result)
                {
                    return (result);
                }
            }

            return (Result.OKResult);
        }

        public static Result TrySaveAddOn(IDbClient dbClient, AddOnEntity addon)
        {
            if (!DBSupportsAddOns())
            {
                return (null);
            }

            // The existence query decides the path: an existing GUID is updated and a new one is
            // inserted.
            Result result = TryAddOnExists(dbClient, addon.AddOnGUID, out bool exists);

            if (!result)
            {
                return (result);
            }
            else if (exists == true)
            {
                return (TryUpdateAddOn(dbClient, addon));
            }
            else
            {
                return (TryInsertAddOn(dbClient, addon));
            }
        }

        public static Result TryAddOnExists(IDbClient dbClient, Guid AddOnGUID, out bool exists)
        {
            // Set before any early return, so callers always get false unless a row is actually
            // found.
            exists = false;

            if (!DBSupportsAddOns())
            {
                return (null);
            }

            string sql = $@"SELECT 1 FROM [dbo].[Addons] WHERE [AddOnGUID]=@AddOnGUID";
            Result result;
            IDataReader reader = null;

            using (IDbCommand cmd = dbClient.GetCommand())
            {
                cmd.CommandText = sql;
                cmd.AddParameterWithValue($@"@AddOnGUID", AddOnGUID);

                result = dbClient.TryExecuteReader(cmd, out reader);

                // If the reader fails, exists stays false and the failed result goes back to the
                // caller.
                if (!result)
                {
                    exists = false;
                    return (result);
                }

                // Only the first row is read, so any matching row counts as existing.
                if (reader.Read())
                {
                    exists = true;
                }

                dbClient.CloseReader(ref reader);
            }

            return (result);
        }

        /// <summary>
        /// Relies on the cached help and core-pack flags that DBSupportsAddOns set in TrySaveAddOn.
        /// </summary>
        private static Result TryInsertAddOn(IDbClient dbClient, AddOnEntity addon)
        {
            string columns = "";
            string helpCols = "";
            string values = "";

            if (_dbSupportsAddOnHelp)
            {
                columns = $@",[HelpFileGUID]";
                helpCols = $@",@HelpFile";
            }

            string packCols, packValues;
            if(_dbSupportsCorePack)
            {
                packCols = $@",[PackName],[IsCorePackMember]";
                packValues = $@",@PackName,@IsCorePackMember";
            }
            else
            {
                packCols = "";
                packValues = "";
            }

            // Slots {0} and {1} add the column names and slots {2} and {3} add the values. The
            // help pieces come before the pack pieces in both lists so that names and values line
            // up by position. With both flags on, the statement ends
            // [AddOn],[HelpFileGUID],[PackName],[IsCorePackMember]) VALUES
            // (...,@Details,@HelpFile,@PackName,@IsCorePackMember).
            string sql = string.Format(@"INSERT INTO [dbo].[Addons] ([AddOnGUID],[Name],[LastModifiedOn],[YearWeek],[BuildVersion],[Size],[AddOn]{0}{1}) VALUES (@AddOnGUID,@Name,@LastModifiedOn,@YearWeek,@BuildVersion,@Size,@Details{2}{3})",
                                       columns, packCols, helpCols, packValues);
            Result result;

            using (IDbCommand cmd = dbClient.GetCommand())
            {
                cmd.CommandText = sql;

                AddAddOnSQLSaveParameters(addon, cmd);

                result = dbClient.TryExecute(cmd);
            }

            return (result);
        }

        public static Result TryDeleteAddOn(IDbClient dbClient, Guid AddOnGUID)
        {
            if (!DBSupportsAddOns())
            {
                return (null);
            }

            string sql = $@"DELETE FROM [dbo].[Addons] WHERE [AddOnGUID]=@AddOnGUID";
            Result result;

            using (IDbCommand cmd = dbClient.GetCommand())
            {
                cmd.CommandText = sql;
                cmd.AddParameterWithValue($@"@AddOnGUID", AddOnGUID);

                result = dbClient.TryExecute(cmd);
            }

            return (result);
        }

        /// <summary>
        /// Used by both insert and update, so every parameter name here must match the placeholders
        /// in both SQL strings.
        /// </summary>
        private static void AddAddOnSQLSaveParameters(AddOnEntity addon, IDbCommand cmd)
        {
            cmd.AddParameterWithValue(@"@AddOnGUID", addon.AddOnGUID);
            cmd.AddParameterWithValue(@"@Name", addon.Name);
            cmd.AddParameterWithValue(@"@LastModifiedOn", addon.LastModifiedOn);
            cmd.AddParameterWithValue(@"@BuildVersion", addon.BuildVersion);
            cmd.AddParameterWithValue(@"@PackName", addon.PackName);
            // The boolean is stored as the integer 1 or 0.
            cmd.AddParameterWithValue(@"@IsCorePackMember", addon.IsCorePackMember ? 1 : 0);

            // An entity with no XML is stored as an empty string, which gives a Size of 0.
            string details = addon.TaskletsConfigXml != null ? addon.TaskletsConfigXml.OuterXml : string.Empty;
            // YearWeek is the year times 100 plus the week number, using weeks that start on
            // Monday with the first four-day week as week 1. Week 7 of year Y, for example, gives
            // Y*100+7.
            cmd.AddParameterWithValue(@"@YearWeek", addon.LastModifiedOn.Year * 100 + System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(addon.LastModifiedOn, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday));
            // Size is the UTF-16 byte count of the stored XML, for example "<a/>" is 4 characters
            // and gives 8.
            cmd.AddParameterWithValue(@"@Size", System.Text.Encoding.Unicode.GetByteCount(details));
            cmd.AddParameterWithValue(@"@Details", details);

            // @HelpFile is added only when the SQL contains the HelpFileGUID column, which follows
            // the same flag.
            if (_dbSupportsAddOnHelp)
            {
                // If there is no helpfile, the HelpfileEntity is null. We can't directly write a null guid, so we'll set it to DBNull.Value
                if (addon.HelpFileEntity == null)
                {
                    cmd.AddParameterWithValue(@"@HelpFile", DBNull.Value);
                }
                else
                {
                    cmd.AddParameterWithValue(@"@HelpFile", addon.HelpFileEntity.HelpFileGUID);
                }
            }
        }

        /// <summary>
        /// Overwrites every stored field of the row whose GUID matches, reusing the insert
        /// parameters.
        /// </summary>
        private static Result TryUpdateAddOn(IDbClient dbClient, AddOnEntity addon)
        {
            string columns = "";

            if (_dbSupportsAddOnHelp)
            {
                columns = $@",[HelpFileGUID]=@HelpFile";
            }

            string corepackCols;
            if(_dbSupportsCorePack)
            {
                corepackCols = $@",[PackName]=@PackName,[IsCorePackMember]=@IsCorePackMember";
            }
            else
            {
                corepackCols = "";
            }

            // {0} adds the help assignment and {1} adds the pack assignments, and each is empty
            // when the database level lacks that feature.
            string sql = string.Format(@"UPDATE [dbo].[Addons] SET [Name]=@Name,[LastModifiedOn]=@LastModifiedOn,[YearWeek]=@YearWeek,[BuildVersion]=@BuildVersion,[Size]=@Size,[AddOn]=@Details{0}{1} WHERE [AddOnGUID]=@AddOnGUID;", columns, corepackCols);
            Result result;

            using (IDbCommand cmd = dbClient.GetCommand())
            {
                cmd.CommandText = sql;

                AddAddOnSQLSaveParameters(addon, cmd);

                result = dbClient.TryExecute(cmd);
            }

            return (result);
        }
    }
}
