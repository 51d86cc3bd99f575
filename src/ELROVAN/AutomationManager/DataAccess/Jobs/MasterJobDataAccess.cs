/*
 * Writes rows of the active master job table tblMasterJob. TryCreate inserts a row built from a
 * MasterJobEntity. TryActivate, TryFinish and TryAbort update the row found by its Guid, and
 * TryUpdateAgent passes a new agent to a stored procedure. Each public method builds one
 * IDbCommand from the given IDbClient, binds its values as parameters, runs it through TryExecute
 * and returns that Result. Any exception inside the try becomes a FailedResult after it is passed
 * to ExceptionHandler. TryFinish also removes the job's temporary project once its update
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DbType = System.Data.DbType;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
  public static partial class MasterJobDataAccess
  {
    #region Public methods

    /// <summary>
    /// Inserts one tblMasterJob row from newMasterJob. There is no dbClient null check here, so a
    /// null client fails inside the try and comes back as a FailedResult, while the methods below
    /// throw. The entity itself can change: RunBookJobGuid is cleared when it is not kept.
    /// </summary>
    public static Result TryCreate(IDbClient dbClient, MasterJobEntity newMasterJob)
    {
      Result result;

      try
      {
        using (IDbCommand cmd = dbClient.GetCommand())
        {
          string SQL = string.Empty;

          // The tasks XML is stored as UTF-16 bytes; a null Tasks document throws here and ends in
          // the catch.
          byte[] tasks = Encoding.Unicode.GetBytes(newMasterJob.Tasks.OuterXml);

          // {0} picks the value for the RunBookProperties column. For a run book it reuses @Tasks,
          // so that column gets the same bytes as Tasks; otherwise it names @RunBookProperties,
          // which is bound to a binary null further down.
          SQL = string.Format(
@"INSERT INTO [dbo].[tblMasterJob] (
  [Guid],
  [Name],
  [Description],
  [RecurringJobSchedule_Guid],
  [ScheduleDateTime],
  [IsRecurring],
  [IsNow],
  [IsLocalTime],
  [IsWol],
  [IsRunBook],
  [RecurringSchedule],
  [Who],
  [WhoGuids],
  [WhoGroup],
  [Tasks],
  [Module_Guid],
  [Module_Name],
  [Status],
  [JobInvoker_Guid],
  [JobInvoker],
  [JobInvokerInfo],
  [IsProject],
  [IsUseCachedJob],
  [IsUseGroupPolicy],
  [SavedDateTime],
  [OriginalDateTime],
  [StartDateTime],
  [IsScheduledInParallel],
  [IsTeam],
  [Timeout],
  [IsRunBookJob],
  [RunBookJob_Guid],
  [RunBookProperties]
) VALUES
(
  @Guid,
  @Name,
  @Description,
  @JobScheduleGuid,
  @ScheduleDateTime,
  @IsRecurring,
  @IsNow,
  @IsLocalTime,
  @IsWOL,
  @IsRunBook,
  @RecurringSchedule,
  @Who,
  @WhoGuids,
  @WhoGroup,
  @Tasks,
  @ModuleGuid,
  @ModuleName,
  @Status,
  @JobInvokerGuid,
  @JobInvoker,
  @JobInvokerInfo,
  @IsProject,
  @IsUseCachedJob,
  @IsUseGroupPolicy,
  @SavedDateTime,
  @OriginalDateTime,
  @StartDateTime,
  @IsScheduledInParallel,
  @IsTeam,
  @Timeout,
  @IsRunBookJob,
  @RunBookJobGuid,
  {0}
)",
            newMasterJob.IsRunBook ? "@Tasks" : "@RunBookProperties");
          cmd.CommandType = CommandType.Text;
          cmd.CommandText = SQL;
          cmd.AddParameterWithValue("@Guid", newMasterJob.MasterJobGuid);
          cmd.AddParameterWithValue("@Name", dbClient.PrepareSQL(newMasterJob.Description, 255));
          // ScheduleDateTime is a string and is trimmed before binding; a null value throws and
          // ends in the catch.
          cmd.AddParameterWithValue("@ScheduleDateTime", newMasterJob.ScheduleDateTime.Trim());
          cmd.AddParameterWithValue("@IsRecurring", newMasterJob.IsRecurring);
          cmd.AddParameterWithValue("@IsNow", newMasterJob.IsNow);
          cmd.AddParameterWithValue("@IsLocalTime", newMasterJob.IsLocalTime);

          // A job without a RecurringJobGuid gets a database null in RecurringJobSchedule_Guid.
          if (newMasterJob.RecurringJobGuid != null)
          {
            cmd.AddParameterWithValue("@JobScheduleGuid", newMasterJob.RecurringJobGuid);
          }
          else
          {
            cmd.AddParameterWithValue("@JobScheduleGuid", DBNull.Value);
          }

          // The schedule XML is read only for recurring jobs. Other jobs get a null that carries
          // the same binary type the recurring case sends.
          if (newMasterJob.IsRecurring)
          {
            cmd.AddParameterWithValue("@RecurringSchedule", Encoding.Unicode.GetBytes(newMasterJob.RecurringSchedule.OuterXml));
          }
          else
          {
            cmd.AddParameterWithValue("@RecurringSchedule", DbType.Binary, DBNull.Value);
          }

          // WhoGuids and Who are set together. With at least one Guid, the Guids are joined by
          // ';', stored as UTF-16 bytes, and Who goes through PrepareSQL with 255. With a null or
          // empty list, WhoGuids is null and Who is PrepareSQL of an empty string with 0.
          if (newMasterJob.WhoGuids != null
            && newMasterJob.WhoGuids.Count > 0)
          {
            string stringOfGuids = ConcatGuids(newMasterJob.WhoGuids);
            cmd.AddParameterWithValue("@WhoGuids", Encoding.Unicode.GetBytes(stringOfGuids));
            cmd.AddParameterWithValue("@Who", dbClient.PrepareSQL(newMasterJob.Who, 255));
          }
          else
          {
            cmd.AddParameterWithValue("@WhoGuids", DbType.Binary, DBNull.Value);
            cmd.AddParameterWithValue("@Who", dbClient.PrepareSQL(string.Empty, 0));
          }

          cmd.AddParameterWithValue("@IsTeam", newMasterJob.IsTeam);

          cmd.AddParameterWithValue("@IsWOL", newMasterJob.IsWOL);
          cmd.AddParameterWithValue("@ModuleGuid", newMasterJob.ModuleGuid);
          cmd.AddParameterWithValue("@Tasks", tasks);
          // WhoGroup, IsUseCachedJob and IsUseGroupPolicy are written as false, and
          // OriginalDateTime and StartDateTime as Constants.NullDate, for every new row whatever
          // the entity holds.
          cmd.AddParameterWithValue("@WhoGroup", false);
          cmd.AddParameterWithValue("@ModuleName", dbClient.PrepareSQL(newMasterJob.ModuleName, 255));
          cmd.AddParameterWithValue("@Status", (int)newMasterJob.Status);
          cmd.AddParameterWithValue("@IsProject", newMasterJob.IsProject);
          cmd.AddParameterWithValue("@IsUseCachedJob", false);
          cmd.AddParameterWithValue("@IsUseGroupPolicy", false);
          cmd.AddParameterWithValue("@OriginalDateTime", Constants.NullDate);
          cmd.AddParameterWithValue("@SavedDateTime", true);
          cmd.AddParameterWithValue("@StartDateTime", Constants.NullDate);
          cmd.AddParameterWithValue("@Description", DBNull.Value);
          cmd.AddParameterWithValue("@JobInvoker", (int)newMasterJob.JobInvoker);

          // JobInvokerGuid is nullable; its Value is read only in the branch where it is set.
          if (newMasterJob.JobInvokerGuid == null)
          {
            cmd.AddParameterWithValue("@JobInvokerGuid", DBNull.Value);
          }
          else
          {
            cmd.AddParameterWithValue("@JobInvokerGuid", newMasterJob.JobInvokerGuid.Value);
          }

          // An empty JobInvokerInfo is stored as null, the same as a missing one.
          if (!string.IsNullOrEmpty(newMasterJob.JobInvokerInfo))
          {
            cmd.AddParameterWithValue("@JobInvokerInfo", newMasterJob.JobInvokerInfo);
          }
          else
          {
            cmd.AddParameterWithValue("@JobInvokerInfo", DBNull.Value);
          }

          cmd.AddParameterWithValue("@IsRunBook", newMasterJob.IsRunBook);
          cmd.AddParameterWithValue("@IsRunBookJob", newMasterJob.IsRunBookJob);

          // A run book guid is kept only when IsRunBookJob is true and the guid is set. In every
          // other case the entity's RunBookJobGuid is cleared, so after the call it agrees with
          // the stored null.
          if (newMasterJob.IsRunBookJob
            && newMasterJob.RunBookJobGuid != null)
          {
            cmd.AddParameterWithValue("@RunBookJobGuid", newMasterJob.RunBookJobGuid.Value);
          }
          else
          {
            newMasterJob.RunBookJobGuid = null;
            cmd.AddParameterWithValue("@RunBookJobGuid", DBNull.Value);
          }

          if (!newMasterJob.IsRunBook)
          {
            cmd.AddParameterWithValue("@RunBookProperties", DbType.Binary, DBNull.Value);
          }

          cmd.AddParameterWithValue("@Flags", newMasterJob.Flags);
          cmd.AddParameterWithValue("@Timeout", newMasterJob.Timeout);
          cmd.AddParameterWithValue(@"IsScheduledInParallel", newMasterJob.IsScheduledInParallel);

          result = dbClient.TryExecute(cmd, true);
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
    /// Appends each Guid in ToELROVANString form followed by ';', then passes Shorten a length one
    /// less than the string, the length without the last ';'. For two Guids a and b the loop builds
    /// "a;b;" and the result covers "a;b". An empty sequence returns string.Empty.
    /// </summary>
    private static string ConcatGuids(this IEnumerable<Guid> guids)
    {
      var result = string.Empty;

      foreach (Guid guid in guids)
      {
        result += string.Format("{0};", guid.ToELROVANString());
      }

      if (result.Length > 0)
      {
        return result.Shorten(result.Length - 1);
      }

      return string.Empty;
    }

    /// <summary>
    /// Runs dbo.AutomationManager_UpdateMasterJobAgent for the master job. The agent Guid is sent
    /// as UTF-16 bytes of its ToELROVANString text, not as a Guid value. A null dbClient throws
    /// ArgumentNullException before the try, so it reaches the caller.
    /// </summary>
    public static Result TryUpdateAgent(IDbClient dbClient, Guid masterjobId, Guid agentId, string agentName)
    {
      Result result;

      if (dbClient == null)
      {
        throw new ArgumentNullException("dbClient");
      }

      try
      {
        using (IDbCommand cmd = dbClient.GetCommand())
        {
          cmd.CommandType = CommandType.Text;
          cmd.AddParameterWithValue("@MasterJobGuid", masterjobId);
          cmd.AddParameterWithValue("@ModuleGuid", Encoding.Unicode.GetBytes(agentId.ToELROVANString()));
          cmd.AddParameterWithValue("@ModuleName", agentName);
          cmd.CommandText = "dbo.AutomationManager_UpdateMasterJobAgent";
          result = dbClient.TryExecute(cmd, true);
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
    /// Writes fixed values to the row: Status 1 and Active 0. The current status is not checked, so
    /// whatever the row holds is overwritten, and a Guid with no row changes nothing.
    /// </summary>
    public static Result TryActivate(IDbClient dbClient, Guid masterjobId)
    {
      Result result;

      if (dbClient == null)
      {
        throw new ArgumentNullException("dbClient");
      }

      try
      {
        using (IDbCommand cmd = dbClient.GetCommand())
        {
          cmd.CommandText =
@"UPDATE
  [dbo].[tblMasterJob]
SET
  [Status] = @Status,
  [Active] = @Active
WHERE
  [Guid] = @MasterJobGuid";
          cmd.CommandType = CommandType.Text;
          cmd.AddParameterWithValue("@Status", 1);
          cmd.AddParameterWithValue("@MasterJobGuid", masterjobId);
          cmd.AddParameterWithValue("@Active", 0);

          result = dbClient.TryExecute(cmd, true);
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
    /// Sets Active = 1 and Status = finishStatus. With setStartDateTime the same UPDATE also sets
    /// StartDateTime to the database's GETDATE(). The SET fragment begins with a comma so that an
    /// empty string still leaves a valid statement.
    /// </summary>
    public static Result TryFinish(IDbClient dbClient, Guid masterJobId, JobStatusType finishStatus, bool setStartDateTime)
    {
      Result result;

      if (dbClient == null)
      {
        throw new ArgumentNullException("dbClient");
      }

      try
      {
        using (IDbCommand cmd = dbClient.GetCommand())
        {
          string sqlSetStartDateTime = setStartDateTime ? ", [StartDateTime] = GETDATE()" : string.Empty;

          string SQL = string.Format(
@"UPDATE
  [dbo].[tblMasterJob]
SET
  [Active] = 1,
  [Status] = @Status
  {0}
WHERE
  [Guid] = @MasterJobGuid", sqlSetStartDateTime);

          cmd.CommandText = SQL;
          cmd.CommandType = CommandType.Text;

          cmd.AddParameterWithValue("@MasterJobGuid", masterJobId);
          cmd.AddParameterWithValue("@Status", (int)finishStatus);

          result = dbClient.TryExecute(cmd, true);
        }

        // The project removal runs only after a successful update. Its own outcome is not folded
        // into result, so the UPDATE's result is returned unless the removal throws.
        if (result)
        {
          // If there's a project associated with the master job delete it
          ProjectModulesDataAccess.TryDeleteTemporaryProject(dbClient, masterJobId);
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
    /// Sets Active = 1 and Status = 2. When currentStatus is not the enum default, the row changes
    /// only if its Status still equals currentStatus, so a status that has already moved on is not
    /// overwritten. Passing the default drops that condition.
    /// </summary>
    public static Result TryAbort(IDbClient dbClient, Guid masterjobId, JobStatusType currentStatus)
    {
      Result result;

      if (dbClient == null)
      {
        throw new ArgumentNullException("dbClient");
      }

      try
      {
        using (IDbCommand cmd = dbClient.GetCommand())
        {
          string extraWhereClause = string.Empty;

          if (currentStatus != default(JobStatusType))
          {
            extraWhereClause = @" AND [Status] = @CurrentStatus";
          }

          string SQL = string.Format(
@"UPDATE
  [dbo].[tblMasterJob]
SET
  [Active] = 1,
  [Status] = @NewStatus
WHERE
  [Guid] = @MasterjobGuid {0}", extraWhereClause);

          cmd.CommandType = CommandType.Text;

          // @CurrentStatus is always bound, even when the WHERE text does not use it.
          cmd.AddParameterWithValue("@CurrentStatus", (int)currentStatus);
          cmd.AddParameterWithValue("@MasterjobGuid", masterjobId);
          cmd.AddParameterWithValue("@NewStatus", 2);

          cmd.CommandText = SQL;

          result = dbClient.TryExecute(cmd, true);
        }
      }
      catch (Exception ex)
      {
        result = new FailedResult(ex);
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    #endregion
  }
}
