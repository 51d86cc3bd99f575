/*
 * Creates a SQL Server database together with its owning login, working through a client that must
 * be an MsSqlClient. TryCreateDatabase runs the steps in a fixed order: check the name, check or
 * create the login, resolve the file paths, create the files, adjust the collation and options,
 * set the login's default database, then reconnect to the new database to change its owner. After
 * each step it reports progress through the callback, and it stops at the first failed Result. The
 * private helpers each build one T-SQL statement by string interpolation and run it through
 * TryExecute. Names are escaped for bracket-quoting and text values for single-quote literals.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using GalvoMex;
using ELROVAN.DataAccess.Properties;



namespace ELROVAN.DataAccess.DbClient
{
	internal class MsSqlClientDbCreator : DbCreator
	{
		/// <summary>
		/// The cast check sits outside the try block, so a wrong client type reaches the caller as
		/// an ArgumentException. Every later failure, including exceptions, comes back as a
		/// FailedResult. Progress rises by 11 per step and ends at 100. With a new login it reads
		/// 11, 22, 33, 44, 55, 66, 77, 88, 99. With an existing login it reads 11, 22, 33, 44, 55,
		/// 77, 88, 99.
		/// </summary>
		protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack)
		{
			MsSqlClient msSqlClient;
			msSqlClient = dbClient as MsSqlClient ?? throw new ArgumentException(Resources.InvalidDbClientType, "dbClient");
			MsSqlClient newDatabaseClient = null;
			Result result = default;
			int progress = 0;
			try
			{
				bool databaseExists;
				var dbProgessInfo = new DbProgessInfo(Resources.CheckDatabaseName);
				progressCallBack(progress, dbProgessInfo);
				// Result converts to bool here. A successful lookup that finds the name is turned
				// into a failure so that an existing database is never overwritten.
				result = msSqlClient.TryDatabaseNameExists(createDbProperties.DatabaseName, out databaseExists);
				if (result && databaseExists)
				{
					result = new FailedResult(Resources.DatabaseNameAlreadyExists, createDbProperties.DatabaseName);
				}
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.CheckLoginName);
				progressCallBack(progress, dbProgessInfo);
				bool loginExists;
				// An existing SQL login is rejected, but an existing Windows login is reused. In
				// that case loginExists stays true and the login-creation and default-database
				// steps are skipped.
				if (!createDbProperties.LoginInformation.UseWindowsAuthentication)
				{
					result = msSqlClient.TryLoginAccountExists(createDbProperties.LoginInformation.UserName, out loginExists);
					if (result && loginExists)
					{
						result = new FailedResult(Resources.LoginNameAlreadyExists, createDbProperties.LoginInformation.UserName);
					}
				}
				else
				{
					result = msSqlClient.TryLoginAccountExists(createDbProperties.LoginInformation.WindowsAccount, out loginExists);
				}
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				if (!loginExists)
				{
					dbProgessInfo = new DbProgessInfo(Resources.CreateLogin);
					progressCallBack(progress, dbProgessInfo);
					if (!createDbProperties.LoginInformation.UseWindowsAuthentication)
					{
						result = TryCreateLoginAccount(msSqlClient, createDbProperties.LoginInformation.UserName, createDbProperties.LoginInformation.Password);
					}
					else
					{
						result = TryCreateWindowsLoginAccount(msSqlClient, createDbProperties.LoginInformation.WindowsAccount);
					}
					dbProgessInfo.Result = result;
					progress += 11;
					progressCallBack(progress, dbProgessInfo);
					if (!result)
					{
						return result;
					}
				}

				// The default file locations are written back into the caller's
				// createDbProperties. For a database named Sales, the file becomes Sales.mdf in
				// the server's default data folder.
				if (string.IsNullOrEmpty(createDbProperties.DatafileInformation.FilePath))
				{
					result = msSqlClient.TryGetDefaultDataLocation(out string filePath);
					if (!result)
					{
						return result;
					}
					createDbProperties.DatafileInformation.FilePath = Path.Combine(filePath, $"{createDbProperties.DatabaseName}.mdf");
				}

				// This follows the same rule for the log file, so Sales gives Sales_log.ldf in the
				// default log folder.
				if (string.IsNullOrEmpty(createDbProperties.LogfileInformation.FilePath))
				{
					result = msSqlClient.TryGetDefaultTransactionLogLocation(out string filePath2);
					if (!result)
					{
						return result;
					}
					createDbProperties.LogfileInformation.FilePath = Path.Combine(filePath2, $"{createDbProperties.DatabaseName}_log.ldf");
				}

				dbProgessInfo = new DbProgessInfo(Resources.CreateDatabase);
				progressCallBack(progress, dbProgessInfo);
				result = TryCreatePhysicalDatabase(msSqlClient, createDbProperties);
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.SetDatabaseCollation);
				result = TryEnsureProperCollation(msSqlClient, createDbProperties.DatabaseName);
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.SetDatabaseOptions);
				result = TrySetRecoveryOptions(msSqlClient, createDbProperties.DatabaseName);
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				// This runs only for a login created above, so an existing login keeps its own
				// default database.
				if (!loginExists)
				{
					dbProgessInfo = new DbProgessInfo(Resources.SetDefaultDatabaseForLogin);
					progressCallBack(progress, dbProgessInfo);
					// The value held here is the login name, either the Windows account or the SQL
					// user name, and it goes in as the login argument.
					string defaultDatabaseName = createDbProperties.LoginInformation.UseWindowsAuthentication ? createDbProperties.LoginInformation.WindowsAccount : createDbProperties.LoginInformation.UserName;
					result = TrySetDefaultDatabaseForLogin(msSqlClient, defaultDatabaseName, createDbProperties.DatabaseName);
					dbProgessInfo.Result = result;
					progress += 11;
					progressCallBack(progress, dbProgessInfo);
					if (!result)
					{
						return result;
					}
				}
				else
				{
					// This adds 22 to cover this step and the create-login step, both skipped when
					// the login already existed, so the later totals line up with the new-login
					// path.
					progress += 22;
				}
				dbProgessInfo = new DbProgessInfo(Resources.ChangeDatabaseContext);
				// The owner change acts on the current database, so a second client is opened with
				// copied connection settings pointing at the new database. The finally block
				// disposes it.
				newDatabaseClient = new MsSqlClient(new DbConnectionSettings(msSqlClient.ConnectionSettings)
				{
					DatabaseName = createDbProperties.DatabaseName
				}, null, null, Guid.Empty);
				result = newDatabaseClient.TryConnect();
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}

				dbProgessInfo = new DbProgessInfo(Resources.ChangeDatabaseOwner);
				result = createDbProperties.LoginInformation.UseWindowsAuthentication ? TrySetCurrentDatabaseOwnerForWindowsAccount(newDatabaseClient, createDbProperties.LoginInformation.WindowsAccount) : TrySetCurrentDatabaseOwner(newDatabaseClient, createDbProperties.LoginInformation.UserName);
				dbProgessInfo.Result = result;
				progress += 11;
				progressCallBack(progress, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				// The last step's info object is reused so the final report at 100 carries the
				// owner-change result.
				progressCallBack(100, dbProgessInfo);
				result = Result.OKResult;
			}
			catch (Exception ex)
			{
				// Exceptions are logged through the handler and also returned as a failed Result.
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (newDatabaseClient != null)
				{
					newDatabaseClient.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Issues a single CREATE DATABASE on master with one data file and one log file. Sizes are
		/// in megabytes.
		/// </summary>
		private Result TryCreatePhysicalDatabase(IDbClient dbClient, CreateDbProperties createDbProperties)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				string databaseName = EscapeIdentifier(createDbProperties.DatabaseName);
				// Growth is a percentage or a fixed size: an AutoGrowSize of 10 gives "filegrowth
				// = 10%" for Percentage and "filegrowth = 10MB" otherwise. The logical log name is
				// the database name plus "_log".
				dbCommand.CommandText = $"use [master];\r\ncreate database [{databaseName}] on\r\n(name = \r\n    [{databaseName}],\r\nfilename = '{EscapeLiteral(createDbProperties.DatafileInformation.FilePath)}',\r\nsize = {createDbProperties.DatafileInformation.InitialSize}M,\r\nfilegrowth = {createDbProperties.DatafileInformation.AutoGrowSize}{((createDbProperties.DatafileInformation.AutoGrowType == DatabaseFileGrowType.Percentage) ? "%" : "MB")} ) log on (name=\r\n    [{databaseName}_log],\r\nfilename = '{EscapeLiteral(createDbProperties.LogfileInformation.FilePath)}', size = {createDbProperties.LogfileInformation.InitialSize}M,\r\nfilegrowth = {createDbProperties.LogfileInformation.AutoGrowSize}{((createDbProperties.LogfileInformation.AutoGrowType == DatabaseFileGrowType.Percentage) ? "%" : "MB")});";
				result = dbClient.TryExecute(dbCommand, useTransaction: true);
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		private Result TrySetDefaultDatabaseForLogin(IDbClient dbClient, string loginName, string defaultDatabaseName)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				// sp_defaultdb makes the given database the one this login opens by default.
				dbCommand.CommandText = $"exec sp_defaultdb @loginame = '{EscapeLiteral(loginName)}', @defdb = '{EscapeLiteral(defaultDatabaseName)}';";
				result = dbClient.TryExecute(dbCommand, useTransaction: true);
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		/// <summary>
		/// Makes the Windows account the owner of the database this client is connected to.
		/// </summary>
		private Result TrySetCurrentDatabaseOwnerForWindowsAccount(IDbClient dbClient, string loginName)
		{
			Result result;
			try
			{
				result = dbClient.TryGetServerVersion(out string serverVersion);
				if (result)
				{
					// The version string is split into at most three parts and padded to three.
					// For example, "15.0" becomes "15", "0" and null, so only the major number is
					// read.
					string[] versionParts = serverVersion.Split(new char[1]
					{
						'.'
					}, 3);
					Array.Resize(ref versionParts, 3);
					using (IDbCommand dbCommand = dbClient.GetCommand())
					{
						// A major version of 9 or above passes the login positionally, and lower
						// versions pass it as the named @loginame argument. A non-numeric major
						// part makes int.Parse throw, which the catch turns into a failed Result.
						if (int.Parse(versionParts[0]) >= 9)
						{
							dbCommand.CommandText = $"exec sp_changedbowner '{EscapeLiteral(loginName)}'";
						}
						else
						{
							dbCommand.CommandText = $"exec sp_changedbowner @loginame = '{EscapeLiteral(loginName)}'";
						}
						result = dbClient.TryExecute(dbCommand, useTransaction: true);
					}
					// If the owner change fails, the account is added as a database user mapped to
					// its login with dbo as default schema, and that outcome becomes the result.
					if (!result)
					{
						using IDbCommand createUserCommand = dbClient.GetCommand();
						createUserCommand.CommandText = $"create user [{EscapeIdentifier(loginName)}] for login [{EscapeIdentifier(loginName)}] with default_schema = [dbo];";
						result = dbClient.TryExecute(createUserCommand, useTransaction: true);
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

		private Result TrySetCurrentDatabaseOwner(IDbClient dbClient, string loginName)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				dbCommand.CommandText = $"exec sp_changedbowner @loginame = '{EscapeLiteral(loginName)}'";
				result = dbClient.TryExecute(dbCommand, useTransaction: true);
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		/// <summary>
		/// First sets the simple recovery model. The version is parsed the same way as in the owner
		/// helper, and its major part is only read when that statement fails.
		/// </summary>
		private Result TrySetRecoveryOptions(IDbClient dbClient, string dbName)
		{
			Result result;
			try
			{
				result = dbClient.TryGetServerVersion(out string serverVersion);
				if (result)
				{
					string[] versionParts = serverVersion.Split(new char[1]
					{
						'.'
					}, 3);
					Array.Resize(ref versionParts, 3);
					using (IDbCommand dbCommand = dbClient.GetCommand())
					{
						dbCommand.CommandText = $"alter database [{EscapeIdentifier(dbName)}] set recovery simple";
						result = dbClient.TryExecute(dbCommand, useTransaction: true);
					}
					if (!result && int.Parse(versionParts[0]) >= 11)
					{
						using IDbCommand autoCloseCommand = dbClient.GetCommand();
						autoCloseCommand.CommandText = $"alter database [{EscapeIdentifier(dbName)}] set auto_close off";
						result = dbClient.TryExecute(autoCloseCommand, useTransaction: true);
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
		/// Reads the new database's collation from sys.databases. A NULL value falls back to the
		/// default collation from the resources.
		/// </summary>
		private Result TryEnsureProperCollation(IDbClient dbClient, string dbName)
		{
			Result result;
			IDataReader dataReader = null;
			try
			{
				string collation = string.Empty;
				using (IDbCommand dbCommand = dbClient.GetCommand())
				{
					dbCommand.CommandText = $"select [collation_name] from sys.databases where [name]='{EscapeLiteral(dbName)}'";
					result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
					if (result)
					{
						if (dataReader.Read())
						{
							collation = dataReader.GetString("collation_name", null) ?? Resources.DefaultDatabaseCollation;
						}
						// The reader is closed before the ALTER runs on the same client. The
						// finally block also closes it, which covers an exception thrown mid-read.
						dbClient.CloseReader(ref dataReader);
					}
				}
				// If the name query fails or finds no row, collation stays empty and no change is
				// made. Otherwise each "SQL_" is replaced regardless of case, so "SQL_X" becomes
				// "CI_X", and that name is applied.
				if (result && collation.Contains("SQL_", StringComparison.InvariantCultureIgnoreCase))
				{
					collation = collation.Replace("SQL_", "CI_", StringComparison.InvariantCultureIgnoreCase);
					using IDbCommand collateCommand = dbClient.GetCommand();
					collateCommand.CommandText = $"ALTER DATABASE [{EscapeIdentifier(dbName)}] COLLATE {collation};";
					result = dbClient.TryExecute(collateCommand, useTransaction: true);
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				dbClient.CloseReader(ref dataReader);
			}
			return result;
		}

		/// <summary>
		/// The SecureString is turned into plain text to embed it in the statement. check_policy =
		/// off stops SQL Server from applying the password policy to this login.
		/// </summary>
		private Result TryCreateLoginAccount(IDbClient dbClient, string loginName, System.Security.SecureString password)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				dbCommand.CommandText = $"create login [{EscapeIdentifier(loginName)}] with password = '{EscapeLiteral(password.ToNormalString())}', check_policy = off;";
				result = dbClient.TryExecute(dbCommand, useTransaction: true);
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		private Result TryCreateWindowsLoginAccount(IDbClient dbClient, string windowsAccount)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				// "from windows" ties the login to the Windows account, so no password is
				// involved.
				dbCommand.CommandText = $"create login [{EscapeIdentifier(windowsAccount)}] from windows;";
				result = dbClient.TryExecute(dbCommand, useTransaction: true);
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			return result;
		}

		/// <summary>
		/// Doubles each closing bracket so a name stays inside [...]. For example, a]b becomes
		/// a]]b. Null passes through as null.
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			return name?.Replace("]", "]]");
		}

		/// <summary>
		/// Doubles each single quote for use inside '...'. For example, O'Neil becomes O''Neil.
		/// Null passes through as null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value?.Replace("'", "''");
		}


	}
}
