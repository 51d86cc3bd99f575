/*
 * Wizard page for Oracle setup where the user either creates a new tablespace with its own data
 * file or picks an existing one. It joins the wizard only when the DBA connection targets Oracle.
 * On display it fills its controls from the collected data, derives defaults where values are
 * blank, and asks the server for tablespace names through clients borrowed from the shared DBA
 * connection pool. Validation checks the collected data for the chosen mode, and toggling either
 * radio button refreshes the wizard commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.Properties;
using ELROVAN.UI.SetCommands;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
	internal partial class OracleDbFilesPage : CreateDBWizardPage
	{
		public OracleDbFilesPage()
		{
			InitializeComponent();
		}

		public override bool IWantToBeNext()
		{
			return CollectedData.DBAConnectionSettings.DatabaseType == DbType.ORACLE;
		}

		protected override void CopyCollectedDataToControls()
		{
			rbCreateTableSpace.Checked = CollectedData.CreateDatabaseInfo.DatafileInformation.OracleShouldCreateTablespace;
			// Keeps the two radio buttons opposite, so exactly one mode is shown as selected.
			rbUseTableSpace.Checked = !rbCreateTableSpace.Checked;

			string tablespace = CollectedData.CreateDatabaseInfo.DatafileInformation.OracleNewTablespace;
			if (string.IsNullOrWhiteSpace(tablespace))
			{
				// Blank tablespace names fall back to the database name. For example, database
				// "Sales" gives tablespace "Sales" and, if no path is stored, the data file
				// "Sales.dbf" under the server's default data location.
				tablespace = CollectedData.CreateDatabaseInfo.DatabaseName;
			}
			txtTablespace.Text = tablespace;

			string dataFile = CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath;
			if (string.IsNullOrWhiteSpace(dataFile))
			{
				dataFile = Path.Combine(GetDefaultDataLocation(), string.Format("{0}.dbf", tablespace));
			}
			txtDataFile.Text = dataFile;
			// Clamps to the control's 1..999999 range, because assigning an out-of-range Value to
			// a NumericUpDown throws. A stored size of 0 shows as 1.
			nudDataFileSize.Value = Math.Min(nudDataFileSize.Maximum, Math.Max(nudDataFileSize.Minimum, CollectedData.CreateDatabaseInfo.DatafileInformation.InitialSize));
			nudAutoGrowDataFile.Value = Math.Min(nudAutoGrowDataFile.Maximum, Math.Max(nudAutoGrowDataFile.Minimum, CollectedData.CreateDatabaseInfo.DatafileInformation.AutoGrowSize));

			List<string> tablespaces;
			// The result is ignored. On failure the list is empty, so the combo box is cleared and
			// ends up with no items.
			TryGetTablespaces(out tablespaces);
			cboSelectTablespace.Items.Clear();
			cboSelectTablespace.Items.AddRange(tablespaces.ToArray());
			cboSelectTablespace.SelectedItem = CollectedData.CreateDatabaseInfo.DatafileInformation.OracleUseTablespace;
		}

		#region helpers
		/// <summary>
		/// Fills tablespaces with every name from dba_tablespaces. It returns a DataOKResult
		/// carrying the count, or the failing result, and the list is never null.
		/// </summary>
		private Result TryGetTablespaces(out List<string> tablespaces)
		{
			IDbClient client = null;
			IDataReader reader = null;

			tablespaces = new List<string>();

			Result result;
			try
			{
				result = CollectedData.DBAConnectionPool.TryGetClient(out client);
				if (result)
				{
					using (var getTablespaces = client.GetCommand())
					{
						getTablespaces.CommandText = "select tablespace_name from dba_tablespaces";
						result = client.TryExecuteReader(getTablespaces, out reader, closeConnection: true);
						if (result)
						{
							while (reader.Read())
							{
								tablespaces.Add(reader.GetString("TABLESPACE_NAME"));
							}
							result = new DataOKResult(tablespaces.Count);
						}
					}
				}
			}
			catch (Exception ex)
			{
				(ex).HandleException();
				result = new FailedResult(ex);
			}
			finally
			{
				if (client != null)
				{
					// The reader is closed before the client goes back to the pool, and only when
					// a client was actually obtained.
					client.CloseReader(ref reader);
				}
				CollectedData.DBAConnectionPool.ReturnClient(ref client);
			}
			return result;
		}

		private string GetDefaultDataLocation()
		{
			string dataLocation = string.Empty;

			IDbClient client = null;
			try
			{
				if (CollectedData.DBAConnectionPool.TryGetClient(out client))
				{
					string dl;
					((OracleClient)client).TryGetDefaultDataLocation(out dl);
					dataLocation = dl ?? string.Empty;
				}
			}
			catch (Exception ex)
			{
				ex.HandleException();
			}
			finally
			{
				CollectedData.DBAConnectionPool.ReturnClient(ref client);
			}
			return dataLocation;
		}

		protected override bool Validate()
		{
			try
			{
				// Each mode needs different fields: create mode needs a tablespace name and a file
				// path, use mode needs the selected tablespace.
				if (CollectedData.CreateDatabaseInfo.DatafileInformation.OracleShouldCreateTablespace)
				{
					if (string.IsNullOrEmpty(CollectedData.CreateDatabaseInfo.DatafileInformation.OracleNewTablespace))
					{
						ShowValidationErrorMessage(Resources.NoOracleTablespaceSpecified);
						return false;
					}
					if (string.IsNullOrEmpty(CollectedData.CreateDatabaseInfo.DatafileInformation.FilePath))
					{
						ShowValidationErrorMessage(Resources.NoLocalDataFileIsProvided);
						return false;
					}
				}
				else
				{
					if (string.IsNullOrEmpty(CollectedData.CreateDatabaseInfo.DatafileInformation.OracleUseTablespace))
					{
						ShowValidationErrorMessage(Resources.NoOracleTablespaceSpecified);
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				ex.HandleException();
				return false;
			}

			return true;
		}
		#endregion

		#region winform ui
		private void rbUseTableSpace_CheckedChanged(object sender, EventArgs e)
		{
			SetCommands(SetCommandsActions.Update);
		}

		private void rbCreateTableSpace_CheckedChanged(object sender, EventArgs e)
		{
			SetCommands(SetCommandsActions.Update);
		}
		#endregion
	}
}
