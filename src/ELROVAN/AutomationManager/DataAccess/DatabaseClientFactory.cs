/*
 * Builds and checks database clients for the automation manager. A client is created from
 * connection settings with the shared table-name provider and connected. It is then probed for the
 * schema tables and the installer version row, to decide whether the database meets the minimum
 * version 5.4.2.2. Creating a client from the registry first resolves connection settings through
 * DbClientFactory and then takes the same connect path. Each method catches exceptions, turns them
 * into failed results and passes them to ExceptionHandler. Clients opened only for a check are
 * disconnected and disposed, or returned to ClientPool, before the method returns.
 */
namespace ELROVAN.AutomationManager.DataAccess {
   using System;

   using Microsoft.Win32;

   using ELROVAN.AutomationManager.Common.Security.Encrypto;
   using ELROVAN.AutomationManager.DataAccess.Properties;
   using GalvoMex;
   using GalvoMex.DataAccess;
   using ELROVAN.DataAccess;
   using ELROVAN.DataAccess.DbClient;
   using static ELROVAN.DataAccess.Datastore;

   using System.Data;

   using System.Windows.Forms;

   public static class DatabaseClientFactory {
      #region Fields

      /// <summary>
      /// A single instance is shared by every client this class creates, so all of them resolve
      /// table names the same way.
      /// </summary>
      private static readonly ITableNameProvider _TableNameProvider = new TableNameProvider();

      #endregion

      #region Properties

      public static ITableNameProvider TableNameProvider => _TableNameProvider;

      #endregion

      #region Methods

      /// <summary>
      /// Creates a client and connects it in one step. On success the caller owns the connected
      /// client and must dispose it. If the connection attempt fails, the created client is
      /// disposed and the out value is reset to null, so an unconnected client is never handed out.
      /// </summary>
      public static Result TryConnectDbClient(IConnectionSettings connectionSettings, out IDbClient dbClient) {
         dbClient = null;
         Result result;

         try {
            result = ELROVAN.DataAccess.DbClient.DbClientFactory.TryCreate(connectionSettings, TableNameProvider, out dbClient);
            if (result) {
               result = dbClient.TryConnect();
               if (!result) {
                  dbClient.Dispose();
                  dbClient = null;
               }
            }
         }
         catch (Exception exception) {
            result = new FailedResult(exception);
            ExceptionHandler.HandleException(exception);
         }

         return result;
      }

      public static Result TryCreateDbClientFromRegistry(RegistryLocation registryLocation, IEncryptionKeyProvider encryptionKeyProvider, out IDbClient dbClient) {
         dbClient = null;
         Result result;

         try {
            ConnectionSettings connectionSettings = null;
            // Settings start as null, so the resolver always reads the registry. No alternative
            // locations are passed, so only registryLocation is tried.
            if (DbClientFactory.TryGetValidConnectionSettings(ref connectionSettings, registryLocation, encryptionKeyProvider)) {
               result = TryConnectDbClient(connectionSettings, out dbClient);
            }
            else {
               result = new FailedResult("No connection settings available");
            }
         }
         catch (Exception exception) {
            result = new FailedResult(exception);
            ExceptionHandler.HandleException(exception);
         }

         return result;
      }

