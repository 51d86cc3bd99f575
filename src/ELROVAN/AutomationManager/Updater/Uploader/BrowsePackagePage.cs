/*
 * Lets the user pick a solution package file on a wizard page and loads it into
 * AddOnImporter.PackageResource. When the page is shown, its SetActive event enables only Back;
 * the browse handler then enables Next or Back depending on the dialog result and the load
 * outcome.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ELROVAN.AutomationManager.Updater.V2;
using ELROVAN.UI.Wizard;

#endregion


namespace ELROVAN.AutomationManager.Updater.Uploader;

public partial class BrowsePackagePage : InternalWizardPage
{
    private bool _initialized;

    public BrowsePackagePage()
    {
        this.InitializeComponent();
    }

    private void DisplayContent_SetInactive()
    {
        SetWizardButtons(WizardButtons.Back);
    }

    private void DisplayContent_SetInactive(object sender, CancelEventArgs e)
    {
        DisplayContent_SetInactive();
    }

    private void DisplayContent_SetActive()
    {
        SetWizardButtons(WizardButtons.Next);
    }

    private void btnNuPkgFile_Click(object sender, EventArgs e)
    {
        string previousFile = null;
        using OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Title = ("Locate solution file.");
        openFileDialog.Filter = ("Quamenia Marketplace Solutions|*.ps1|Nuget Packages|*.nupkg");
        openFileDialog.CheckFileExists = (true);
        previousFile = this.txtNuPkgFile.Text;
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            // Choosing a different file cleans up the previously loaded package before the new one
            // loads; reselecting the same path keeps it.
            if (!string.IsNullOrEmpty(previousFile) && !previousFile.Equals(openFileDialog.FileName) && (AddOnImporter.PackageResource.Package != null))
            {
                AddOnImporter.PackageResource.Package.CleanUp();
            }

            this.txtNuPkgFile.Text = openFileDialog.FileName;
            // On failure the path stays in the text box, but Next is not enabled.
            if (!AddOnImporter.PackageResource.InitializeFromLocation(openFileDialog.FileName))
            {
                MessageBox.Show("Solution package is invalid.", "Package Invalid", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                this.DisplayContent_SetActive();
            }
        }
        else if (File.Exists(this.txtNuPkgFile.Text) && (AddOnImporter.PackageResource.Package != null))
        {
            this.DisplayContent_SetActive();
        }
        else
        {
            this.DisplayContent_SetInactive();
        }
    }
}
