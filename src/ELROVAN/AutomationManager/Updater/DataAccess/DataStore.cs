using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Updater.DataAccess
{
    /// <summary>
    /// Provides methods for data store related tasks
    /// </summary>
    public static class DataStore
    {
        /// <summary>
        /// Gets the environment name
        /// </summary>
        /// <returns>Returns the environment name</returns>
        public static string GetEnvironment()
        {
            SettingDataAccess.TryGetGlobalSetting(SettingType.NETNAME, out Setting setting);
            if (setting != null)
            {
                return setting.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the current version of the Database
        /// </summary>
        /// <returns>Returns the version</returns>
        public static string GetCurrentVersion()
        {
            SettingDataAccess.TryGetGlobalSetting(SettingType.VERSION, out Setting setting);
            if (setting != null)
            {
                return setting.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines if the specified table has the specified column
        /// </summary>
        public static Result TryColumnExists(string tableName, string columnName, out bool columnExists)
        {
            IDbClient client = null;
            columnExists = false;
            Result result;
            try
            {
                var tempResult = Datastore.ClientPool.TryGetClient(out client);
                result = tempResult;
                if (result)
                {
                    result = client.TryColumnExists(tableName, columnName, out columnExists);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref client);
            }

            return result;
        }

		/// <summary>
		/// Determines if the specified table exists in the currently accessed Quamenia Automation database
		/// </summary>
		/// <param name="tableName">the table to check</param>
		/// <param name="tableExists">boolean value indicating whether the specified table exists or not</param>
		public static Result TryTableExists(string tableName, out bool tableExists)
        {
            IDbClient client = null;
            tableExists = false;
            Result result;
            try
            {
                var tempResult = Datastore.ClientPool.TryGetClient(out client);
                result = tempResult;
                if (result)
                {
                    result = client.TryTableExists(tableName, out tableExists);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref client);
            }

            return result;
        }

        /// <summary>
        /// To check whether the two dispatchers(2012IR1 or older and not win(2000,XP,2003)) are upgradable or not
        /// </summary>
        /// <param name="upgradable">Boolean value indicating whether solution is upgradable or not</param>
        /// <param name="notUpgradableDispatchers">List of Non Upgradable Dispatcher names</param>
        public static Result TryCheckUpgradable(out bool upgradable, out List<string> notUpgradableDispatchers)
        {
            IDbClient client = null;
            IDataReader reader = null;
            upgradable = false;
            notUpgradableDispatchers = null;
            Result result;
            try
            {
                var tempResult = Datastore.ClientPool.TryGetClient(out client);
                result = tempResult;
                if (result)
                {
                    using (var command = client.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"SELECT COMPONENT_ID, VERSION, OS_VERSION FROM DISPATCHER_INFO";
                        result = client.TryExecuteReader(command, out reader, true);

                        if (result)
                        {
                            int totalRows = 0;
                            notUpgradableDispatchers = new List<string>();
                            while (reader.Read())
                            {
                                string compId = reader.GetString("COMPONENT_ID");
                                string version = reader.GetString("VERSION");
                                string osVersion = reader.GetString("OS_VERSION");
                                if (Is2012Ir1Dispatcher(version) || !IsWin2008orHigher(osVersion))
                                {
                                    notUpgradableDispatchers.Add(compId);
                                }
                                totalRows++;
                            }

                            reader.Close();

                            //total dispatcher rows are zero and notUpgradableDispatchers also zero. Dispatcher not registered
                            if (notUpgradableDispatchers.Count == 0 && totalRows >= 0)
                            {
                                upgradable = true;
                            }
                            //total rows count is more than notupgradableDispatcher count
                            else if (totalRows > notUpgradableDispatchers.Count)
                            {
                                upgradable = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                if (client != null)
                {
                    client.CloseReader(ref reader);
                    Datastore.ClientPool.ReturnClient(ref client);
                }
            }

            return result;
        }

        /// <summary>
        /// To get the components by combining dispatchers and consoles
        /// </summary>
        /// <param name="componentList">List of ComponentData, containing type of component, component id and pc name</param>
        public static Result TryGetComponents(out List<ComponentData> componentList)
        {
            componentList = null;
            componentList = new List<ComponentData>();
            Result result;
            List<ComponentData> dispatchersList;
            result = TryGetDispatchers(out dispatchersList);
            if (result)
            {
                componentList.AddRange(dispatchersList);
            }
            else
            {
                return result;
            }

            List<ComponentData> consolesList;
            result = TryGetConsoles(out consolesList);
            if (result)
            {
                componentList.AddRange(consolesList);
            }

            return result;
        }

        /// <summary>
        /// Method to get the dispatcher list
        /// </summary>
        /// <param name="dispatchersList">List of ComponentData, containing type of component, component id and pc name</param>
        public static Result TryGetDispatchers(out List<ComponentData> dispatchersList)
        {
            var result = TryGetComponentData("DISPATCHER_INFO", out dispatchersList);
            for (int i = 0; dispatchersList != null && i < dispatchersList.Count; i++)
            {
                dispatchersList[i].Type = "DISPATCHER";
            }
            return result;
        }

        /// <summary>
        /// Method to get consoles list
        /// </summary>
        public static Result TryGetConsoles(out List<ComponentData> consolesList)
        {
            var result = TryGetComponentData("CONSOLE_INFO", out consolesList);
            for (int i = 0; consolesList != null && i < consolesList.Count; i++)
            {
                consolesList[i].Type = "CONSOLE";
            }
            return result;
        }

        /// <summary>
        /// Used to get all the specified components from DB
        /// </summary>
        /// <param name="sourceTable"> source table name (dispatcher info or db console info)</param>
        /// <param name="componentList">List of all the specified components</param>
        public static Result TryGetComponentData(string sourceTable, out List<ComponentData> componentList)
        {
            IDbClient client = null;
            IDataReader reader = null;
            componentList = null;
            Result result;
            try
            {
                var tempResult = Datastore.ClientPool.TryGetClient(out client);
                result = tempResult;
                if (result)
                {
                    if (string.IsNullOrEmpty(sourceTable) || !Regex.IsMatch(sourceTable, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                    {
                        throw new ArgumentException("Invalid table name.", "sourceTable");
                    }

                    string query = string.Format(@"SELECT COMPONENT_ID,VERSION,PC_NAME FROM {0}", sourceTable);
                    using (var command = client.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = query;
                        result = client.TryExecuteReader(command, out reader, true);

                        if (result)
                        {
                            componentList = new List<ComponentData>();
                            while (reader.Read())
                            {
                                string id = reader.GetString("COMPONENT_ID");
                                long version = reader.GetLong("VERSION");
                                string hostName = reader.GetString("PC_NAME");
                                componentList.Add(new ComponentData(id, version, hostName));
                            }

                            reader.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                if (client != null)
                {
                    client.CloseReader(ref reader);
                    Datastore.ClientPool.ReturnClient(ref client);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Checks the incoming version is 2012IR1 version or not
        /// </summary>
        /// <param name="version">2012IR1 Version</param>
        private static bool Is2012Ir1Dispatcher(string version)
        {
            if (version.Equals("12.0.1.5572"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check whether the incoming OS Version is windows2000,2003 or XP
        /// </summary>
        /// <param name="osversion">OSVersion</param>
        private static bool IsWin2008orHigher(string osversion)
        {
            System.Version currentos = new System.Version(osversion);
            if (currentos.Major < 6)
            {
                return false;
            }

            return true;
        }
    }
}
