using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Entities.Telemetry;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System.Xml;
using ELROVAN.OperatingSystem.Networking;
namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Data access object for <see cref="DispatcherEntity"/>
    /// </summary>
    public static class DispatcherDataAccess
    {
        /// <summary>
        /// Checks if DefaultProtocolEncryption option is turned on
        /// </summary>
        public static bool DefaultProtocolEncryptionEnabled
        {
            get 
            {
                if (EncryptionKeyProvider.Instance.CryptoType == global::ELROVAN.AutomationManager.Enums.CryptoType.AES256)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets the information of the specified dispatcher instance from the database.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId">Database id of the dispatcher.</param>
        /// <returns></returns>
        public static Result TryGetData(IDbClient dbClient,
                                        Guid dispatcherId,
                                        out DispatcherEntity dispatcherEntity)
        {
            Result result = Result.NotOKResult;
            dispatcherEntity = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    command.CommandText = it.aoj(33085);
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            dispatcherEntity = new DispatcherEntity();

                            dispatcherEntity.IdentityInfo = new IdentityInfo(dispatcherId);
                            dispatcherEntity.Name = reader.GetString(it.aoj(23180));
                            dispatcherEntity.Domain = reader.GetString(it.aoj(41412));
                            dispatcherEntity.Version = reader.GetString(it.aoj(18935));

                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers
        /// </summary>
        /// <param name="dispatcherList"></param>
        /// <returns></returns>
        public static Result TryGetList(out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDbClient dbClient = null;
            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryGetList(dbClient, out dispatcherList);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
                result = new FailedResult(exc);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherList"></param>
        /// <returns></returns>
        public static Result TryGetList(IDbClient dbClient, out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDataReader reader = null;
            try
            {
                string query = it.aoj(33178) + 17 + it.aoj(32801);

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        dispatcherList = new DispatcherList();

                        while (reader.Read())
                        {
                            string name = reader.GetString(it.aoj(23180));
                            string version = reader.GetString(it.aoj(32894));
                            Guid id = reader.GetGuid(it.aoj(32888));
                            int type = reader.GetInt(it.aoj(1637));
                            int os = reader.GetInt(it.aoj(32875));

                            DispatcherListEntity entity = new DispatcherListEntity(name, version, id, type, os);
                            dispatcherList.Add(entity);
                        }
                        reader.Close();

                        result = new DataOKResult(dispatcherList.Count);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers with specified DispatcherRoleType
        /// </summary>
        /// <returns></returns>
        public static Result TryGetDispatchersWithRole(IDbClient dbClient, DispatcherRoleType role, out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDataReader reader = null;
            try
            {
                string currentDbDateTimeFnct = string.Empty;
                switch (dbClient.Type)
                {
                    case global::ELROVAN.DataAccess.DbType.ORACLE:
                        currentDbDateTimeFnct = it.aoj(32912);
                        break;
                    case global::ELROVAN.DataAccess.DbType.DB2:
                        currentDbDateTimeFnct = it.aoj(32912);
                        break;
                    default:
                        currentDbDateTimeFnct = it.aoj(32947);
                        break;
                }

                string query = string.Format(it.aoj(32982), currentDbDateTimeFnct);
                
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(33617), Convert.ToInt32(role));
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        dispatcherList = new DispatcherList();

                        DateTime now;
                        TimeSpan diff;

                        while (reader.Read())
                        {
                            string name = reader.GetString(it.aoj(23180));
                            string version = reader.GetString(it.aoj(32894));
                            Guid id = reader.GetGuid(it.aoj(32888));
                            int type = reader.GetInt(it.aoj(1637));
                            int os = reader.GetInt(it.aoj(32875));

                            DispatcherListEntity entity = new DispatcherListEntity(name, version, id, type, os);

                            if (entity.Online == true)
                            {
                                DateTime updated = reader.GetDateTime(it.aoj(41006));
                                now = reader.GetDateTime(it.aoj(60218));
                                diff = now.Subtract(updated);

                                if (diff.TotalMinutes > 5)
                                {
                                    /* the status is only used in the controls, so it is not changed in the database */
                                    entity.Online = false;
                                }
                            }
                            dispatcherList.Add(entity);
                        }
                        reader.Close();

                        result = new DataOKResult(dispatcherList.Count);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Checks if the role service is already assigned to another dispatcher
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="role"></param>
        /// <param name="dispatcherGuid"></param>
        /// <param name="isAssigned"></param>
        /// <returns></returns>
        public static Result IsRoleAssignedToDispatcher(IDbClient dbClient, DispatcherRoleType role, Guid dispatcherGuid, out bool isAssigned)
        {
            Result result = EmptyResult.Empty;
            isAssigned = false;
            
            IDataReader reader = null;
            try
            {
                string currentDbDateTimeFnct = string.Empty;
                switch (dbClient.Type)
                {
                    case global::ELROVAN.DataAccess.DbType.ORACLE:
                        currentDbDateTimeFnct = it.aoj(32912);
                        break;
                    case global::ELROVAN.DataAccess.DbType.DB2:
                        currentDbDateTimeFnct = it.aoj(32912);
                        break;
                    default:
                        currentDbDateTimeFnct = it.aoj(32947);
                        break;
                }

                string query = string.Format(it.aoj(33627), currentDbDateTimeFnct);

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(33617), Convert.ToInt32(role));
                    command.AddParameterWithValue(it.aoj(33716), dispatcherGuid);
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            isAssigned = true;
                        }
                        reader.Close();

                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets dispatcher properties.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="currentUpdateGuid"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static Result TryGetDispatcherProperties(IDbClient dbClient, Guid dispatcherId, Guid currentUpdateGuid, out PropertiesEntity properties)
        {
            Result result = Result.NotOKResult;
            properties = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    string query = it.aoj(33720);

                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    if (currentUpdateGuid.IsValid())
                    {
                        query += it.aoj(33339);
                        command.AddParameterWithValue(it.aoj(45706), currentUpdateGuid);
                    }

                    command.CommandText = query;
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            properties = new PropertiesEntity
                            {
                                OwnerID = dispatcherId,
                                PropertiesXml = reader.GetBlob(it.aoj(8804)),
                                UpdateGuid = reader.GetGuid(it.aoj(41546))
                            };
                        }
                        else
                        {
                            properties = new PropertiesEntity {OwnerID = dispatcherId};
                        }
                        reader.Close();

                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates all dispatchers with same name with new values
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherEntity"></param>
        /// <param name="netInfo"></param>
        /// <returns></returns>
        public static Result TryUpdate(IDbClient dbClient,
            DispatcherEntity dispatcherEntity,
            NetworkInterfaceInfo netInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.AddParameterWithValue(it.aoj(40012), dispatcherEntity.IdentityInfo.ComponentId);
                    command.AddParameterWithValue(it.aoj(47449), dbClient.PrepareSQL(dispatcherEntity.Name, 50));
                    command.AddParameterWithValue(it.aoj(47839), dbClient.PrepareSQL(dispatcherEntity.Domain, 50));
                    command.AddParameterWithValue(it.aoj(47479), dbClient.PrepareSQL(dispatcherEntity.OSInfo.OSName, 100));
                    command.AddParameterWithValue(it.aoj(47470), dbClient.PrepareSQL(dispatcherEntity.OSInfo.Version, 50));
                    command.AddParameterWithValue(it.aoj(47800), dbClient.PrepareSQL(dispatcherEntity.OSInfo.ServicePack, 50));
                    command.AddParameterWithValue(it.aoj(47514), dispatcherEntity.OSInfo.Language);
                    command.AddParameterWithValue(it.aoj(47427), dispatcherEntity.SystemInfo.Info);
                    command.AddParameterWithValue(it.aoj(47787), (int)dispatcherEntity.SystemInfo.SystemType);
                    command.AddParameterWithValue(it.aoj(47870), 0);
                    command.AddParameterWithValue(it.aoj(5205), 1);
                    command.AddParameterWithValue(it.aoj(47509), dbClient.PrepareSQL(dispatcherEntity.Version, 50));
                    command.AddParameterWithValue(it.aoj(40026), dbClient.PrepareSQL(netInfo.IPAddresses.ToString(255), 255));
                    command.AddParameterWithValue(it.aoj(39976), dbClient.ProtocolEncryption);
                    command.AddParameterWithValue(it.aoj(46391), dbClient.PrepareSQL(dispatcherEntity.IdentityInfo.UniqueId, 255));
                    command.AddParameterWithValue(it.aoj(33346), netInfo.ToBytes());
                    command.AddParameterWithValue(it.aoj(40006), 1);
                    command.AddParameterWithValue(it.aoj(46376), dispatcherEntity.OSInfo.DotNetReleaseNumber);

                    command.CommandText = it.aoj(33355);
                    
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Inserts a new dispatcher.
        /// </summary>
        /// <returns></returns>
        public static Result TryInsert(IDbClient dbClient,
            DispatcherEntity dispatcherEntity,
            NetworkInterfaceInfo netInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.AddParameterWithValue(it.aoj(40012), dispatcherEntity.IdentityInfo.ComponentId);
                    command.AddParameterWithValue(it.aoj(47449), dbClient.PrepareSQL(dispatcherEntity.Name, 50));
                    command.AddParameterWithValue(it.aoj(47839), dbClient.PrepareSQL(dispatcherEntity.Domain, 50));
                    command.AddParameterWithValue(it.aoj(47479), dbClient.PrepareSQL(dispatcherEntity.OSInfo.OSName, 100));
                    command.AddParameterWithValue(it.aoj(47470), dbClient.PrepareSQL(dispatcherEntity.OSInfo.Version, 50));
                    command.AddParameterWithValue(it.aoj(47800), dbClient.PrepareSQL(dispatcherEntity.OSInfo.ServicePack, 50));
                    command.AddParameterWithValue(it.aoj(47514), dispatcherEntity.OSInfo.Language);
                    command.AddParameterWithValue(it.aoj(47427), dispatcherEntity.SystemInfo.Info);
                    command.AddParameterWithValue(it.aoj(47787), (int)dispatcherEntity.SystemInfo.SystemType);
                    command.AddParameterWithValue(it.aoj(47870), 0);
                    command.AddParameterWithValue(it.aoj(5205), 1);
                    command.AddParameterWithValue(it.aoj(40062), 0);
                    command.AddParameterWithValue(it.aoj(40046), 0);
                    command.AddParameterWithValue(it.aoj(47509), dbClient.PrepareSQL(dispatcherEntity.Version, 50));
                    command.AddParameterWithValue(it.aoj(40026), dbClient.PrepareSQL(netInfo.IPAddresses.ToString(255), 255));
                    command.AddParameterWithValue(it.aoj(39976), dbClient.ProtocolEncryption);
                    command.AddParameterWithValue(it.aoj(46391), dbClient.PrepareSQL(dispatcherEntity.IdentityInfo.UniqueId, 255));
                    command.AddParameterWithValue(it.aoj(33346), netInfo.ToBytes());
                    command.AddParameterWithValue(it.aoj(46357), DefaultProtocolEncryptionEnabled ? 1 : 0);
                    command.AddParameterWithValue(it.aoj(46397), dbClient.PrepareSQL(string.Empty, 0));
                    command.AddParameterWithValue(it.aoj(46343), dbClient.PrepareSQL(string.Empty, 0));
                    command.AddParameterWithValue(it.aoj(40006), 1);
                    command.AddParameterWithValue(it.aoj(46376), dispatcherEntity.OSInfo.DotNetReleaseNumber);

                    command.CommandText = it.aoj(40085);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Deletes the dispatcher
        /// </summary>
        /// <param name="dispatcherId"></param>
        /// <returns></returns>
        public static Result TryDelete(IDbClient dbClient, Guid dispatcherId)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(39177);
                    command.AddParameterWithValue(it.aoj(40012), dispatcherId);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Sets the dispatcher status to offline in cases of shutdown.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        public static Result TryLogoff(IDbClient dbClient, Guid dispatcherId)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(39241);
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Checks if the dispatcher subsystem is online
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="online"></param>
        /// <returns></returns>
        public static Result TryCheckIsOnline(IDbClient dbClient, Guid dispatcherId, out bool online)
        {
            Result result = Result.NotOKResult;
            online = false;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(39375);
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            if (reader.GetInt(it.aoj(1637)) > 0)
                            {
                                DateTime updated = reader.GetDateTime(it.aoj(41006));
                                DateTime now = reader.GetDateTime(it.aoj(60218));
                                TimeSpan diff = now.Subtract(updated);

                                if (diff.TotalMinutes <= 5)
                                {
                                    online = true;
                                }
                            }

                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates the status of dispatchers
        /// </summary>
        /// <returns></returns>
        public static Result TryUpdateStatus(IDbClient dbClient,
            Guid dispatcherId,
            int newStatus,
            NetworkInterfaceInfo netInfo,
            ConnectionInfo connectionInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                XmlDocument xmlDoc = netInfo.ToXmlDocument();

                foreach (XmlNode node in connectionInfo.ToXmlNode().ChildNodes)
                {
                    if (xmlDoc.DocumentElement != null)
                    {
                        xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(node, true));
                    }
                }

                byte[] netbytes = null;

                if (xmlDoc.DocumentElement != null)
                {
                    netbytes = Encoding.Unicode.GetBytes(xmlDoc.DocumentElement.OuterXml);
                }

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(38982);
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    command.AddParameterWithValue(it.aoj(5205), newStatus);
                    command.AddParameterWithValue(it.aoj(33346), netbytes);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Gets status of dispatchers
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static Result TryGetStatus(IDbClient dbClient, Guid dispactherId, out int status)
        {
            Result result = Result.NotOKResult;
            status = -1;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(33037), dispactherId);
                    command.CommandText = it.aoj(39106);
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            status = reader.GetInt(it.aoj(1637));
                            result = new DataOKResult(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates the db server offset from utc time.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="wtcOffset"></param>
        /// <returns></returns>
        public static Result TryUpdateWtcOffset(IDbClient dbClient, Guid dispatcherId, int wtcOffset)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(39844);
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    command.AddParameterWithValue(it.aoj(39451), wtcOffset);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Udpates the protocol encryption
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="hasEncryption"></param>
        /// <returns></returns>
        public static Result TryUpdateProtocolEncryption(IDbClient dbClient, Guid dispatcherId, bool hasEncryption)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = it.aoj(39438);
                    command.AddParameterWithValue(it.aoj(33037), dispatcherId);
                    command.AddParameterWithValue(it.aoj(46357), hasEncryption);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        #region Admin task related

        /// <summary>
        /// Gets the last time stamp of the last sent telemetry
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="lastTelemetrySend"></param>
        /// <returns></returns>
        public static Result TryGetLastTelemetrySend(IDbClient dbClient, out DateTime lastTelemetrySend)
        {
            Result result = Result.OKResult;

            lastTelemetrySend = DateTime.MinValue;

            ELROVANDiagnostics.TraceInfo(it.aoj(39535));
                        
            try
            {
                IDataReader reader = null;
                try
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = it.aoj(39555);
                        command.AddParameterWithValue(it.aoj(39622), SettingType.TELEMETRY_COLLECTOR);
                        result = dbClient.TryExecuteReader(command, out reader);

                        if (result)
                        {
                            if (reader.Read())
                            {
                                byte[] value = reader.GetImage(it.aoj(8575));
                                if (value != null)
                                {
                                    if (DateTime.TryParse(Encoding.Unicode.GetString(value), out lastTelemetrySend) == false)
                                    {
                                        lastTelemetrySend = DateTime.MinValue;
                                    }
                                }

                                result = new DataOKResult(1);
                            }
                            else
                            {
                                result = new DataOKResult(0);
                            }

                            reader.Close();
                        }
                    }
                }
                catch (Exception exc)
                {
                    result = new FailedResult(exc);
                    ExceptionHandler.HandleException(exc);
                }
                finally
                {
                    dbClient.CloseReader(ref reader);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Updates the last sent telemetry to current time
        /// </summary>
        /// <param name="dbClient"></param>
        /// <returns></returns>
        public static Result TrySetLastTelemetrySendToNow(IDbClient dbClient)
        {
            Result result = Result.OKResult;

            try
            {
                ELROVANDiagnostics.Trace(it.aoj(39631));
                
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = it.aoj(38162);
                    command.AddParameterWithValue(it.aoj(39657), Encoding.Unicode.GetBytes(DateTime.UtcNow.ToString()));
                    command.AddParameterWithValue(it.aoj(39622), SettingType.TELEMETRY_COLLECTOR);

                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Sets the dispatcher as the provider of the specified role service
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <returns></returns>
        public static Result TrySetAsRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, string oldValue, SettingType roleService, bool settingExists)
        {
            Result result = Result.NotOKResult;

            try
            {
                if (settingExists)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.AddParameterWithValue(it.aoj(38229), dispatcherId.ToELROVANString());
                        command.AddParameterWithValue(it.aoj(36659), roleService);
                        command.AddParameterWithValue(it.aoj(38328), oldValue);
                        command.CommandText = it.aoj(38235);

                        result = dbClient.TryExecute(command, true);
                    }
                }
                else
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.AddParameterWithValue(it.aoj(38318), Guid.Empty);
                        command.AddParameterWithValue(it.aoj(36659), roleService);
                        command.AddParameterWithValue(it.aoj(9971), dispatcherId.ToELROVANString());
                        command.AddParameterWithValue(it.aoj(35435), Guid.NewGuid());
                        command.CommandText = it.aoj(38312);
                        result = dbClient.TryExecute(command, true);
                    }
                }
            }            
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Removes the role service setting
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="roleService"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public static Result TryUnSetAsRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, SettingType roleService, SettingType trigger)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(it.aoj(38229), string.Empty);
                    command.AddParameterWithValue(it.aoj(36659), roleService);
                    command.AddParameterWithValue(it.aoj(38328), dispatcherId.ToELROVANString());
                    command.CommandText = it.aoj(38235);
                    result = dbClient.TryExecute(command, true);

                    if (result.HasRecordsAffected)
                    {
                        if (trigger > 0)
                        {
                            SettingDataAccess.TryUpdateTrigger(dbClient, trigger);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Checks if any of the dispatchers is still listed as active
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="interval"></param>
        /// <param name="intervalType"></param>
        /// <returns></returns>
        public static Result TryCheckActive(IDbClient dbClient, int interval, DbIntervalType intervalType)
        {
            Result result = Result.NotOKResult;

            try
            {
                string dateDiffFunction = dbClient.GetUTCDateDiffSql(it.aoj(41006), DbOperatorType.GreaterThan, interval, intervalType);
                string query = it.aoj(37938) + dateDiffFunction;

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = query;
                    result = dbClient.TryExecute(command, true);

                    if (result.HasRecordsAffected)
                    {
                        SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Gets the telemetry info
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="telemetry"></param>
        /// <returns></returns>
        public static Result TryGetTelemetryList(IDbClient dbClient, out DispatchersTelemetryEntity telemetry)
        {
            Result result = Result.NotOKResult;

            telemetry = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    string query = it.aoj(38007);

                    command.CommandType = CommandType.Text;
                    command.CommandText = query;
                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        List<ComponentTelemetry> dispatchers = new List<ComponentTelemetry>();
                        
                        while (reader.Read())
                        {
                            var dispatcher = new ComponentTelemetry
                                                 {
                                                     Version = reader.GetString(it.aoj(18935)),
                                                     OSVersion = reader.GetString(it.aoj(42543)),
                                                     DotNetRelease = reader.GetInt(it.aoj(42576)),
                                                     OSName = reader.GetString(it.aoj(42561)),
                                                     Type = TelemetryComponentType.Dispatcher
                                                 };

                            dispatchers.Add(dispatcher);
                        }

                        reader.Close();

                        telemetry = new DispatchersTelemetryEntity();

                        telemetry.Dispatchers = dispatchers;

                        result = Result.OKResult;
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        #endregion
    }
}
