/*
 * Runs a long task on a BackgroundWorker and shows its progress as rows in a ListView, with a
 * progress bar underneath. Moving forward onto the page locks the wizard's commands, clears the
 * list and starts the worker. The worker's DoWork handler then calls the overridable DoWork with a
 * callback. Each callback adds or updates the row keyed by the progress item's ID, sets that row's
 * status text and icon, and moves the bar. When the worker completes, its handlers are unhooked,
 * it is disposed and the commands are unlocked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalvoMex;
using ELROVAN.UI.Properties;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Base class for wizard pages that report a progress bar.
    /// </summary>
    public class WizardProgressPage : WizardInternalPageBase
    {
        /// <summary>
        /// One instance serves every hover, and Show is called on it directly at the cursor
        /// position.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip();

        /// <summary>
        /// A new worker is created on each forward activation and disposed in
        /// bw_RunWorkerCompleted.
        /// </summary>
        private BackgroundWorker _bw;

        /// <summary>
        /// Constructor for <see cref="WizardProgressPage"/>
        /// </summary>
        public WizardProgressPage()
        {
            InitializeComponent();

            // Sets up two untitled columns: the description (350 px) and the status text, which
            // the progress callback reads as SubItems[1].
            lvProgress.Clear();
            lvProgress.Columns.Add(String.Empty,350);
            lvProgress.Columns.Add(String.Empty, 120);
        }

        /// <summary>
        /// Returns true to indicate that this is the last page.
        /// </summary>
        public override bool IsFinishPage
        {
            get { return true; }
        }

        /// <summary>
        /// Always Disabled.
        /// </summary>
        public override WizardButtonState BackButtonState { get { return WizardButtonState.VisibleDisabled; } }

        /// <summary>
        /// Always Disabled.
        /// </summary>
        public override WizardButtonState CancelButtonState { get { return WizardButtonState.VisibleDisabled; } }

        /// <summary>
        /// Handler called when the page is first displayed.
        /// Override this to perform additional initialization.
        /// </summary>
        /// <param name="direction"></param>
        protected override void PageActivated(NavigationDirection direction)
        {
            // Only forward entry starts the task, so navigating back onto the page does not rerun
            // it.
            if (direction == NavigationDirection.Forward)
            {
                // The commands stay locked until bw_RunWorkerCompleted unlocks them.
                GetWizard().SetCommands(ELROVAN.UI.SetCommands.SetCommandsActions.Lock);

                lvProgress.Items.Clear();
            
            
                _bw = new BackgroundWorker {WorkerReportsProgress = true};
                _bw.DoWork += bw_DoWork;
                _bw.RunWorkerCompleted += bw_RunWorkerCompleted;

                _bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Must be implemented by derived pages to perform the 'long run' task.
        /// </summary>
        /// <param name="progressCallback"></param>
        protected virtual void DoWork(ReportProgress progressCallback)
        {
            
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e){
            try
            {
                // This runs on a thread-pool thread. Exceptions are handed to ExceptionHandler
                // here, and the completion handler still runs afterwards and unlocks the wizard.
                DoWork(OnProgressCallBack);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        private void OnProgressCallBack(int progressValue, IProgressInfo progressInfo)
        {
            // The callback is called from the worker thread, so every control update is wrapped in
            // InvokeEx on lvProgress.
            lvProgress.InvokeEx(() =>
            {
                var listViewItemName = progressInfo.ID.ToString();
                // Rows are keyed by the ID stored as Name, so repeated reports for one ID update a
                // single row; two reports with ID 7 give one row named "7".
                var item = lvProgress.Items.Find(listViewItemName, false).FirstOrDefault();
                if (item == null)
                {
                    item = new ListViewItem(progressInfo.Description) {Name = listViewItemName, ImageKey = @"info"};
                    // Adds an empty status cell so that SubItems[1] exists when a result arrives.
                    item.SubItems.AddRange(new[] { string.Empty });
                    lvProgress.Items.Add(item);
                }
                else
                {
                    if (item.Text.Equals(progressInfo.Description, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        item.Text = progressInfo.Description;
                    }
                }

                if (progressInfo.Result != null)
                {
                    // A result that converts to false shows the failure text formatted with its
                    // Error, while true shows OK. A null result leaves the status text and icon
                    // unchanged.
                    if ((bool)progressInfo.Result == false)
                    {
                        item.SubItems[1].Text = string.Format(Resources.WizardProgressPage_Failed, progressInfo.Result.Error);
                    }
                    else
                    {
                        item.SubItems[1].Text = Resources.WizardProgressPage_OK;
                    }

                    item.ImageKey = (bool)progressInfo.Result ? @"tick" : @"cross";
                }

                item.EnsureVisible();
                lvProgress.Refresh();
                // The value must lie within the bar's Minimum..Maximum, or the ProgressBar setter
                // throws.
                progressBar1.Value = progressValue;
                progressBar1.Refresh();
            });

        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unhooking and disposing the worker here lets the next forward activation start with
            // a fresh one.
            _bw.RunWorkerCompleted -= bw_RunWorkerCompleted;
            _bw.DoWork -= bw_DoWork;
            _bw.Dispose();
            GetWizard().SetCommands(ELROVAN.UI.SetCommands.SetCommandsActions.UnLock);
         }

        /// <summary>
        /// Starts off-screen so that the first mouse move always hit-tests.
        /// </summary>
        private System.Drawing.Point mLastPos = new System.Drawing.Point(-1, -1);

        private void lvProgress_MouseMove(object sender, MouseEventArgs e)
        {
            // Ignores MouseMove events repeated at the same point, so the tooltip is not reshown.
            if (mLastPos != e.Location)
            {
                var testInfo = lvProgress.HitTest(e.X, e.Y);
                if (testInfo != null)
                {
                    var item = testInfo.Item;
                    if (item != null)
                    {
                        var subItem = testInfo.SubItem;
                        if (subItem != null)
                        {
                            _toolTip.ToolTipTitle = string.Empty;
                            // Shows the hovered cell's text at the cursor for 20000 ms.
                            _toolTip.Show(testInfo.SubItem.Text, testInfo.Item.ListView, e.X, e.Y, 20000);
                        }
                        else
                        {
                            // Clears the tooltip when the cursor is over a row but not over a
                            // cell.
                            _toolTip.SetToolTip(lvProgress, String.Empty);
                        }
                    }
                    else
                    {
                        // Clears the tooltip when no row is under the cursor.
                        _toolTip.SetToolTip(lvProgress, String.Empty);
                    }
                }
            }
            mLastPos = e.Location;
        }

        #region Disposal Code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        #endregion Disposal Code

        #region Designer Code

        #region Private Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardProgressPage));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lvProgress = new System.Windows.Forms.ListView();
            this.imgListProgress = new System.Windows.Forms.ImageList(this.components);
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.lvProgress);
            this.contentPanel.Controls.Add(this.progressBar1);
            // 
            // subtitleLabel
            // 
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // lvProgress
            // 
            resources.ApplyResources(this.lvProgress, "lvProgress");
            this.lvProgress.FullRowSelect = true;
            this.lvProgress.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvProgress.Name = "lvProgress";
            this.lvProgress.SmallImageList = this.imgListProgress;
            this.lvProgress.UseCompatibleStateImageBehavior = false;
            this.lvProgress.View = System.Windows.Forms.View.Details;
            this.lvProgress.MouseMove += new MouseEventHandler(lvProgress_MouseMove);
            // 
            // imgListProgress
            // 
            this.imgListProgress.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListProgress.ImageStream")));
            this.imgListProgress.TransparentColor = System.Drawing.Color.Transparent;
            this.imgListProgress.Images.SetKeyName(0, "info");
            this.imgListProgress.Images.SetKeyName(1, "cross");
            this.imgListProgress.Images.SetKeyName(2, "tick");
            // 
            // WizardProgressPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WizardProgressPage";
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Private Methods

        protected ProgressBar progressBar1;

        protected ListView lvProgress;
        protected ImageList imgListProgress;
        #endregion Designer Code
    }
}
