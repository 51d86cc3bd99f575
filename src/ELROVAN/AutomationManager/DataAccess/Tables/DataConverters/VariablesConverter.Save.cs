using System;
using System.Data;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;

namespace ELROVAN.AutomationManager.DataAccess.Tables.DataConverters
{
    static partial class VariablesConverter
    {
        /// <summary>
        /// Saves the settings of an agent; no records are affected when the object is not an agent.
        /// </summary>
        private static Result TrySaveAgentSettings(IDbClient dbClient, Guid agentId, VariablesContainer container)
        {
            return TrySaveSettings(dbClient, Resources.SaveAgentSettings, agentId, container);
        }

        /// <summary>
        /// Saves the settings of a team; no records are affected when the object is not a team.
        /// </summary>
        private static Result TrySaveTeamSettings(IDbClient dbClient, Guid teamId, VariablesContainer container)
        {
            return TrySaveSettings(dbClient, Resources.SaveTeamSettings, teamId, container);
        }

        private static Result TrySaveSettings(IDbClient dbClient, string sql, Guid id, VariablesContainer container)
        {
            Result result;

            try
            {
                if (container.Xml.OwnerDocument != null)
                {
                    using (var command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = sql;

                        // variable data is stored as UTF-16 bytes
                        command.AddParameterWithValue("@Settings", Encoding.Unicode.GetBytes(container.Xml.OwnerDocument.OuterXml));
                        command.AddParameterWithValue("@ID", id);

                        result = dbClient.TryExecute(command, true);
                    }
                }
                else
                {
                    result = new FailedResult(Resources.GlobalSettingsMalformed);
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
