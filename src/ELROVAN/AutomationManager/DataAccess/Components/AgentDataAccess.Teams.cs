/*
 * Reads and changes an agent's deployment state, license boundary and team links with text SQL
 * against tblAgent and related tables. Each method takes an IDbClient, except one
 * TryGetPrimaryTeamId overload, which borrows a client from ClientPool, delegates to the other
 * overload and returns the client in a finally block. Reading methods first set their out values
 * to defaults and return DataOKResult with a row count when data is found; otherwise they return
 * the reader's own result. Every method catches exceptions, hands them to ExceptionHandler and
 * returns a FailedResult.
 */
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.Licensing.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
  public static partial class AgentDataAccess
  {
    /// <summary>
    /// An agent counts as registered when its tblAgent row exists. It counts as new when there is
    /// no row, or when the deployment XML holds an agentIP/Offline node. The first dispatcher value
    /// is read from agentDispatchers/first in the same XML. Example: a row whose XML has
    /// agentIP/Offline sets both isRegistered and isNewAgent to true.
    /// </summary>
    public static Result TryGetDeploymentStatus(IDbClient dbClient, Guid agentId, out bool isRegistered, out bool isNewAgent, out string firstDispatcher, out Guid communicationGUID)
    {
      Result result = null;
      isRegistered = false;
      isNewAgent = false;
      firstDispatcher = null;
      communicationGUID = Guid.Empty;
      IDataReader reader = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          string str = "SELECT AG.CommunicationGUID, AG.Description, AGD.DeploymentXML FROM tblAgent AS AG LEFT JOIN tblAgentDeployment AS AGD ON AG.ID = AGD.AgentID WHERE (AG.ID = @AgentId)";
          command.CommandType = CommandType.Text;
          command.CommandText = str;
          command.AddParameterWithValue("AgentId", agentId);
          // The assignment keeps the reader's Result, which is returned unchanged when no row is
          // found.
          if (result = dbClient.TryExecuteReader(command, out reader, true))
          {
            XmlDocument xmlDocument = null;
            if (reader.Read())
            {
              isRegistered = true;
              xmlDocument = reader.GetXmlDocument("DeploymentXML");
              communicationGUID = reader.GetGuid("CommunicationGUID");
              result = new DataOKResult(1);
            }
            else
              isNewAgent = true;
            // The reader is closed before the XML is examined. The XML is null when the left join
            // found no deployment row, and then firstDispatcher stays null.
            reader.Close();
            if (xmlDocument != null && xmlDocument.DocumentElement != null)
            {
              if (XmlOperations.NodeExist(xmlDocument.DocumentElement, "agentIP/Offline"))
                isNewAgent = true;
              firstDispatcher = XmlOperations.GetNodeValue(xmlDocument.DocumentElement, "agentDispatchers/first");
            }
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
    /// Reads the boundary text of the license boundary that matches the agent on both license_id
    /// and boundaryID. Without a match, boundary stays an empty string and the reader's result is
    /// returned instead of DataOKResult(1).
    /// </summary>
    public static Result TryGetBoundary(IDbClient dbClient, Guid agentId, out string boundary)
    {
      Result result = null;
      boundary = string.Empty;
      IDataReader reader = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          string str = "SELECT LB.Boundary FROM tblAgent AS AG INNER JOIN tblLicenseBoundary AS LB ON AG.license_id = LB.license_id AND AG.boundaryID = LB.id WHERE ( AG.[ID] = @AgentId)";
          command.CommandType = CommandType.Text;
          command.CommandText = str;
          command.AddParameterWithValue("AgentId", agentId);
          if (result = dbClient.TryExecuteReader(command, out reader, true))
          {
            if (reader.Read())
            {
              boundary = reader.GetString("Boundary");
              result = new DataOKResult(1);
            }
            reader.Close();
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
    /// Serves callers that hold no client. A failed pool result is returned directly, and the
    /// finally block hands the client back to the pool on every path, including that early return.
    /// </summary>
    public static Result TryGetPrimaryTeamId(Guid agentId, out Guid primaryTeamId)
    {
      IDbClient dbClient = null;
      primaryTeamId = Guid.Empty;
      Result result;
      try
      {
        Result getClientResult = ClientPool.TryGetClient(out dbClient);
        if (!getClientResult)
          return getClientResult;
        result = AgentDataAccess.TryGetPrimaryTeamId(dbClient, agentId, out primaryTeamId);
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        return new FailedResult(ex);
      }
      finally
      {
        ClientPool.ReturnClient(ref dbClient);
      }
      return result;
    }

    /// <summary>
    /// Starts from DataOKResult(0) and Guid.Empty. It takes the first row that passes both null
    /// checks, giving DataOKResult(1) and that row's team ID; when no row passes, the defaults
    /// remain.
    /// </summary>
    public static Result TryGetPrimaryTeamId(IDbClient dbClient, Guid agentId, out Guid primaryTeamId)
    {
      Result result = null;
      primaryTeamId = Guid.Empty;
      IDataReader reader = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          command.CommandType = CommandType.Text;
          command.CommandText = "SELECT [primaryTeamID] FROM [tblAgent] WHERE [ID] = @AgentId";
          command.AddParameterWithValue("AgentId", agentId);
          if (result = dbClient.TryExecuteReader(command, out reader, true))
          {
            result = new DataOKResult(0);
            while (reader.Read())
            {
              if (!reader.IsDBNull("primaryTeamID") && !reader.IsDBNull("license_id"))
              {
                primaryTeamId = reader.GetGuid("primaryTeamID");
                result = new DataOKResult(1);
                break;
              }
            }
            reader.Close();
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
    /// Builds one TeamEntity per tblAgentDispatcher row of the agent, taking the team data from
    /// tblTeam joined on the dispatcher ID. The list stays null if the reader fails. An agent
    /// without rows yields an empty list and DataOKResult(0).
    /// </summary>
    public static Result TryGetTeams(IDbClient dbClient, Guid agentId, out List<TeamEntity> teams)
    {
      Result result = null;
      teams = null;
      IDataReader reader = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          command.CommandType = CommandType.Text;
          command.CommandText = "\r\n                SELECT T.[ID], T.[name], T.[description], T.[isGlobal], T.[isStandard], T.[data], T.[createdByID] \r\n                FROM [tblAgentDispatcher] AS AD \r\n                    LEFT JOIN [tblTeam] AS T \r\n                    ON AD.[dispatcherID] = T.[ID] \r\n                WHERE \r\n                    AD.[agentID] = @AgentId";
          command.AddParameterWithValue("AgentId", agentId);
          if (result = dbClient.TryExecuteReader(command, out reader, true))
          {
            teams = new List<TeamEntity>();
            while (reader.Read())
            {
              TeamEntity teamEntity = new TeamEntity(reader.GetGuid("ID"), reader.GetString("name"), reader.GetString("description"), reader.GetBoolean("isGlobal", false), reader.GetBoolean("isStandard", false), reader.GetBlob("data"), reader.GetGuid("createdByID"));
              teams.Add(teamEntity);
            }
            reader.Close();
            result = new DataOKResult(teams.Count);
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
    /// Sets the agent's primary team and raises the row's dbVer by one in the same statement, so
    /// each change of this kind is also visible as a new dbVer.
    /// </summary>
    public static Result TrySetPrimaryTeam(IDbClient dbClient, Guid agentId, Guid primaryTeamId)
    {
      Result result = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          command.CommandType = CommandType.Text;
          command.CommandText = "UPDATE [tblAgent] SET [primaryTeamID] = @PrimaryTeamId, [dbVer] = [dbVer] + 1 WHERE [ID] = @AgentId";
          command.AddParameterWithValue("PrimaryTeamId", primaryTeamId);
          command.AddParameterWithValue("AgentId", agentId);
          result = dbClient.TryExecute(command, true);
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
    /// Clears the primary team only while it still equals currentPrimaryTeamId. If the agent
    /// meanwhile points to another team, no row matches and nothing changes, including dbVer.
    /// </summary>
    public static Result TryClearPrimaryTeam(IDbClient dbClient, Guid agentId, Guid currentPrimaryTeamId)
    {
      Result result = null;
      try
      {
        using (IDbCommand command = dbClient.GetCommand())
        {
          command.CommandType = CommandType.Text;
          command.CommandText = "UPDATE [tblAgent] SET [primaryTeamID] = null, [dbVer] = [dbVer] + 1 WHERE [ID] = @AgentId AND ([primaryTeamID] = @PrimaryTeamId)";
          command.AddParameterWithValue("PrimaryTeamId", currentPrimaryTeamId);
          command.AddParameterWithValue("AgentId", agentId);
          result = dbClient.TryExecute(command, true);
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
