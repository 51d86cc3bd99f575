/*
 * Creates a new MySQL database and a login that owns it, as a fixed sequence of steps reported
 * through the progress callback. TryCreateDatabase first checks that the database name and login
 * name are free, then calls the private helpers to create the database, create the login and grant
 * it ownership, and finally opens a second connection to the new database to show it is reachable.
 * Any failed step returns its result at once, and steps already done are not undone. Each helper
 * fills a resource format string, runs it through the IDbClient, and turns exceptions into a
 * FailedResult after passing them to ExceptionHandler.
 */
using System;
using GalvoMex;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbClient {
  internal class MySqlClientDbCreator : DbCreator {
    protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties,
      ReportProgress progressCallBack) {
      // The cast requires a MySqlClient because the existence checks are called on that type; any
      // other client is rejected before progress is first reported.
      var typedDbClient = dbClient as MySqlClient;
      if (typedDbClient == null) throw new ArgumentException(nameof(dbClient));
      // Only user name and password logins are created, so Windows authentication is refused
      // before any work starts.
      if (createDbProperties.LoginInformation.UseWindowsAuthentication)
        throw new NotSupportedException(nameof(ConnectionSettings.UseWindowsAuthentication));

      const int DoneProgress = 100;
      // Six steps of 16 each reach 96, so the final report at 82 jumps straight to 100.
      const int DoneSubProgress = 16;

      var result = Result.OKResult;
      var curProgress = 0;
      var dbNameExists = false;
      var loginNameExists = false;
      try {
        var subProgress = new DbProgessInfo(Properties.Resources.CheckDatabaseName);
        // Each step is reported twice: before it runs, with progress so far and no Result, then
        // after, with its Result set and progress advanced by one step.
        progressCallBack(curProgress, subProgress);
        result = typedDbClient.TryDatabaseNameExists(createDbProperties.DatabaseName, out dbNameExists);
        // The check call can succeed while finding the name taken; that case is turned into a
        // failure carrying the name.
        if (result && dbNameExists) result = new FailedResult(Properties.Resources.DatabaseNameAlreadyExists,
          createDbProperties.DatabaseName);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        subProgress = new DbProgessInfo(Properties.Resources.CheckLoginName);
        progressCallBack(curProgress, subProgress);
        result = typedDbClient.TryLoginAccountExists(createDbProperties.LoginInformation.UserName, out loginNameExists);
        if (result && loginNameExists)
          result = new FailedResult(Properties.Resources.LoginNameAlreadyExists,
            createDbProperties.LoginInformation.UserName);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        subProgress = new DbProgessInfo(Properties.Resources.CreateDatabase);
        progressCallBack(curProgress, subProgress);
        result = TryCreatePhysicalDatabase(typedDbClient, createDbProperties);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        subProgress = new DbProgessInfo(Properties.Resources.CreateLogin);
        progressCallBack(curProgress, subProgress);
        result = TryCreateLoginAccount(typedDbClient, createDbProperties.LoginInformation.UserName,
          createDbProperties.LoginInformation.Password);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        subProgress = new DbProgessInfo(Properties.Resources.ChangeDatabaseOwner);
        progressCallBack(curProgress, subProgress);
        result = TrySetDatabaseOwner(typedDbClient, createDbProperties.LoginInformation.UserName,
          createDbProperties.DatabaseName);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        subProgress = new DbProgessInfo(Properties.Resources.ChangeDatabaseContext);
        // The second client copies the current connection settings with only DatabaseName changed
        // and is disposed right after connecting. A failed connect fails the whole call even
        // though the database and login already exist.
        using (var otherDbClient = new MySqlClient(
          new DbConnectionSettings(typedDbClient.ConnectionSettings) {
            DatabaseName = createDbProperties.DatabaseName
          }, null, null, Guid.Empty)) {
          result = otherDbClient.TryConnect();
        }
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        // The last sub-progress object is reported again, now at 100.
        progressCallBack(DoneProgress, subProgress);
        result = Result.OKResult;
      }
      catch (Exception error) {
        // Exceptions thrown by a step or by the callback end the sequence here.
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private Result TryCreatePhysicalDatabase(IDbClient dbClient, CreateDbProperties createDbProperties) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          // The database name fills the format's first slot; every helper passes true as the
          // second TryExecute argument.
          command.CommandText = string.Format(Resources.MySqlClientDbCreator_TryCreatePhysicalDatabase,
            createDbProperties.DatabaseName);
          result = dbClient.TryExecute(command, true);
        }
      }
      catch (Exception error) {
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private Result TryCreateLoginAccount(IDbClient dbClient, string dbUserName, System.Security.SecureString dbPassword) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          // The user name and the plain-text password from ToNormalString are both escaped before
          // filling the format's two slots.
          command.CommandText = string.Format(Resources.MySqlClientDbCreator_TryAddLoginAccountCmdFormat,
            EscapeSqlLiteral(dbUserName), EscapeSqlLiteral(dbPassword.ToNormalString()));
          result = dbClient.TryExecute(command, true);
        }
      }
      catch (Exception error) {
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private static string EscapeSqlLiteral(string value) {
      // Backslashes are doubled first, so the backslashes added before quotes are not doubled
      // again: O'Neil becomes O\'Neil and a\b becomes a\\b. A null value gives null.
      return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
    }

    private Result TrySetDatabaseOwner(IDbClient dbClient, string dbUserName, string dbName) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          command.CommandText = string.Format(Resources.MySqlClientDbCreator_TrySetDbOwnerCmdFormat, dbName, EscapeSqlLiteral(dbUserName));
          result = dbClient.TryExecute(command, true);
        }
        // Each later command runs only if the one before it succeeded.
        if (result)
          using (var command = dbClient.GetCommand()) {
            command.CommandText = string.Format(Resources.MySqlClientDbCreator_TrySetDbOwnerCmdFormat2, EscapeSqlLiteral(dbUserName));
            result = dbClient.TryExecute(command, true);
          }
        if (result) {
          using (var command = dbClient.GetCommand()) {
            command.CommandText = string.Format(Resources.MySqlClientDbCreator_TrySetDbOwnerCmdFormat3);
            // This result is not assigned, so the returned result reflects only the first two
            // commands.
            dbClient.TryExecute(command, true);
          }
        }
      }
      catch (Exception error) {
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }
  }
}
