/*
 * A wizard page that collects the datastore connection settings, pre-filled from the console's
 * registry key, and lets the wizard go on only when they validate. The Next handler cancels
 * navigation whenever ValidateDatastore returns false. ValidateDatastore returns true only when
 * the settings validate, the datastore initializes and connects, and the import manager reports
 * the database level fit for add-ons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddOnImporter;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.Updater.DataAccess;
using ELROVAN.AutomationManager.Updater.DataModel;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.UI.Wizard;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	public partial class DbConfigPage : InternalWizardPage
	{
		private IContainer components;
		private ELROVAN.DataAccess.UI.DatabaseConfig databaseConfig1;

		public DbConfigPage()
		{
			InitializeComponent();
			Banner.Title = AddOnImporter.Properties.Resources.DbConfig_Title;
			Banner.Subtitle = AddOnImporter.Properties.Resources.DbConfig_SubTitle;
			databaseConfig1.ConnectionSettings = ELROVAN.AutomationManager.DataAccess.ConnectionSettings.FromRegistry(Config.ConsoleRegistryKey, DataAccessHelper.ConsoleEncryptionKeyProvider);
		}

		private void DbConfigPage_SetActive(object sender, CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
		}
		private void DbConfigPage_WizardNext(object sender, WizardPageEventArgs e)
		{
			e.Cancel = !ValidateDatastore();
		}

		private bool ValidateDatastore()
		{
			// Each failing step leaves retVal false and sets its own message. When
			// ValidateSettings itself fails, no message is set here, so this method shows no box.
			bool retVal = false;
			string message = string.Empty;
			if (databaseConfig1.ValidateSettings())
			{
				if (Datastore.Initialize(databaseConfig1.ConnectionSettings, DataAccessHelper.TableNameProvider))
				{
					if (Datastore.IsConnected)
					{
						// This check is reached only after Initialize succeeded and IsConnected is
						// true.
						retVal = Singleton<TaskletImportManager>.Instance.IsDBLevelOKForAddOns();
						if (!retVal)
							message = AddOnImporter.Properties.Resources.DBConfig_DBLevelNoAddOns;
					}
					else
						message = AddOnImporter.Properties.Resources.DbConfig_ErrorConnect;
				}
				else
					message = AddOnImporter.Properties.Resources.DbConfig_ErrorInitialize;
			}

			if (!string.IsNullOrWhiteSpace(message))
				MessageBox.Show(message, Banner.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

			return retVal;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DbConfigPage));
            this.databaseConfig1 = new ELROVAN.DataAccess.UI.DatabaseConfig();
            this.SuspendLayout();
            // 
            // databaseConfig1
            // 
            this.databaseConfig1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.databaseConfig1.Location = new System.Drawing.Point(12, 70);
            this.databaseConfig1.MinimumSize = new System.Drawing.Size(444, 207);
            this.databaseConfig1.Name = "databaseConfig1";
            this.databaseConfig1.ShowDatabaseName = true;
            this.databaseConfig1.Size = new System.Drawing.Size(470, 211);
            this.databaseConfig1.TabIndex = 3;
            // 
            // DbConfigPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Banner.BackgroundImage = null;
            this.Banner.ForeColor = System.Drawing.Color.White;
            this.Banner.Size = new System.Drawing.Size(496, 61);
            this.Banner.Subtitle = "Please enter the connection settings";
            this.Banner.Title = "Specify Database Type and Server Location";
            this.Controls.Add(this.databaseConfig1);
            this.Controls.SetChildIndex(this.databaseConfig1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Name = "DbConfigPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DbConfigPage_SetActive);
            this.WizardNext += new ELROVAN.UI.Wizard.WizardPageEventHandler(this.DbConfigPage_WizardNext);
            this.ResumeLayout(false);
		}
	}
}
