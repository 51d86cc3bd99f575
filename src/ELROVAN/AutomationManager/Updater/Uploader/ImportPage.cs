/*
 * A wizard page that runs the import manager's Import on a BackgroundWorker for connector
 * packages, showing per-file and overall progress bars. The wizard may go on only after the import
 * succeeds. The manager's ReportProgress callback is hooked to the worker for the length of the
 * import and cleared afterwards, even on failure. Once the import is done, or for packages that
 * are not connectors, activating the page only shows full bars and enables Next.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AddOnImporter;
using ELROVAN.UI.Wizard;
using GalvoMex;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	/// <summary>
	/// Page "ImportPage": imports a connector's tasklets and add-ons into the datastore and shows the progress.
	/// Other package types have been extracted before and have nothing to import.
	/// </summary>
	public class ImportPage : InternalWizardPage
	{
		private Label lblMessage;
		private Label lblStatus;
		private Label lblStatusText;
		private ProgressBar pbStatus;
		private Label lblOverallProgress;
		private ProgressBar pbOverall;
		private BackgroundWorker importWorker;
		/// <summary>
		/// Set only after a successful import, so returning to the page never imports twice.
		/// </summary>
		private bool _imported;

		public ImportPage()
		{
			InitializeComponent();
			Banner.Title = AddOnImporter.Properties.Resources.Update_Title;
			Banner.Subtitle = AddOnImporter.Properties.Resources.Update_SubTitle;
			lblMessage.Text = AddOnImporter.Properties.Resources.Update_Message;
			lblStatus.Text = AddOnImporter.Properties.Resources.Update_LabelStatus;
			lblOverallProgress.Text = AddOnImporter.Properties.Resources.Update_LabelOverallProgress;
		}

		private void ImportPage_SetActive(object sender, CancelEventArgs e)
		{
			if (_imported || !PackageManager.Package.IsConnector)
			{
				pbStatus.Value = pbStatus.Maximum;
				pbOverall.Value = pbOverall.Maximum;
				SetWizardButtons(WizardButtons.Next);
				return;
			}

			// All buttons, Cancel included, stay off while the worker runs; RunWorkerCompleted
			// turns Cancel back on.
			SetWizardButtons(WizardButtons.None);
			EnableCancelButton(false);
			pbStatus.Value = 0;
			pbOverall.Value = 0;
			lblStatusText.Text = AddOnImporter.Properties.Resources.Importing_Tasklets;
			importWorker.RunWorkerAsync();
		}

		private void importWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			TaskletImportManager manager = Singleton<TaskletImportManager>.Instance;
			// The percentage is clamped to 0..100 because ProgressBar.Value throws outside its
			// range: 130 becomes 100 and -5 becomes 0.
			manager.ReportProgress = (percentage, userState) => importWorker.ReportProgress(Math.Max(0, Math.Min(100, percentage)), userState);
			try
			{
				e.Result = manager.Import();
			}
			finally
			{
				manager.ReportProgress = null;
			}
		}

		private void importWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// a text comes with the progress of the current file, none with the overall progress
			string text = e.UserState as string;
			if (text != null)
			{
				pbStatus.Value = e.ProgressPercentage;
				// An empty text moves only the bar and keeps the last status text.
				if (text.Length > 0)
					lblStatusText.Text = text;
			}
			else
			{
				pbOverall.Value = e.ProgressPercentage;
			}
		}

		private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			EnableCancelButton(true);
			// An exception from DoWork arrives as e.Error, and reading e.Result in that case would
			// throw, so it is wrapped in a FailedResult instead. Otherwise Import's Result decides
			// through its bool conversion.
			Result result = e.Error != null ? new FailedResult(e.Error) : (Result)e.Result;
			if (result)
			{
				_imported = true;
				pbStatus.Value = pbStatus.Maximum;
				pbOverall.Value = pbOverall.Maximum;
				lblStatusText.Text = string.Empty;
				SetWizardButtons(WizardButtons.Next);
			}
			else
			{
				lblStatusText.Text = result.Error;
				MessageBox.Show(result.Error, Banner.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				SetWizardButtons(WizardButtons.Back);
			}
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblStatusText = new System.Windows.Forms.Label();
			this.pbStatus = new System.Windows.Forms.ProgressBar();
			this.lblOverallProgress = new System.Windows.Forms.Label();
			this.pbOverall = new System.Windows.Forms.ProgressBar();
			this.importWorker = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.Location = new System.Drawing.Point(12, 76);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(472, 30);
			this.lblMessage.TabIndex = 1;
			// 
			// lblStatus
			// 
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(12, 116);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.TabIndex = 2;
			// 
			// lblStatusText
			// 
			this.lblStatusText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatusText.AutoEllipsis = true;
			this.lblStatusText.Location = new System.Drawing.Point(12, 134);
			this.lblStatusText.Name = "lblStatusText";
			this.lblStatusText.Size = new System.Drawing.Size(472, 30);
			this.lblStatusText.TabIndex = 3;
			// 
			// pbStatus
			// 
			this.pbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pbStatus.Location = new System.Drawing.Point(12, 168);
			this.pbStatus.Name = "pbStatus";
			this.pbStatus.Size = new System.Drawing.Size(472, 18);
			this.pbStatus.TabIndex = 4;
			// 
			// lblOverallProgress
			// 
			this.lblOverallProgress.AutoSize = true;
			this.lblOverallProgress.Location = new System.Drawing.Point(12, 200);
			this.lblOverallProgress.Name = "lblOverallProgress";
			this.lblOverallProgress.TabIndex = 5;
			// 
			// pbOverall
			// 
			this.pbOverall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pbOverall.Location = new System.Drawing.Point(12, 218);
			this.pbOverall.Name = "pbOverall";
			this.pbOverall.Size = new System.Drawing.Size(472, 18);
			this.pbOverall.TabIndex = 6;
			// 
			// importWorker
			// 
			this.importWorker.WorkerReportsProgress = true;
			this.importWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.importWorker_DoWork);
			this.importWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.importWorker_ProgressChanged);
			this.importWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.importWorker_RunWorkerCompleted);
			// 
			// ImportPage
			// 
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblStatusText);
			this.Controls.Add(this.pbStatus);
			this.Controls.Add(this.lblOverallProgress);
			this.Controls.Add(this.pbOverall);
			this.Name = "ImportPage";
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.ImportPage_SetActive);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
