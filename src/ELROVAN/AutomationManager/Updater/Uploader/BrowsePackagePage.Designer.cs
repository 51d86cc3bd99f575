#region

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion


namespace ELROVAN.AutomationManager.Updater.Uploader;

public partial class BrowsePackagePage
{
    private IContainer components;
    private Label lblNuPkg;
    private TextBox txtNuPkgFile;
    private Button btnNuPkgFile;
    private ToolTip toolTip1;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowsePackagePage));
        this.lblNuPkg = new Label();
        this.txtNuPkgFile = new TextBox();
        this.btnNuPkgFile = new Button();
        this.toolTip1 = new ToolTip(this.components);
        this.SuspendLayout();
        //
        // Banner
        //
        this.Banner.BackgroundImage = null;
        this.Banner.ForeColor = Color.White;
        this.Banner.Margin = new Padding(4);
        this.Banner.Size = new Size(661, 80);
        this.Banner.Subtitle = "Choose the solution package to install";
        this.Banner.Title = "Select Solution Package";
        //
        // lblNuPkg
        //
        this.lblNuPkg.AutoSize = true;
        this.lblNuPkg.Location = new Point(4, 99);
        this.lblNuPkg.Margin = new Padding(4, 0, 4, 0);
        this.lblNuPkg.Name = "lblNuPkg";
        this.lblNuPkg.Size = new Size(124, 17);
        this.lblNuPkg.TabIndex = 3;
        this.lblNuPkg.Text = "Solution package:";
        //
        // txtNuPkgFile
        //
        this.txtNuPkgFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.txtNuPkgFile.Location = new Point(145, 95);
        this.txtNuPkgFile.Margin = new Padding(4);
        this.txtNuPkgFile.Name = "txtNuPkgFile";
        this.txtNuPkgFile.ReadOnly = true;
        this.txtNuPkgFile.Size = new Size(448, 24);
        this.txtNuPkgFile.TabIndex = 4;
        //
        // btnNuPkgFile
        //
        this.btnNuPkgFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.btnNuPkgFile.Location = new Point(603, 94);
        this.btnNuPkgFile.Margin = new Padding(4);
        this.btnNuPkgFile.Name = "btnNuPkgFile";
        this.btnNuPkgFile.Size = new Size(36, 30);
        this.btnNuPkgFile.TabIndex = 5;
        this.btnNuPkgFile.Text = "...";
        this.toolTip1.SetToolTip(this.btnNuPkgFile, "Browse for the solution package");
        this.btnNuPkgFile.UseVisualStyleBackColor = true;
        this.btnNuPkgFile.Click += new System.EventHandler(this.btnNuPkgFile_Click);
        //
        // BrowsePackagePage
        //
        this.AutoScaleDimensions = new SizeF(8f, 17f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.btnNuPkgFile);
        this.Controls.Add(this.txtNuPkgFile);
        this.Controls.Add(this.lblNuPkg);
        this.Margin = new Padding(4);
        this.MaximumSize = new Size(661, 654);
        this.MinimumSize = new Size(661, 392);
        this.Name = "BrowsePackagePage";
        this.Size = new Size(661, 392);
        this.SetActive += new CancelEventHandler(this.DisplayContent_SetInactive);
        this.Controls.SetChildIndex(this.Banner, 0);
        this.Controls.SetChildIndex(this.lblNuPkg, 0);
        this.Controls.SetChildIndex(this.txtNuPkgFile, 0);
        this.Controls.SetChildIndex(this.btnNuPkgFile, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
