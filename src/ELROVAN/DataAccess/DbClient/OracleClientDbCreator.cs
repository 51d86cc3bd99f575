/*
 * Sets up an Oracle user account with a default tablespace named after the database name,
 * reporting each step through the progress callback. OracleShouldCreateTablespace decides whether
 * the tablespace must be created or must already exist. TryCreateDatabase checks the tablespace
 * and the login, creates the login, optionally creates the tablespace (filling in a default
 * datafile path when none is given), and then makes it the login's default tablespace. Any failed
 * step returns at once without undoing earlier steps. Exceptions are turned into a FailedResult
 * after being passed to ExceptionHandler.
 */
using System;
using System.IO;
using System.Security;
using GalvoMex;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbClient {
  internal class OracleClientDbCreator : DbCreator {
    protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties,
      ReportProgress progressCallBack) {
      var typedDbClient = dbClient as OracleClient;
      if (typedDbClient == null) throw new ArgumentException(nameof(dbClient));
      if (createDbProperties.LoginInformation.UseWindowsAuthentication)
        throw new NotSupportedException(nameof(ConnectionSettings.UseWindowsAuthentication));

      const int DoneProgress = 100;
      // Five steps of 20 reach 100 when the tablespace is created; when it is skipped, four steps
      // reach 80, so the final report at 243 sets 100 either way.
      const int DoneSubProgress = 20;

      var result = Result.OKResult;

      var curProgress = 0;

      bool tablespaceExists = false;
      bool loginNameExists = false;
      string defaultDataLocation;
      try {
        var subProgress = new DbProgessInfo(Properties.Resources.CheckDatabaseName);
        progressCallBack(curProgress, subProgress);
        result = typedDbClient.TryDatabaseNameExists(createDbProperties.DatabaseName, out tablespaceExists);
        // Only mismatches fail. With the flag on, an existing tablespace fails; with the flag off,
        // a missing one fails. With the flag off and the tablespace present, the check passes and
        // the existing tablespace is reused.
        if (result && tablespaceExists &&
            createDbProperties.DatafileInformation.OracleShouldCreateTablespace)
          result = new FailedResult(Properties.Resources.TablespaceNameAlreadyExists,
            createDbProperties.DatabaseName);
        else if (result && !tablespaceExists && !createDbProperties.DatafileInformation.OracleShouldCreateTablespace)
          result = new FailedResult(Properties.Resources.TablespaceNameDoesNotExist,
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

        // The login is created before the tablespace, so a tablespace failure leaves the new login
        // in place.
        subProgress = new DbProgessInfo(Properties.Resources.CreateLogin);
        progressCallBack(curProgress, subProgress);
        result = TryCreateLoginAccount(typedDbClient, createDbProperties.LoginInformation.UserName,
          createDbProperties.LoginInformation.Password);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        if (createDbProperties.DatafileInformation.OracleShouldCreateTablespace) {
          // With no path given, the server's default data location is combined with a file name
          // built from the database name. The path is stored back in DatafileInformation, where
          // TryCreateTableSpace reads it.
          if (string.IsNullOrEmpty(createDbProperties.DatafileInformation.FilePath)) {
            result = typedDbClient.TryGetDefaultDataLocation(out defaultDataLocation);
            // This failure returns before any progress is reported for the step, since its
            // sub-progress object is not created yet.
            if (!result) return result;
            createDbProperties.DatafileInformation.FilePath = Path.Combine(defaultDataLocation,
              string.Format(Resources.OracleClientDbCreatorDefaultPathFileDataFile, createDbProperties.DatabaseName));
          }
          subProgress = new DbProgessInfo(Properties.Resources.CreateDatabase);
          progressCallBack(curProgress, subProgress);
          result = TryCreateTableSpace(typedDbClient, createDbProperties);
          subProgress.Result = result;
          curProgress += DoneSubProgress;
          progressCallBack(curProgress, subProgress);
          if (!result) return result;
        }

        subProgress = new DbProgessInfo(Properties.Resources.SetDefaultDatabaseForLogin);
        progressCallBack(curProgress, subProgress);
        result = TrySetDefaultTablespaceForLogin(typedDbClient, createDbProperties.LoginInformation.UserName,
          createDbProperties.DatabaseName);
        subProgress.Result = result;
        curProgress += DoneSubProgress;
        progressCallBack(curProgress, subProgress);
        if (!result) return result;

        progressCallBack(DoneProgress, subProgress);
        result = Result.OKResult;
      }
      catch (Exception error) {
        // Exceptions from any step or from the callback end the sequence here.
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private Result TryCreateTableSpace(IDbClient dbClient, CreateDbProperties createDbProperties) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          var commandTextFormat = Resources.OracleClientDbCreator_TryCreateTableSpaceCmdFormat;
          var tableSpaceName = createDbProperties.DatabaseName;
          var datafilePath = createDbProperties.DatafileInformation.FilePath;
          // AutoGrowSize and MaxDatabaseSize are cast to int and fill slots 2 and 3, after the
          // tablespace name and datafile path.
          var tableSpaceSize = (int)createDbProperties.DatafileInformation.AutoGrowSize;
          var tableSpaceMaxSize = (int)createDbProperties.MaxDatabaseSize;
          command.CommandText = string.Format(commandTextFormat, tableSpaceName, datafilePath, tableSpaceSize, tableSpaceMaxSize);
          result = dbClient.TryExecute(command, true);
        }
      }
      catch (Exception error) {
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private Result TryCreateLoginAccount(IDbClient dbClient, string dbUserName, SecureString dbPassword) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          // The user name fills slot 0 and the plain-text password from ToNormalString fills slot
          // 1.
          command.CommandText = string.Format(Resources.OracleClientDbCreator_TryAddLoginAccountCmdFormat,
            dbUserName, dbPassword.ToNormalString());
          result = dbClient.TryExecute(command, true);
        }
      }
      catch (Exception error) {
        result = new FailedResult(error);
        ExceptionHandler.HandleException(error);
      }
      return result;
    }

    private Result TrySetDefaultTablespaceForLogin(IDbClient dbClient, string dbUserName, string defaultTablespaceName) {
      Result result;
      try {
        using (var command = dbClient.GetCommand()) {
          // The login name and tablespace name fill the first command. The second command, which
          // takes only the login name, runs only if the first succeeded. Either failure becomes
          // the returned result.
          command.CommandText = string.Format(Resources.OracleClientDbCreator_SetDbOwnerTablespace, dbUserName, defaultTablespaceName);
          result = dbClient.TryExecute(command, true);
        }
        if (result) {
          using (var command = dbClient.GetCommand()) {
            command.CommandText = string.Format(Resources.OracleClientDbCreator_SetDbOwnerTablespace2, dbUserName);
            result = dbClient.TryExecute(command, true);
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
