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

        public event EventHandler<DbSchemaCreatedEventArgs> SchemaCreated;

        public ExecutionProgressPage(IDbSchemaCreator dbSchemaCreator)
        {
            this.InitializeComponent();

            IDbSchemaCreator creator = dbSchemaCreator;
            this._dbSchemaCreator = creator;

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

        private void OnSchemaCreated(IDbClient dbClient)
        {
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
        private ProgressBar progressBar1;
        private ListView lvProgress;
        private ImageList imgListProgress;

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExecutionProgressPage));
            progressBar1 = new ProgressBar();
            lvProgress = new ListView();
            imgListProgress = new ImageList(components);
            contentPanel.SuspendLayout();
            SuspendLayout();

            contentPanel.Controls.Add(lvProgress);
            contentPanel.Controls.Add(progressBar1);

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

            imgListProgress.ImageStream = (ImageListStreamer)resources.GetObject("imgListProgress.ImageStream");
            imgListProgress.TransparentColor = Color.Transparent;
            imgListProgress.Images.SetKeyName(0, "check_mark.gif");
            imgListProgress.Images.SetKeyName(1, "Transparent1x1.gif");
            imgListProgress.Images.SetKeyName(2, "warning_red.ico");

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ExecutionProgressPage";
            contentPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
