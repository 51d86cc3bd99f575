/*
 * Builds the database-schema creation wizard form. The constructor adds twelve named pages in a
 * fixed order, and every page gets the same default help topic. The execution-progress page
 * receives the schema creator, and its SchemaCreated event is forwarded once through the wizard's
 * own SchemaCreated event. FolderInfo and FolderTree model the server's drives as a tree. The root
 * node holds a shared placeholder value, and there is one child per drive that the SQL client
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ELROVAN.DataAccess.DbSchema;
using ELROVAN.DataAccess.UI.SetupWizard.Pages;
using ELROVAN.Msi.Wizard;
using GalvoMex.Collections;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.SetupWizard.EvtArgs;
using ELROVAN.UI.Wizard;

namespace ELROVAN.DataAccess.UI.SetupWizard
{
	internal class FolderInfo
	{
		public string Path { get; set; }

		public double Size { get; set; }

		/// <summary>
		/// Falls back to the full Path when there is no final segment. For example, "C:\" gives an
		/// empty file name, so Name is "C:\", while "D:\Data" gives "Data". A null Path gives a
		/// null Name.
		/// </summary>
		public string Name
		{
			get
			{
				var root = Path;

				if (!string.IsNullOrEmpty(root))
				{
					root = System.IO.Path.GetFileName(root);
				}

				return string.IsNullOrEmpty(root) ? Path : root;
			}
		}

		/// <summary>
		/// This single static instance is the root value of every FolderTree, so any change to it
		/// is seen by all trees.
		/// </summary>
		public static FolderInfo Dummy = new FolderInfo { Path = @"Duplicate Host name", Size = 0 };
	}

	internal class FolderTree : ComplexTreeNode<FolderInfo>
	{
		public FolderTree(MsSqlClient sqlClient)
			: base(FolderInfo.Dummy)
		{
			PopulateDirectories(sqlClient);
		}

		private void PopulateDirectories(MsSqlClient sqlClient)
		{
			List<DatabaseServerDriveInfo> serverDriveInfos;
			// If the drive query fails, the tree keeps no children and no error is raised.
			if (sqlClient.TryGetServerDrives(out serverDriveInfos))
			{
				foreach (var driveInfo in serverDriveInfos)
				{
					// Size is filled with the drive's free space in megabytes, not with a folder
					// size.
					var node = new Folder(new FolderInfo { Path = driveInfo.DriveRootPath, Size = driveInfo.FreeSpaceMB });
					Children.Add(node);
				}
			}
		}
	}


	public class CreateDbWizard : WizardBase
	{
		private readonly IDbSchemaCreator _dbSchemaCreator;

		/// <summary>
		/// _dbSchemaCreator must be assigned before SetupPages runs, because SetupPages hands it to
		/// the execution-progress page.
		/// </summary>
		protected CreateDbWizard( CreateDbWizardCollectedData collectedData, IDbSchemaCreator dbSchemaCreator, string defaultHelpTopicId )
			: base( collectedData )
		{
			InitializeComponent();
			
			_dbSchemaCreator = dbSchemaCreator;

			SetupPages( defaultHelpTopicId );
		}

		/// <summary>
		/// Exists only for the designer. It passes a null schema creator, so the progress page
		/// built here has no creator.
		/// </summary>
		[Obsolete( "For designer support only", true )]
		protected CreateDbWizard()
			: this( new CreateDbWizardCollectedData(), null, "Help.chm::/MyWizard.htm" )
		{
		}

		/// <summary>
		/// Add wizard pages
		/// </summary>
		private void SetupPages( string defaultHelpTopicId )
		{
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbWelcomeWizardPageName, new WelcomePage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbConnectionPageName, new DBAConnectionPage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbDB2ChooseDbNameWizardPageName, new DB2ChooseDBNamePage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbChooseDbNameWizardPageName, new ChooseDBNamePage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbMSSQLFilesName, new MSSqlDBFilesPage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbOracleFilesName, new OracleDbFilesPage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbMSAzureDBStoragePageName, new MSAzureDBStoragePage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbAuthenticationClassicWizardPageName, new AuthenticationPage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbMSSQLAuthenticationName, new MSSqlAuthenticationPage(), defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbSummaryPageName, new SummaryPage(), defaultHelpTopicId ) );

			// This is the only page that receives the schema creator and is wired to the wizard's
			// SchemaCreated event.
			var executionProgressPage = new ExecutionProgressPage( _dbSchemaCreator );
			executionProgressPage.SchemaCreated += ExecutionProgressPageSchemaCreated;

			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbExecutionProgressWizardPageName, executionProgressPage, defaultHelpTopicId ) );
			Pages.Add( new WizardNamedPage( CreateDbPages.CreateDbFinishPageName, new FinishPage(), defaultHelpTopicId ) );
		}

		private void ExecutionProgressPageSchemaCreated( object sender, DbSchemaCreatedEventArgs e )
		{
			((ExecutionProgressPage)sender).SchemaCreated -= ExecutionProgressPageSchemaCreated;
			OnSchemaCreated( e );
		}

		public event EventHandler<DbSchemaCreatedEventArgs> SchemaCreated;
		private void OnSchemaCreated( DbSchemaCreatedEventArgs e )
		{
			// Copying the delegate to a local means a subscriber removed between the null check
			// and the call cannot cause a null invocation.
			var handler = SchemaCreated;
			if ( handler != null ) handler( this, e );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless designer code creates it, hence the check.
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// WizardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 494, 376 );
			this.Font = new System.Drawing.Font( "Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = @"Database Schema Creation Wizard";
			this.ResumeLayout( false );

		}
		#endregion
	}
}
