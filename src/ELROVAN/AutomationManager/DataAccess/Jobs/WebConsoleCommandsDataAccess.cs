using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Class to support getting and saving web console commands from the master database table 
    /// to overcome the issue of having these stored on two web console servers and load balancing
    /// and jobs only appearing for one of them
    /// </summary>
    /// <remarks>
    /// The commands allow us to stop and cancel jobs on the web console
    /// </remarks>
    public static class WebConsoleCommandsDataAccess
    {
        /// <summary>
        /// Method to get the command for a job if it has one set
        /// </summary>
        /// <param name="dbClient">Database client to use.</param>
        /// <param name="masterJobs">Array of the master job guids to retrieve the commands for.</param>
        /// <returns>Returns the result of the opertaion.</returns>
        public static Result TryGetWebCommands(IDbClient dbClient, out Dictionary<Guid, Tuple<WebConsoleCommand, XmlDocument>> masterJobs)
        {
            Result result = null;
            IDataReader reader = null;

            masterJobs = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT MasterID, Command, HelperInfo FROM WebConsoleCommands";

                    result = dbClient.TryExecuteReader(cmd, out reader);

                    if (result)
                    {
                        masterJobs = new Dictionary<Guid, Tuple<WebConsoleCommand, XmlDocument>>();

                        while (reader.Read())
                        {
                            var id = reader.GetGuid("MasterID");
                            var command = reader.GetInt("Command").ToAnEnum(WebConsoleCommand.Schedule);
                            var cmdInfo = reader.GetBlob("HelperInfo", Encoding.Unicode);

                            // other helper info may be in the correct XML doc format
                            var pos = cmdInfo.IndexOf('<');

                            if (pos > 0)
                                cmdInfo = cmdInfo.Substring(pos);

                            var xml = XmlOperations.CreateDocument(cmdInfo);

                            masterJobs.Add(id, Tuple.Create<WebConsoleCommand, XmlDocument>(command, xml));
                        }

                        reader.Close();

                        result = new DataOKResult(masterJobs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Method to insert a command for a job if it has one set
        /// </summary>
        /// <param name="dbClient">Database client to use.</param>
        /// <param name="xml">XML of the job being stopped or cancelled.</param>
        /// <param name="id">ID of the command being inserted</param>
        /// <returns>Returns the result of the opertaion.</returns>
        public static Result TryInsertCommand(IDbClient dbClient, XmlDocument xml, Guid id = new Guid())
        {
            Result result = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    var cmdInfo = Encoding.Unicode.GetBytes(xml.OuterXml);
                    string sql = string.Format("INSERT INTO WebConsoleCommands VALUES (@ID, @MasterId, @Command, @HelperInfo)");

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    cmd.AddParameterWithValue("@ID", (id == new Guid()) ? Guid.NewGuid() : id);
                    cmd.AddParameterWithValue("@MasterId", id);
                    cmd.AddParameterWithValue("@Command", WebConsoleCommand.Schedule);
                    cmd.AddParameterWithValue("@HelperInfo", cmdInfo);

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Method to delete all the commands from the database
        /// </summary>
        /// <param name="dbClient">Database client to use.</param>
        /// <returns>Returns the result of the opertaion.</returns>
        /// <remarks>
        /// Maybe used for a master job that has had a system restart and we want to delete all the 
        /// commands as the master is gone
        /// </remarks>
        public static Result TryDeleteAllCommands(IDbClient dbClient)
        {
            var result = Result.OKResult;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    string sql = string.Format("DELETE FROM WebConsoleCommands");

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Method to delete the commands for the given master jobs
        /// </summary>
        /// <param name="dbClient">Database client to use.</param>
        /// <param name="masterJobIds">Master job ids to remove of all commands associated with them.</param>
        /// <returns>Returns the result of the opertaion.</returns>
        /// <remarks>
        /// Job id maybe a master job id as only master jobs can have commands assigned to them, and is 
        /// the master of the jobs attached to a job plan
        /// </remarks>
        public static Result TryDeleteCommands(IDbClient dbClient, IEnumerable<Guid> masterJobIds)
        {
            var result = Result.OKResult;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    foreach (var masterJobId in masterJobIds)
                    {
                        string sql = string.Format("DELETE FROM WebConsoleCommands WHERE MasterID = @MasterID");

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sql;

                        cmd.Parameters.Clear();
                        cmd.AddParameterWithValue("@MasterID", masterJobId);

                        var deleteResult = dbClient.TryExecute(cmd);

                        if (result)
                            result = deleteResult;
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
