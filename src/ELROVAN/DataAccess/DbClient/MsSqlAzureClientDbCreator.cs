/*
 * Creates a SQL Azure database and a SQL login that owns it, reporting progress to a callback
 * along the way. TryCreateDatabase runs six steps in a fixed order: check the database name, check
 * the login name, create the database, create the login, open a second client on the new database,
 * and make the login an owner there. After each step it reports that step's Result, and the first
 * failure ends the run. Names and the password are escaped and formatted into SQL templates held
 * in resources.
 */
namespace ELROVAN.DataAccess.DbClient
{
    using GalvoMex;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security;

    /// <summary>
    /// This class is a specialized implementation of DB Creator for MS SQL Azure Database
    /// </summary>
    class MsSqlAzureClientDbCreator : DbCreator
    {
        /// <summary>
        /// Past the argument checks, failures come back as a Result rather than an exception.
        /// Progress rises by 16 for each finished step, so six successes reach 96 before the final
        /// report of 100.
        /// </summary>
        protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack)
        {
            Boolean exists;
            MsSqlAzureClient newClient = null;
            MsSqlAzureClient msSqlClient = dbClient as MsSqlAzureClient;

            // Only a MsSqlAzureClient is accepted, because the steps call its
            // TryDatabaseNameExists and TryLoginAccountExists.
            if (msSqlClient == null)
            {
                throw new ArgumentException(Properties.Resources.InvalidDbClientType, "dbClient");
            }
            else if (createDbProperties.LoginInformation.UseWindowsAuthentication)
            {
                // Logins that use Windows authentication are rejected, because the steps below
                // create a SQL login from a user name and password.
                throw new NotSupportedException(Properties.Resources.OnlyWindowsAuthenticationIsSupported);
            }

            Result result = null;
            Int32 progress = 0;

            try
            {
                DbProgessInfo progressInfo = new DbProgessInfo(Properties.Resources.CheckDatabaseName);
                progressCallBack(progress, progressInfo);

                // Result converts to true on success. An existing name counts as a failure only
                // when the lookup itself succeeded; a failed lookup is returned as it is.
                result = msSqlClient.TryDatabaseNameExists(createDbProperties.DatabaseName, out exists);
                if (result && exists)
                {
                    result = new FailedResult(Properties.Resources.DatabaseNameAlreadyExists, createDbProperties.DatabaseName);
                }

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                progressInfo = new DbProgessInfo(Properties.Resources.CheckLoginName);
                progressCallBack(progress, progressInfo);
                result = msSqlClient.TryLoginAccountExists(createDbProperties.LoginInformation.UserName, out exists);
                if (result && exists)
                {
                    result = new FailedResult(Properties.Resources.LoginNameAlreadyExists, createDbProperties.LoginInformation.UserName);
                }

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                progressInfo = new DbProgessInfo(Properties.Resources.CreateDatabase);
                progressCallBack(progress, progressInfo);
                // The database is created through the caller's client, before the login that will
                // own it exists.
                result = TryCreatePhysicalDatabase(msSqlClient, createDbProperties);

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                progressInfo = new DbProgessInfo(Properties.Resources.CreateLogin);
                progressCallBack(progress, progressInfo);
                result = TryCreateLoginAccount(msSqlClient, createDbProperties.LoginInformation.UserName, createDbProperties.LoginInformation.Password);

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                progressInfo = new DbProgessInfo(Properties.Resources.ChangeDatabaseContext);

                // The owner role has to be granted inside the new database, so a second client is
                // built from a copy of the current settings with only DatabaseName replaced. The
                // caller's client is left unchanged.
                newClient = new MsSqlAzureClient(
                    new DbConnectionSettings(msSqlClient.ConnectionSettings) { DatabaseName = createDbProperties.DatabaseName });

                result = newClient.TryConnect();

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                progressInfo = new DbProgessInfo(Properties.Resources.ChangeDatabaseOwner);
                result = TrySetCurrentDatabaseOwnerForLogin(newClient, createDbProperties.LoginInformation.UserName);

                progressInfo.Result = result;
                progress += 16;
                progressCallBack(progress, progressInfo);

                if (!result)
                {
                    return result;
                }

                // Reports completion with the last step's info, raising progress from 96 to 100.
                progressCallBack(100, progressInfo);
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a FailedResult and passed to ExceptionHandler
                // instead of propagating.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Only the client created here is disposed; dbClient belongs to the caller.
                if (newClient != null)
                {
                    newClient.Dispose();
                }
            }

            return result;
        }

        private Result TryCreatePhysicalDatabase(IDbClient dbClient, CreateDbProperties createDbProperties)
        {
            Result result;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // Converted to Int32 so the size appears in the SQL text as a whole number of
                    // megabytes.
                    Int32 maxSizeInMB = (Int32)createDbProperties.MaxDatabaseSize;

                    dbCommand.CommandText = String.Format(Properties.Resources.msSqlCreateDatabaseCommand_02,
                        EscapeIdentifier(createDbProperties.DatabaseName), maxSizeInMB);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private Result TryCreateLoginAccount(IDbClient dbClient, String loginName, SecureString password)
        {
            Result result;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // The password becomes a plain string only to build the command. Doubling
                    // single quotes lets it sit inside a T-SQL string literal, e.g. it's becomes
                    // it''s.
                    String plainPassword = password.ToNormalString();
                    String escapedPassword = plainPassword == null ? null : plainPassword.Replace("'", "''");

                    dbCommand.CommandText = String.Format(Properties.Resources.msSqlCreateLoginCommand_03,
                        EscapeIdentifier(loginName), escapedPassword);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private Result TrySetCurrentDatabaseOwnerForLogin(IDbClient dbClient, String loginName)
        {
            Result result;

            try
            {
                using (IDbCommand sspAddRoleMemberCommand = dbClient.GetCommand())
                {
                    sspAddRoleMemberCommand.CommandText = String.Format(Properties.Resources.msSqlSpAddRoleMemberCommand,
                        EscapeIdentifier(loginName), loginName.Replace("'", "''"));

                    result = dbClient.TryExecute(sspAddRoleMemberCommand, true);
                }

                // The deny-permissions command runs only if the role membership succeeded, and its
                // Result then becomes the method's result.
                if (result)
                {
                    using (IDbCommand allowUserOnlyCommand = dbClient.GetCommand())
                    {
                        allowUserOnlyCommand.CommandText = String.Format(Properties.Resources.msSqlDenyLowPermissionsCommand,
                            EscapeIdentifier(loginName));

                        result = dbClient.TryExecute(allowUserOnlyCommand, true);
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

        /// <summary>
        /// Doubles each ']' so a name can sit inside a bracket-delimited T-SQL identifier, e.g. a]b
        /// becomes a]]b. Null passes through as null.
        /// </summary>
        private static String EscapeIdentifier(String name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }
    }
}
