/*
 * Last wizard page, which creates the database. DoWork takes a DBA client from the collected
 * data's pool and picks a creator by the client's DbType. That creator makes the database and
 * returns the new connection settings. DoWork then opens a client on those settings, lets the
 * injected schema creator build the tables and raises SchemaCreated with the connected client.
 * Each step runs only if the previous Result succeeded. A failure is reported as a final 100%
 * progress entry. Back and Cancel stay visible but disabled.
 */
namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    using GalvoMex;
    using ELROVAN.DataAccess.DbClient;
    using ELROVAN.DataAccess.DbSchema;
    using ELROVAN.DataAccess.UI.SetupWizard.EvtArgs;
    using ELROVAN.UI.Wizard;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    internal class ExecutionProgressPage : WizardProgressPage
    {
        private readonly IDbSchemaCreator _dbSchemaCreator;

        /// <summary>
        /// Handlers get a client that DoWork disposes as soon as they return, so they must finish
        /// using it synchronously.
        /// </summary>
        public event EventHandler<DbSchemaCreatedEventArgs> SchemaCreated;

        public ExecutionProgressPage(IDbSchemaCreator dbSchemaCreator)
        {
            this.InitializeComponent();

            IDbSchemaCreator creator = dbSchemaCreator;
            this._dbSchemaCreator = creator;

            // Clear also drops the designer's columns; the two unnamed columns get widths of 350
            // and 50, and InitializeComponent hides their headers.
            lvProgress.Clear();
            lvProgress.Columns.Add(string.Empty, 350);
            lvProgress.Columns.Add(string.Empty, 50);
        }
        private CreateDbWizardCollectedData CollectedData =>
            GetCollectedData<CreateDbWizardCollectedData>();

        public override bool IsFinishPage =>
            true;

        public override WizardButtonState BackButtonState =>
            WizardButtonState.VisibleDisabled;

        public override WizardButtonState CancelButtonState =>
            WizardButtonState.VisibleDisabled;

        /// <summary>
        /// Creates the database and its login with the DBA connection, then the schema in the new database,
        /// and raises <see cref="SchemaCreated"/>.
        /// </summary>
        protected override void DoWork(ReportProgress progressCallback)
        {
            IDbClient dbaClient = null;
            IDbClient newClient = null;
            try
            {
                // Result converts to bool in these checks; a failed step makes every later step
                // skip.
                Result result = CollectedData.DBAConnectionPool.TryGetClient(out dbaClient);
                IConnectionSettings newConnectionSettings = null;
                if (result)
                    result = CreateDbCreator(dbaClient.Type).TryCreateDatabase(dbaClient, CollectedData.CreateDatabaseInfo, progressCallback, out newConnectionSettings);
                // If the schema creator does not implement ITableNameProvider, the as-cast passes
                // null.
                if (result)
                    result = DbClientFactory.TryCreate(newConnectionSettings, _dbSchemaCreator as ITableNameProvider, out newClient);
                if (result)
                    result = newClient.TryConnect();
                // With no schema creator this step is skipped, but SchemaCreated is still raised.
                if (result && _dbSchemaCreator != null)
                    result = _dbSchemaCreator.TryCreate(newClient, progressCallback);
                if (result)
                    OnSchemaCreated(newClient);
                else
                    progressCallback(100, new DbProgessInfo(Properties.Resources.DatabaseCreation) { Result = result });
            }
            finally
            {
                // Runs even when a step throws, so the DBA client always goes back to the pool and
                // the new client is closed.
                CollectedData.DBAConnectionPool.ReturnClient(ref dbaClient);
                if (newClient != null)
                    newClient.Dispose();
            }
        }

        private static IDbCreator CreateDbCreator(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.MSSQL:
                    return new MsSqlClientDbCreator();
                case DbType.MSSQLAZURE:
                    return new MsSqlAzureClientDbCreator();
                case DbType.ORACLE:
                    return new OracleClientDbCreator();
                case DbType.DB2:
                    return new DB2ClientDbCreator();
                case DbType.MSSQLCE:
                    return new MsSqlCeClientDbCreator();
                // Every DbType not listed above, MySQL included, falls through to the MySQL
                // creator.
                default:
                    return new MySqlClientDbCreator();
            }
        }

        private void OnSchemaCreated(IDbClient dbClient)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // leave a null handler.
            var handler = SchemaCreated;
            if (handler != null)
            {
                handler(this, new DbSchemaCreatedEventArgs(dbClient));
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

        private IContainer components;

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExecutionProgressPage));
            contentPanel.SuspendLayout();
            SuspendLayout();


            resources.ApplyResources(subtitleLabel, "subtitleLabel");
            resources.ApplyResources(titleLabel, "titleLabel");

            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Name = "progressBar1";

            resources.ApplyResources(lvProgress, "lvProgress");
            lvProgress.HeaderStyle = ColumnHeaderStyle.None;
            lvProgress.Name = "lvProgress";
            lvProgress.SmallImageList = imgListProgress;
            lvProgress.UseCompatibleStateImageBehavior = false;
            lvProgress.View = View.Details;


            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ExecutionProgressPage";
            contentPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
