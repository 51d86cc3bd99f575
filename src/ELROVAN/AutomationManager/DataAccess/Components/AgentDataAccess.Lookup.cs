/*
 * Reads agent rows from the Agents table through an IDbClient and maps them into agent entities,
 * and sets an agent's Status to zero to log it off. Each reader method follows one pattern: get a
 * command, set the SQL text and parameters, run it with TryExecuteReader, map the rows, then
 * replace the result with a DataOKResult that carries the row count. Commands are disposed in an
 * inner finally and readers are released with CloseReader in the outer finally, so a throw during
 * mapping still frees both. Any exception becomes a FailedResult and is passed to
 * ExceptionHandler, so callers check the returned Result instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
  public static partial class AgentDataAccess
  {
    #region Public Methods

    /// <summary>
    /// Returns the agents whose Name equals the given name after it is lowered with
    /// ToLowerInvariant. A stored name with upper-case letters therefore matches only if the
    /// database comparison ignores case. A null name throws at ToLowerInvariant inside the try and
    /// comes back as a FailedResult.
    /// </summary>
    public static Result TryGetListByExactName(IDbClient dbClient, string name, out IEnumerable<AgentBaseEntity> agents)
    {

      Result result;
      // Out parameters must be assigned on every path, including the catch path, so agents starts
      // as null.
      agents = null;

      IDataReader dataReader = null;
      try
      {
        IDbCommand dbCommand = dbClient.GetCommand();
        try
        {
          dbCommand.CommandType = CommandType.Text;
          dbCommand.CommandText = @"SELECT Agents.ID, Agents.Name, Agents.Licensed, Agents.Status, Agents.LastContactUTC
FROM Agents
WHERE Agents.Name = @NAME
";
          dbCommand.AddParameterWithValue("@NAME", name.ToLowerInvariant());
          // If execution fails, the failed result from TryExecuteReader is returned unchanged and
          // agents stays null.
          result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
          if (result)
          {
            var list = new List<AgentBaseEntity>();
            while (dataReader.Read())
            {
              var id = dataReader.GetGuid("ID");
              var name_ = dataReader.GetString("Name");
              var licensed = !dataReader.GetBoolean("Licensed");
              var status = dataReader.GetInt("Status");
              var lastContact = dataReader.GetInt("LastContactUTC");

              var entity = new AgentBaseEntity(id, name_, licensed, status, lastContact);
              list.Add(entity);
            }
            // The reader is closed here once all rows are consumed. The CloseReader call in the
            // finally covers the case where reading or mapping throws partway through.
            dataReader.Close();
            agents = list;

            // The count equals the list length, and zero when no row matched. Even then agents
            // holds an empty list, not null.
            result = new DataOKResult(list.Count);
          }
        }
        finally
        {
          if (dbCommand != null)
          {
            dbCommand.Dispose();
          }
        }
      }
      catch (Exception x)
      {
        result = new FailedResult(x);
        ExceptionHandler.HandleException(x);
      }
      finally
      {
        dbClient.CloseReader(ref dataReader);
      }
      return result;
    }

    /// <summary>
    /// A null or empty filter adds no WHERE clause, so every agent is returned. Otherwise the
    /// filter is lowered and wrapped in % wildcards for a substring LIKE match; for example "Srv"
    /// becomes the parameter value "%srv%". Any % or _ inside the filter keeps its LIKE meaning.
    /// </summary>
    public static Result TryGetListByNameFilter(IDbClient dbClient, string nameFilter, out IEnumerable<AgentBaseEntity> agents)
    {
      Result result;
      agents = null;
      IDataReader dataReader = null;
      try
      {
        IDbCommand dbCommand = dbClient.GetCommand();
        try
        {
          string sqlCondition = @"SELECT Agents.ID, Agents.Name, Agents.Licensed, Agents.Status, Agents.LastContactUTC
FROM Agents";
          if (!string.IsNullOrEmpty(nameFilter))
          {
            // The WHERE clause and the @NAME parameter are added together, so the command only
            // carries @NAME when the SQL refers to it.
            sqlCondition = string.Format("{0}\r\nWHERE name LIKE @NAME", sqlCondition);
            dbCommand.AddParameterWithValue("@NAME", string.Format("%{0}%", nameFilter.ToLowerInvariant()));
          }
          dbCommand.CommandType = CommandType.Text;

          dbCommand.CommandText = sqlCondition;

          result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
          if (result)
          {

            var list = new List<AgentBaseEntity>();
            while (dataReader.Read())
            {
              var id = dataReader.GetGuid("ID");
              var name = dataReader.GetString("Name");
              var licensed = !dataReader.GetBoolean("Licensed");
              var status = dataReader.GetInt("Status");
              var lastContact = dataReader.GetInt("LastContactUTC");

              var entity = new AgentBaseEntity(id, name, licensed, status, lastContact);
              list.Add(entity);
            }
            dataReader.Close();
            agents = list;

            result = new DataOKResult(list.Count);
          }
        }
        finally
        {
          if (dbCommand != null)
          {
            dbCommand.Dispose();
          }
        }
      }
      catch (Exception x)
      {
        result = new FailedResult(x);
        ExceptionHandler.HandleException(x);
      }
      finally
      {
        dbClient.CloseReader(ref dataReader);
      }
      return result;
    }

    /// <summary>
    /// Loads one agent's detailed record by ID into an AgentFullEntity. When no row matches, entity
    /// stays null and the result is DataOKResult(0), so callers must check the count or the entity,
    /// not only success.
    /// </summary>
    public static Result TryGetFullData(IDbClient dbClient, Guid agentId, out AgentFullEntity entity)
    {
      Result result;
      entity = null;

      IDataReader dataReader = null;
      try
      {
        if (!agentId.IsValid())
        {
          // This early return happens before any command is created, but it still passes through
          // the outer finally, where CloseReader receives the still-null reader.
          return new FailedResult("Not vaild Agent ID", new object[0]);
        }
        IDbCommand dbCommand = dbClient.GetCommand();
        try
        {
          dbCommand.CommandType = CommandType.Text;
          dbCommand.CommandText = @"SELECT Agents.Version, Agents.Build, Agents.Name, Agents.Domain, Agents.Department, Agents.Location, Agents.TeamId, Agents.OS, Agents.OSVer, Agents.OSSP, Agents.OSLang, Agents.SysInfo, Agents.SysType, Agents.SysVendor, Agents.SysModel, Agents.WMICpu, Agents.WMIMem, Agents.WMISwap, Agents.WMIHdd, Agents.BiosSerial, Agents.BiosVer, Agents.BiosReleaseDate, Agents.IpAddr, Agents.IpGw, Agents.NetCard, Agents.Fqdn, Agents.NetDomain, Agents.MACAddr, Agents.ExtendedInfo, Agents.FreeSpaceProgramFiles, Agents.FreeSpaceTEMP, Agents.ProgrammingRevision, Agents.WTCOffset, Agents.Status, Agents.IP, Agents.LastContactUTC, Agents.LastContactUTCPrev, Agents.LastDispatcher, Agents.FirstDispatcher, Agents.Cipher, Agents.DepMethod, Agents.DepBy, Agents.DepOnUTC
FROM Agents
WHERE Agents.ID = @ID
";
          IDbDataParameter parameter = dbCommand.AddParameterWithValue("@ID", agentId);
          result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
          if (result)
          {
            // Only the first row is read. The count is set to 1 or 0 depending on whether that row
            // exists.
            if (dataReader.Read())
            {
              entity = new AgentFullEntity();
              entity.FreeSpaceProgramFiles = dataReader.GetInt("FreeSpaceProgramFiles");
              entity.Domain = dataReader.GetString("Domain");
              entity.OSInfo.OSName = dataReader.GetString("OS");
              entity.FreeSpaceTemp = dataReader.GetInt("FreeSpaceTEMP");
              entity.OSInfo.Version = dataReader.GetString("OSVer");
              // The SysType integer is converted to SystemType, with Workstation passed as the
              // default argument.
              entity.SystemInfo.SystemType = dataReader.GetIntAsEnum("SysType", SystemType.Workstation);
              entity.Version = dataReader.GetString("Version");
              entity.SystemInfo.Info = dataReader.GetInt("SysInfo");
              entity.Name = dataReader.GetString("Name");
              entity.WTCOffset = dataReader.GetInt("WTCOffset");
              entity.Status = dataReader.GetInt("Status");
              entity.IdentityInfo = new IdentityInfo(dataReader.GetGuid("ID"));
              entity.OSInfo.ServicePack = dataReader.GetString("OSSP");
              entity.IsLicensed = !dataReader.GetBoolean("Licensed");
              entity.OSInfo.Language = dataReader.GetInt("OSLang");
              // The XML is parsed only for a non-NULL column, and fields are taken only when it
              // has a root element. ExtendedInfo is filled only if a child element of that name
              // exists; otherwise the entity keeps its initial value.
              if (!dataReader.IsDBNull("NetworkInfo"))
              {
                var xml = dataReader.GetXmlDocument("NetworkInfo", XmlEncodingType.UTF_16);
                if (xml.DocumentElement != null)
                {
                  var extendedInfoNode = xml.DocumentElement.SelectSingleNode("ExtendedInfo");
                  entity.NetworkInfo.FromXml(xml.DocumentElement);
                  if (extendedInfoNode != null)
                  {
                    entity.ExtendedInfo.FromXml(extendedInfoNode);
                  }
                  entity.FirstDispatcher = XmlOperations.GetNodeValue(xml.DocumentElement, "FirstDispatcher");
                }
              }
              entity.LastContact = dataReader.GetDateTime("LastContactUTC");
              entity.LastDispatcher = dataReader.GetString("LastDispatcher");
              // PrimaryTeamID is assigned only for a non-NULL Cipher value and otherwise keeps
              // whatever AgentFullEntity initializes it to.
              if (!dataReader.IsDBNull("Cipher"))
              {
                entity.PrimaryTeamID = dataReader.GetGuid("Cipher");
              }
              entity.DeploymentInfo.DeploymentMethod = dataReader.GetString("DepMethod");
              entity.DeploymentInfo.DeployedBy = dataReader.GetString("DepBy");
              entity.DeploymentInfo.DeployedOn = dataReader.GetDateTime("DepOnUTC");
              entity.UseWDEncryption = dataReader.GetBoolean("WdAvailable");

              result = new DataOKResult(1);
            }
            else
            {
              result = new DataOKResult(0);
            }

            dataReader.Close();
          }
        }
        finally
        {
          if (dbCommand != null)
          {
            dbCommand.Dispose();
          }
        }
      }
      catch (Exception x)
      {
        result = new FailedResult(x);
        ExceptionHandler.HandleException(x);
      }
      finally
      {
        dbClient.CloseReader(ref dataReader);
      }
      return result;
    }

    /// <summary>
    /// Builds a map from agent ID to AgentChangeInfo. With lastCheckChangeInfo null, every agent is
    /// returned. With a value, only rows where any of the four compared columns is later than that
    /// value are returned.
    /// </summary>
    public static Result TryGetChangeInfoList(IDbClient dbClient, CryptoType dbCryptoType, DateTime? lastCheckChangeInfo,
                                              out Dictionary<Guid, AgentChangeInfo> agentChangeInfoList)

    {
      Result result;
      agentChangeInfoList = null;

      IDataReader dataReader = null;
      try
      {
        IDbCommand dbCommand = dbClient.GetCommand();
        try
        {
          // Empty by default, so the {0} placeholder in the SELECT adds nothing. For CCOEncrypted
          // it appends EncCipher to the column list, which the read loop then relies on.
          var encCipherColumn = "";

          if (dbCryptoType == CryptoType.CCOEncrypted)
          {
            encCipherColumn = @"
              , Agents.EncCipher";
          }

          string sqlCondition = string.Format(
            @"SELECT
              Agents.ID, 
              Agents.TstCodeTeam, 
              Agents.ModPolicies, 
              Agents.ModTeams, 
              Agents.ModSrvSh {0}
              FROM Agents", encCipherColumn);

          dbCommand.CommandType = CommandType.Text;
          if (lastCheckChangeInfo.HasValue)
          {
            // This text is appended after the FROM clause built above. All four conditions compare
            // against the single @LAST_CHECK parameter.
            sqlCondition += @"
              WHERE 
                (Agents.TstSrvSh > @LAST_CHECK) 
                OR
                (Agents.ModPolicies > @LAST_CHECK) 
                OR
                (Agents.ModSrvSh > @LAST_CHECK) 
                OR
                Agents.ModTeams > @LAST_CHECK";
            dbCommand.AddParameterWithValue("@LAST_CHECK", lastCheckChangeInfo.Value);
          }

          dbCommand.CommandText = sqlCondition;
          result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
          if (result)
          {
            // The dictionary is created only after successful execution, so a failed execution
            // leaves the out value null.
            agentChangeInfoList = new Dictionary<Guid, AgentChangeInfo>();
            while (dataReader.Read())
            {
              var id = dataReader.GetGuid("ID");
              var lastTeamChange = dataReader.GetGuid("TstCodeTeam");
              var lastPolicyChange = dataReader.GetGuid("ModPolicies");
              var lastMemberChange = dataReader.GetGuid("ModTeams");
              var lastConfigurationChange = dataReader.GetGuid("ModSrvSh");
              if (dbCryptoType == CryptoType.CCOEncrypted)
              {
                // EncCipher is read only in this branch, matching the column being selected only
                // for CCOEncrypted.
                var encCipher = dataReader.GetIntAsEnum<CryptoType>("EncCipher");
                // Dictionary.Add throws on a repeated ID. That lands in the catch and yields a
                // FailedResult, while agentChangeInfoList keeps the entries added before the
                // repeat.
                agentChangeInfoList.Add(id, new AgentChangeInfo(lastTeamChange,
                                                                lastPolicyChange,
                                                                lastMemberChange,
                                                                lastConfigurationChange,
                                                                encCipher));
              }
              else
              {
                agentChangeInfoList.Add(id, new AgentChangeInfo(lastTeamChange,
                                                                lastPolicyChange,
                                                                lastMemberChange,
                                                                lastConfigurationChange));
              }
            }
            dataReader.Close();
            result = new DataOKResult(agentChangeInfoList.Count);
          }
        }
        finally
        {
          if (dbCommand != null)
          {
            dbCommand.Dispose();
          }
        }
      }
      catch (Exception x)
      {
        result = new FailedResult(x);
        ExceptionHandler.HandleException(x);
      }
      finally
      {
        dbClient.CloseReader(ref dataReader);
      }
      return result;
    }

    /// <summary>
    /// Marks an agent as logged off; records affected is 1 when it was logged on.
    /// </summary>
    public static Result TryLogOff(IDbClient dbClient, Guid agentId)
    {
      Result result;
      try
      {
        // The using block disposes the command even when TryExecute throws.
        using (IDbCommand dbCommand = dbClient.GetCommand())
        {
          dbCommand.CommandType = CommandType.Text;
          // An unknown ID and an agent that is already logged off both update nothing, so the
          // result cannot tell these two cases apart.
          dbCommand.CommandText = "UPDATE Agents SET Status = 0 WHERE ID = @ID AND Status <> 0";
          dbCommand.AddParameterWithValue("@ID", agentId);
          result = dbClient.TryExecute(dbCommand, true);
        }
      }
      catch (Exception x)
      {
        result = new FailedResult(x);
        ExceptionHandler.HandleException(x);
      }
      return result;
    }
    #endregion
  }
}
