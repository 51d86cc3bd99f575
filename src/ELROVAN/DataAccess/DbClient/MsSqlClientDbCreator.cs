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
		protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack)
		{
			MsSqlClient msSqlClient;
			msSqlClient = dbClient as MsSqlClient ?? throw new ArgumentException(Resources.InvalidDbClientType, "dbClient");
			MsSqlClient msSqlClient2 = null;
			Result result = default;
			int num = 0;
			try
			{
				bool flag;
				var dbProgessInfo = new DbProgessInfo(Resources.CheckDatabaseName);
				progressCallBack(num, dbProgessInfo);
				result = msSqlClient.TryDatabaseNameExists(createDbProperties.DatabaseName, out flag);
				if (result && flag)
				{
					result = new FailedResult(Resources.DatabaseNameAlreadyExists, createDbProperties.DatabaseName);
				}
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.CheckLoginName);
				progressCallBack(num, dbProgessInfo);
				bool flag2;
				if (!createDbProperties.LoginInformation.UseWindowsAuthentication)
				{
					result = msSqlClient.TryLoginAccountExists(createDbProperties.LoginInformation.UserName, out flag2);
					if (result && flag2)
					{
						result = new FailedResult(Resources.LoginNameAlreadyExists, createDbProperties.LoginInformation.UserName);
					}
				}
				else
				{
					result = msSqlClient.TryLoginAccountExists(createDbProperties.LoginInformation.WindowsAccount, out flag2);
				}
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				if (!flag2)
				{
					dbProgessInfo = new DbProgessInfo(Resources.CreateLogin);
					progressCallBack(num, dbProgessInfo);
					if (!createDbProperties.LoginInformation.UseWindowsAuthentication)
					{
						result = TryCreateLoginAccount(msSqlClient, createDbProperties.LoginInformation.UserName, createDbProperties.LoginInformation.Password);
					}
					else
					{
						result = TryCreateWindowsLoginAccount(msSqlClient, createDbProperties.LoginInformation.WindowsAccount);
					}
					dbProgessInfo.Result = result;
					num += 11;
					progressCallBack(num, dbProgessInfo);
					if (!result)
					{
						return result;
					}
				}

				if (string.IsNullOrEmpty(createDbProperties.DatafileInformation.FilePath))
				{
					result = msSqlClient.TryGetDefaultDataLocation(out string filePath);
					if (!result)
					{
						return result;
					}
					createDbProperties.DatafileInformation.FilePath = Path.Combine(filePath, $"{createDbProperties.DatabaseName}.mdf");
				}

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
				progressCallBack(num, dbProgessInfo);
				result = TryCreatePhysicalDatabase(msSqlClient, createDbProperties);
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.SetDatabaseCollation);
				result = TryEnsureProperCollation(msSqlClient, createDbProperties.DatabaseName);
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				dbProgessInfo = new DbProgessInfo(Resources.SetDatabaseOptions);
				result = TrySetRecoveryOptions(msSqlClient, createDbProperties.DatabaseName);
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				if (!flag2)
				{
					dbProgessInfo = new DbProgessInfo(Resources.SetDefaultDatabaseForLogin);
					progressCallBack(num, dbProgessInfo);
					string defaultDatabaseName = createDbProperties.LoginInformation.UseWindowsAuthentication ? createDbProperties.LoginInformation.WindowsAccount : createDbProperties.LoginInformation.UserName;
					result = TrySetDefaultDatabaseForLogin(msSqlClient, defaultDatabaseName, createDbProperties.DatabaseName);
					dbProgessInfo.Result = result;
					num += 11;
					progressCallBack(num, dbProgessInfo);
					if (!result)
					{
						return result;
					}
				}
				else
				{
					num += 22;
				}
				dbProgessInfo = new DbProgessInfo(Resources.ChangeDatabaseContext);
				msSqlClient2 = new MsSqlClient(new DbConnectionSettings(msSqlClient.ConnectionSettings)
				{
					DatabaseName = createDbProperties.DatabaseName
				}, null, null, Guid.Empty);
				result = msSqlClient2.TryConnect();
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}

				dbProgessInfo = new DbProgessInfo(Resources.ChangeDatabaseOwner);
				result = createDbProperties.LoginInformation.UseWindowsAuthentication ? TrySetCurrentDatabaseOwnerForWindowsAccount(msSqlClient2, createDbProperties.LoginInformation.WindowsAccount) : TrySetCurrentDatabaseOwner(msSqlClient2, createDbProperties.LoginInformation.UserName);
				dbProgessInfo.Result = result;
				num += 11;
				progressCallBack(num, dbProgessInfo);
				if (!result)
				{
					return result;
				}
				progressCallBack(100, dbProgessInfo);
				result = Result.OKResult;
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (msSqlClient2 != null)
				{
					msSqlClient2.Dispose();
				}
			}
			return result;
		}

		private Result TryCreatePhysicalDatabase(IDbClient dbClient, CreateDbProperties createDbProperties)
		{
			Result result;
			try
			{
				using IDbCommand dbCommand = dbClient.GetCommand();
				string databaseName = EscapeIdentifier(createDbProperties.DatabaseName);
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

		private Result TrySetCurrentDatabaseOwnerForWindowsAccount(IDbClient dbClient, string loginName)
		{
			Result result;
			try
			{
				result = dbClient.TryGetServerVersion(out string serverVersion);
				if (result)
				{
					string[] array = serverVersion.Split(new char[1]
					{
						'.'
					}, 3);
					Array.Resize(ref array, 3);
					using (IDbCommand dbCommand = dbClient.GetCommand())
					{
						if (int.Parse(array[0]) >= 9)
						{
							dbCommand.CommandText = $"exec sp_changedbowner '{EscapeLiteral(loginName)}'";
						}
						else
						{
							dbCommand.CommandText = $"exec sp_changedbowner @loginame = '{EscapeLiteral(loginName)}'";
						}
						result = dbClient.TryExecute(dbCommand, useTransaction: true);
					}
					if (!result)
					{
						using IDbCommand dbCommand2 = dbClient.GetCommand();
						dbCommand2.CommandText = $"create user [{EscapeIdentifier(loginName)}] for login [{EscapeIdentifier(loginName)}] with default_schema = [dbo];";
						result = dbClient.TryExecute(dbCommand2, useTransaction: true);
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

		private Result TrySetRecoveryOptions(IDbClient dbClient, string dbName)
		{
			Result result;
			try
			{
				result = dbClient.TryGetServerVersion(out string serverVersion);
				if (result)
				{
					string[] array = serverVersion.Split(new char[1]
					{
						'.'
					}, 3);
					Array.Resize(ref array, 3);
					using (IDbCommand dbCommand = dbClient.GetCommand())
					{
						dbCommand.CommandText = $"alter database [{EscapeIdentifier(dbName)}] set recovery simple";
						result = dbClient.TryExecute(dbCommand, useTransaction: true);
					}
					if (!result && int.Parse(array[0]) >= 11)
					{
						using IDbCommand dbCommand2 = dbClient.GetCommand();
						dbCommand2.CommandText = $"alter database [{EscapeIdentifier(dbName)}] set auto_close off";
						result = dbClient.TryExecute(dbCommand2, useTransaction: true);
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

		private Result TryEnsureProperCollation(IDbClient dbClient, string dbName)
		{
			Result result;
			IDataReader dataReader = null;
			try
			{
				string text = string.Empty;
				using (IDbCommand dbCommand = dbClient.GetCommand())
				{
					dbCommand.CommandText = $"select [collation_name] from sys.databases where [name]='{EscapeLiteral(dbName)}'";
					result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
					if (result)
					{
						if (dataReader.Read())
						{
							text = dataReader.GetString("collation_name", null) ?? Resources.DefaultDatabaseCollation;
						}
						dbClient.CloseReader(ref dataReader);
					}
				}
				if (result && text.Contains("SQL_", StringComparison.InvariantCultureIgnoreCase))
				{
					text = text.Replace("SQL_", "CI_", StringComparison.InvariantCultureIgnoreCase);
					using IDbCommand dbCommand2 = dbClient.GetCommand();
					dbCommand2.CommandText = $"ALTER DATABASE [{EscapeIdentifier(dbName)}] COLLATE {text};";
					result = dbClient.TryExecute(dbCommand2, useTransaction: true);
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

		private static string EscapeIdentifier(string name)
		{
			return name?.Replace("]", "]]");
		}

		private static string EscapeLiteral(string value)
		{
			return value?.Replace("'", "''");
		}


	}
}
