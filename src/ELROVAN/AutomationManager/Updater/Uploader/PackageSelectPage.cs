/*
 * Drives one wizard page that shows which kind of add-on package is loaded and, for building
 * blocks and samples, lets the user extract its content. When the page becomes active,
 * CheckPackage reads the flags on PackageManager.Package, checks and enables the matching radio
 * button, shows or hides the extraction controls and sets the wizard buttons. For building blocks
 * and samples, Next stays off until btnExtractionPath_Click extracts successfully, opens the
 * target folder and enables only Next. On Next, RoutingSkip sends any package that is not a
 * connector straight to ImportPage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ELROVAN.UI.Wizard;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
    public partial class PackageSelectPage : InternalWizardPage
    {
        private bool _initialized;

        /// <summary>
        /// Hooks RoutingSkip to WizardNext after the designer code has built the controls, so
        /// routing applies to each Next press from this page.
        /// </summary>
        public PackageSelectPage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            // Add any initialization after the InitializeComponent() call.
            this.WizardNext += this.RoutingSkip;
        }

        /// <summary>
        /// Leaves only Back enabled; used while a building block or samples package still has to be
        /// extracted, or after a failed attempt.
        /// </summary>
        private void DisplayContent_SetInactive()
        {
            SetWizardButtons((ELROVAN.UI.Wizard.WizardButtons.Back));
        }

        /// <summary>
        /// Disables the extract button and every wizard button so nothing on the page can be
        /// pressed while extraction runs.
        /// </summary>
        private void DisplayContent_SetInactive_None()
        {
            btnExtractionPath.Enabled = false;
            SetWizardButtons((ELROVAN.UI.Wizard.WizardButtons.None));
        }

        /// <summary>
        /// Connectors follow the wizard's default next page; any other package type jumps to the
        /// page named ImportPage.
        /// </summary>
        private void RoutingSkip(object sender, ELROVAN.UI.Wizard.WizardPageEventArgs wizardPageEventArgs)
        {
            if(!PackageManager.Package.IsConnector)
            {
                wizardPageEventArgs.NewPage = "ImportPage";
            }
        }

        private void DisplayContent_SetInactive(object sender, CancelEventArgs e)
        {
            SetWizardButtons((ELROVAN.UI.Wizard.WizardButtons.Back));
        }

        private void DisplayContent_SetActive()
        {
            SetWizardButtons((ELROVAN.UI.Wizard.WizardButtons.Back | ELROVAN.UI.Wizard.WizardButtons.Next));
        }

        /// <summary>
        /// Runs on each TextChanged of txtExtractionPath, including the assignments in
        /// CheckPackage; it tests the package's extraction path, not the box's text, and only
        /// warns, letting the user go on.
        /// </summary>
        private void FolderAlreadyExists(object sender, EventArgs e)
        {
            if (!Directory.Exists(PackageManager.Package.PackageExtractionPath))
                return;

            MessageBox.Show(string.Format(AddOnImporter.Properties.Resources.ExtractionFolderExists, PackageManager.Package.PackageExtractionPath, Environment.NewLine), "Folder exists", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void CheckPackage(object sender, CancelEventArgs cancelEventArgs)
        {
            // The three checks are independent ifs, so a package with several flags set ends up
            // with the controls and buttons of the last matching block.
            if(PackageManager.Package.IsBuildingBlock)
            {

                SelectorBuildingblock.Checked = true;

                txtExtractionPath.Enabled = false;
                btnExtractionPath.Visible = true;

                // Assigning the text raises TextChanged when the value differs, which can show the
                // folder-exists warning if that folder is already on disk.
                txtExtractionPath.Text = PackageManager.Package.PackageExtractionPath;

                SelectorBuildingblock.Enabled = true;
                SelectorSamples.Enabled = false;
                SelectorConnector.Enabled = false;

                lblExtractionPath.Visible = true;
                txtExtractionPath.Visible = true;

                bbFinalText1.Text = AddOnImporter.Properties.Resources.BuildingblockExtractSuccess;

                // Next stays off until extraction succeeds in btnExtractionPath_Click.
                DisplayContent_SetInactive();
            }

            if(PackageManager.Package.IsConnector)
            {
                SelectorConnector.Checked = true;

                SelectorConnector.Enabled = true;
                SelectorBuildingblock.Enabled = false;

                txtExtractionPath.Visible = false;
                btnExtractionPath.Visible = false;
                SelectorSamples.Enabled = false;
                lblExtractionPath.Visible = false;

                // Connectors need no extraction, so Next is offered at once and RoutingSkip keeps
                // them on the default route.
                DisplayContent_SetActive();
            }

            if(PackageManager.Package.IsSamples)
            {
                SelectorSamples.Checked = true;

                SelectorSamples.Enabled = true;
                SelectorBuildingblock.Enabled = false;
                SelectorConnector.Enabled = false;

                txtExtractionPath.Visible = true;
                txtExtractionPath.Enabled = false;
                btnExtractionPath.Visible = true;
                lblExtractionPath.Visible = true;

                txtExtractionPath.Text = PackageManager.Package.PackageExtractionPath;

                bbFinalText1.Text = AddOnImporter.Properties.Resources.SamplesExtractSuccess;

                DisplayContent_SetInactive();
            }
        }

        private void btnExtractionPath_Click(object sender, EventArgs e)
        {
            // Locks the page, including Cancel, before extracting, so the wizard cannot move on
            // during the extraction.
            this.DisplayContent_SetInactive_None();
            this.EnableCancelButton(false);

            this.lblExtracting.Visible = true;

            string reason;
            string title;

            if (!AddOnImporter.PackageResource.ExtractContent(out reason))
            {
                string text = AddOnImporter.Properties.Resources.ErrorPackageExtraction;
                // A non-empty reason from ExtractContent replaces the generic error text.
                if (!string.IsNullOrEmpty(reason))
                    text = reason;

                title = PackageManager.Package.IsSamples
                    ? AddOnImporter.Properties.Resources.ExtractDialogTitleSamples
                    : AddOnImporter.Properties.Resources.ExtractDialogTitleBuildingblock;
                MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                // Restores the pre-extraction state so the user can retry.
                lblExtracting.Visible = false;
                btnExtractionPath.Enabled = true;
                this.EnableCancelButton(true);
                this.DisplayContent_SetInactive();
            }
            else
            {
                lblExtracting.Visible = false;

                this.bbFinalText1.Visible = true;
                btnExtractionPath.Enabled = false;
                SetWizardButtons(WizardButtons.None);

                if (Environment.OSVersion.Platform.IsUnix()) // no explorer.exe: the desktop's own opener, if there is one
                    GalvoMex.FileOperations.Execute(new ProcessStartInfo(PackageManager.Package.PackageExtractionPath) { UseShellExecute = true }, false, out Process _);
                else
                    Process.Start("explorer.exe", @PackageManager.Package.PackageExtractionPath);

                // Keeps the wizard window above other windows, including the folder window just
                // opened.
                ParentForm.TopMost = true;

                // Only Next is left enabled, so Back is no longer offered after a successful
                // extraction.
                this.SetWizardButtons((WizardButtons.Next));
            }
        }
    }
}
