/*
 * Runs a modal dialog where the user edits database connection settings, tests them, and saves
 * them to the registry. The constructor stores the component type, registry location, starting
 * settings and encryption key provider, and Load passes the starting settings to the embedded
 * DatabaseConfig control. Test and OK read the edited settings back from that control. OK saves
 * them encrypted and, for the Dispatcher component only, confirms that a client connects before
 * the dialog closes with DialogResult.OK. Every button handler locks the three buttons while it
 * works and unlocks them in finally, so a repeat click cannot start a second operation.
 */
using System;
using System.Windows.Forms;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.DataAccess.UI;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using CryptoHelper = ELROVAN.AutomationManager.DataAccess.Security.CryptoHelper;

namespace ELROVAN.AutomationManager.DataAccess.UI
{
	public partial class DatabaseConfigForm : SetCommandsForm
	{
		#region Fields

		private readonly RegistryLocation _registryLocation;
		private readonly ConnectionSettings _connectionSettings;
		private readonly ComponentType _componentType;
		private readonly IEncryptionKeyProvider _encryptionKeyProvider;


		#endregion

		#region Constructors

		public DatabaseConfigForm(ComponentType componentType, RegistryLocation registryLocation, ConnectionSettings connectionSettings,
			IEncryptionKeyProvider encryptionKeyProvider)
		{
			// These are static assignments, so each new form resets the display names of all four
			// client types for the whole process. They happen before InitializeComponent builds
			// the DatabaseConfig control.
			MsSqlClient.Description = ELROVAN.AutomationManager.DataAccess.Properties.Resources.Consts_DBMSSQLSERVER;
			MySqlClient.Description = ELROVAN.AutomationManager.DataAccess.Properties.Resources.Consts_DBMYSQL;
			DB2Client.Description = ELROVAN.AutomationManager.DataAccess.Properties.Resources.Consts_DBDB2;
			OracleClient.Description = ELROVAN.AutomationManager.DataAccess.Properties.Resources.Consts_DBORACLE;

			InitializeComponent();

			_componentType = componentType;
			_registryLocation = registryLocation;
			_connectionSettings = connectionSettings;
			_encryptionKeyProvider = encryptionKeyProvider;
		}

		#endregion

		#region EventHandlers

		/// <summary>
		/// Titles the form from the entry assembly's product, title and version. Any exception is
		/// routed to ExceptionHandler instead of stopping the form from loading.
		/// </summary>
		private void DatabaseConfigForm_Load(object sender, EventArgs e)
		{
			try
			{
				var ai = AssemblyInfoFactory.ForEntryAssembly();
				lblCopyright.Text = ai.Copyright;
				lblTitle.Text = string.Format(ELROVAN.AutomationManager.DataAccess.Properties.Resources.Form_Title, ai.Product, ai.Title, ai.InformationalVersion);

				databaseConfig1.ConnectionSettings = _connectionSettings;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				SetCommands(SetCommandsActions.Lock);
				DialogResult = DialogResult.Cancel;
				Close();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				SetCommands(SetCommandsActions.UnLock);
			}
		}

		/// <summary>
		/// Shows success only when the result is OK and isConnected is true. A failed result, or a
		/// good result with no connection, shows the error text. If validation or
		/// Datastore.Initialize returns false, no message appears here.
		/// </summary>
		private void btnTest_Click(object sender, EventArgs e)
		{
			var isConnected = false;
			try
			{
				SetCommands(SetCommandsActions.Lock);
				if (databaseConfig1.ValidateSettings())
				{
					if (Datastore.Initialize(databaseConfig1.ConnectionSettings, DatabaseClientFactory.TableNameProvider))
					{
						var result = DatabaseClientFactory.TryConnectToValidDatabase(out isConnected);
						if (result.IsOk && isConnected)
						{
							MessageBox.Show(Properties.Resources.ConnectionTestSucceeded, AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else
						{
							MessageBox.Show(string.Format(Properties.Resources.DatabaseConnectError, "\r\n\r\n" + result.Error), AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				SetCommands(SetCommandsActions.UnLock);
			}
		}

		/// <summary>
		/// Only the Dispatcher component connects; any other component returns OKResult without
		/// touching the database. On success the open client is disconnected and disposed in
		/// finally, so this checks only that a connection can be opened.
		/// </summary>
		private Result TryCheckDatabaseTables()
		{
			Result result;
			IDbClient dbClient = null;
			try
			{
				if (_componentType != ComponentType.Dispatcher)
					return Result.OKResult;
				result = DatabaseClientFactory.TryConnectDbClient(databaseConfig1.ConnectionSettings, out dbClient);
				// Result converts to bool here, with false meaning failure; the failed result is
				// passed back to the caller unchanged.
				if (!result)
					return result;
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (dbClient != null)
				{
					dbClient.Disconnect();
					dbClient.Dispose();
					dbClient = null;
				}
			}
			return result;
		}


		/// <summary>
		/// Steps run in this order: validate, resolve the crypto type, save to the registry, then
		/// check the connection. A save that returns false leaves the dialog open with no message.
		/// A failed check shows the error and also keeps the dialog open, even though the settings
		/// are already saved.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				SetCommands(SetCommandsActions.Lock);

				if (databaseConfig1.ValidateSettings())
				{
					CryptoType cryptoType;
					// The crypto type is read from the database only while it is still Unknown.
					// Whatever TryGetEncryptionMethodFromDb puts in its out value is stored on the
					// provider, even if the lookup fails.
					if (_encryptionKeyProvider.CryptoType == CryptoType.Unknown)
					{
						CryptoHelper.TryGetEncryptionMethodFromDb(databaseConfig1.ConnectionSettings, out cryptoType);
						_encryptionKeyProvider.CryptoType = cryptoType;
					}

					// Copies the control's settings before saving, so the saved object is separate
					// from the one the control keeps editing.
					var newConnectionSettings = new ConnectionSettings(databaseConfig1.ConnectionSettings);
					if (newConnectionSettings.SaveToRegistry(_registryLocation, _encryptionKeyProvider))
					{
						var result = TryCheckDatabaseTables();
						if (!result)
						{
							MessageBox.Show(string.Format(Properties.Resources.DatabaseConnectError, "\r\n\r\n" + result.Error), AssemblyInfoFactory.ForEntryAssembly().Product, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						DialogResult = DialogResult.OK;
						Close();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				SetCommands(SetCommandsActions.UnLock);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Lock disables Test, OK and Cancel. Any other action, including UnLock, enables all
		/// three.
		/// </summary>
		protected override void SetCommandsInternal(SetCommandsActions action)
		{
			base.SetCommandsInternal(action);
			switch (action)
			{
				case SetCommandsActions.Lock:
					btnTest.Enabled = false;
					btnOK.Enabled = false;
					btnCancel.Enabled = false;
					break;
				default:
					btnTest.Enabled = true;
					btnOK.Enabled = true;
					btnCancel.Enabled = true;
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