      /// <summary>
      /// Opens a client only for this check and reports problems in message boxes. isValid mirrors
      /// the version check. The returned Result succeeds whenever the check ran, even if the
      /// database has the wrong version. showError governs only the connect and check failure
      /// boxes; a missing or outdated version is shown whenever the check itself succeeds.
      /// </summary>
      public static Result TryIsValidDatabase(IConnectionSettings connectionSettings, bool showError, out bool isValid) {
         isValid = false;
         Result result;
         IDbClient dbClient = null;

         try {
            result = TryConnectDbClient(connectionSettings, out dbClient);
            if (result) {
               Version currentVersion;
               Version requiredVersion;
               result = TryIsValidELROVANAutomationManagerDatabase(dbClient, out isValid, out currentVersion, out requiredVersion);

               if (result) {
                  if (isValid) {
                     //all ok
                  }
                  else if (currentVersion == null) {
                     // A null version means no version row was read, or the schema tables are
                     // missing, so the database is treated as not being a product database at all.
                     MessageBox.Show(Resources.NoELROVANWisdomDatabase, AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
                  else {
                     // The found version and the required version are passed to the format string
                     // in that order.
                     MessageBox.Show(string.Format(Resources.WrongELROVANWisdomVersion, currentVersion, requiredVersion), AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
               }
               else if (showError) {
                  MessageBox.Show(string.Format(Resources.DatabaseConnectError, result.Error), AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
               }
            }
            else {
               if (showError) {
                  MessageBox.Show(string.Format(Resources.DatabaseConnectError, result.Error), AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
               }
            }
         }
         catch (Exception exception) {
            result = new FailedResult(exception);
            ExceptionHandler.HandleException(exception);
         }
         finally {
            // Runs on every path, including exceptions, so the check never leaves the connection
            // open. dbClient is already null when connecting failed, because TryConnectDbClient
            // disposed it.
            if (dbClient != null) {
               dbClient.Disconnect();
               dbClient.Dispose();
            }
         }

         return result;
      }

      /// <summary>
      /// Runs the same check for callers that need only the verdict; both versions are discarded.
      /// </summary>
      public static Result TryIsValidELROVANAutomationManagerDatabase(IDbClient dbClient, out bool isValid) {
         Version currentVersion;
         Version requiredVersion;
         return TryIsValidELROVANAutomationManagerDatabase(dbClient, out isValid, out currentVersion, out requiredVersion);
      }

      /// <summary>
      /// Returns a successful result carrying 1 when the database is valid and 0 otherwise, and a
      /// failed result on query or parse errors. The schema tables must exist before the version
      /// row is read. If they are missing, currentVersion stays null and the database counts as
      /// invalid rather than as an error.
      /// </summary>
      public static Result TryIsValidELROVANAutomationManagerDatabase(IDbClient dbClient, out bool isValid, out Version currentVersion, out Version requiredVersion) {
         IDataReader dataReader = null;
         isValid = false;
         currentVersion = null;
         
         // This is the minimum accepted database version; raising it makes older databases report
         // a wrong version.
         requiredVersion = new Version(5, 4, 2, 2);

         Result result;

         try {
            bool tableExists;
            result = dbClient.TryTableExists(SqlStatements.VersionTable, out tableExists);
            if (result && tableExists) {
               result = dbClient.TryTableExists(SqlStatements.DatabaseContentGroupTable, out tableExists);
            }

            if (result && tableExists) {
               result = dbClient.TryTableExists(SqlStatements.DatabaseContentGroupTable, out tableExists);
            }

            if (result && tableExists) {
               using (IDbCommand command = dbClient.GetCommand()) {
                  command.CommandText = SqlStatements.MsiReadVersion;
                  // Filters the version query to rows of the installer content type.
                  command.AddParameterWithValue(SqlStatements.ContentTypeParameter, AmMessages.MSIInstaller);

                  result = dbClient.TryExecuteReader(command, out dataReader, true);
                  if (result) {
                     // Only the first row is used; with no row, currentVersion stays null.
                     if (dataReader.Read()) {
                        string currentVersionText = dataReader.GetString(SqlStatements.MSIVersionRow);

                        try {
                           currentVersion = new Version(currentVersionText);
                        }
                        catch (Exception exception) {
                           // A malformed version string becomes a failed result, so the comparison
                           // below is skipped.
                           result = new FailedResult(exception);
                        }
                     }

                     // The reader is closed once it has been read; the finally block still calls
                     // CloseReader on every path.
                     dataReader.Close();
                  }
               }
            }

            if (result) {
               var isRightVersion = false;
               if (currentVersion != null) {
                  if (currentVersion.Major > requiredVersion.Major) {
                     isRightVersion = true;
                  }
                  else if (currentVersion.Major == requiredVersion.Major) {
                     if (currentVersion.Minor > requiredVersion.Minor) {
                        isRightVersion = true;
                     }
                     else if (currentVersion.Minor == requiredVersion.Minor) {
                        if (currentVersion.Build > requiredVersion.Build) {
                           isRightVersion = true;
                        }
                        else if ((currentVersion.Build == requiredVersion.Build) && (currentVersion.Revision >= requiredVersion.Revision)){
                           isRightVersion = true;
                        }
                     }
                  }
               }

               if (isRightVersion) {
 	               isValid = true;
	               result = new DataOKResult(1);
               }
               else {
	               result = new DataOKResult(0);
               }
            }
         }
         catch (Exception exception) {
            result = new FailedResult(exception);
            ExceptionHandler.HandleException(exception);
         }
         finally {
            dbClient.CloseReader(ref dataReader);
         }

         return result;
      }

      /// <summary>
      /// Checks the database behind a pooled client. Unlike TryIsValidDatabase, a reachable but
      /// invalid database becomes a failed result with isValid false, and nothing is shown to the
      /// user; outcomes are only traced.
      /// </summary>
      public static Result TryConnectToValidDatabase(out bool isValid) {
         isValid = false;
         Result result;
         IDbClient dbClient = null;

         try {
            result = ClientPool.TryGetClient(out dbClient);
            if (result) {
               ELROVANDiagnostics.TraceInfo("Client doesn't exist in pool creating a new one");
               result = TryIsValidELROVANAutomationManagerDatabase(dbClient, out isValid);
               if (result) {
                  if (isValid) {
                     ELROVANDiagnostics.TraceInfo("Connected to a valid database");
                  }
                  else {
                     string message = "Connected, but it is not a valid database";
                     ELROVANDiagnostics.TraceError(message);
                     result = new FailedResult(message);
                  }
               }
            }
            else {
               ELROVANDiagnostics.TraceError("Unable to connect to the database: {0}", result.Error);
            }
         }
         catch (Exception exception) {
            result = new FailedResult(exception);
            ExceptionHandler.HandleException(exception);
         }
         finally {
				// Called on every path, even when the pool handed out nothing and dbClient is
				// still null.
				ClientPool.ReturnClient(ref dbClient);
         }

         return result;
      }

      #endregion
   }
}
