using System.Windows.Forms;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
    partial class PackageSelectPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageSelectPage));
            this.lblExtractionPath = new System.Windows.Forms.Label();
            this.txtExtractionPath = new System.Windows.Forms.TextBox();
            this.btnExtractionPath = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.bbFinalText1 = new System.Windows.Forms.Label();
            this.SelectorConnector = new System.Windows.Forms.RadioButton();
            this.SelectorBuildingblock = new System.Windows.Forms.RadioButton();
            this.SelectorSamples = new System.Windows.Forms.RadioButton();
            this.lblExtracting = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.BackgroundImage = null;
            this.Banner.ForeColor = System.Drawing.Color.White;
            this.Banner.Size = new System.Drawing.Size(496, 61);
            this.Banner.Subtitle = global::AddOnImporter.Properties.Resources.PackageSelectPage;
            this.Banner.Title = global::AddOnImporter.Properties.Resources.PackageSelectPageTitle;
            // 
            // lblExtractionPath
            // 
            this.lblExtractionPath.AutoSize = true;
            this.lblExtractionPath.Location = new System.Drawing.Point(3, 186);
            this.lblExtractionPath.Name = "lblExtractionPath";
            this.lblExtractionPath.Size = new System.Drawing.Size(100, 13);
            this.lblExtractionPath.TabIndex = 3;
            this.lblExtractionPath.Text = "Extraction location:";
            this.lblExtractionPath.Visible = false;
            // 
            // txtExtractionPath
            // 
            this.txtExtractionPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExtractionPath.Location = new System.Drawing.Point(100, 183);
            this.txtExtractionPath.Name = "txtExtractionPath";
            this.txtExtractionPath.ReadOnly = true;
            this.txtExtractionPath.Size = new System.Drawing.Size(337, 21);
            this.txtExtractionPath.TabIndex = 4;
            this.txtExtractionPath.Text = global::AddOnImporter.Properties.Resources.ExtractionPathDefault;
            this.txtExtractionPath.Visible = false;
            this.txtExtractionPath.TextChanged += new System.EventHandler(this.FolderAlreadyExists);
            // 
            // btnExtractionPath
            // 
            this.btnExtractionPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExtractionPath.Location = new System.Drawing.Point(442, 180);
            this.btnExtractionPath.Name = "btnExtractionPath";
            this.btnExtractionPath.Size = new System.Drawing.Size(51, 23);
            this.btnExtractionPath.TabIndex = 5;
            this.btnExtractionPath.Text = global::AddOnImporter.Properties.Resources.ExtractionPathDefault;
            this.btnExtractionPath.UseVisualStyleBackColor = true;
            this.btnExtractionPath.Visible = false;
            this.btnExtractionPath.Click += new System.EventHandler(this.btnExtractionPath_Click);
            // 
            // bbFinalText1
            // 
            this.bbFinalText1.AutoSize = true;
            this.bbFinalText1.ForeColor = System.Drawing.Color.Green;
            this.bbFinalText1.Location = new System.Drawing.Point(3, 253);
            this.bbFinalText1.Name = "bbFinalText1";
            this.bbFinalText1.Size = new System.Drawing.Size(260, 13);
            this.bbFinalText1.TabIndex = 6;
            this.bbFinalText1.Text = global::AddOnImporter.Properties.Resources.BuildingblockExtractSuccess;
            this.bbFinalText1.Visible = false;
            // 
            // SelectorConnector
            // 
            this.SelectorConnector.AutoSize = true;
            this.SelectorConnector.Checked = true;
            this.SelectorConnector.Location = new System.Drawing.Point(5, 83);
            this.SelectorConnector.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SelectorConnector.Name = "SelectorConnector";
            this.SelectorConnector.Size = new System.Drawing.Size(121, 17);
            this.SelectorConnector.TabIndex = 9;
            this.SelectorConnector.TabStop = true;
            this.SelectorConnector.Text = "Import a Connector";
            this.SelectorConnector.UseVisualStyleBackColor = true;
            this.SelectorConnector.Enabled = false;
            // 
            // SelectorBuildingblock
            // 
            this.SelectorBuildingblock.AutoSize = true;
            this.SelectorBuildingblock.Location = new System.Drawing.Point(5, 115);
            this.SelectorBuildingblock.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SelectorBuildingblock.Name = "SelectorBuildingblock";
            this.SelectorBuildingblock.Size = new System.Drawing.Size(134, 17);
            this.SelectorBuildingblock.TabIndex = 10;
            this.SelectorBuildingblock.Text = "Import a Building Block";
            this.SelectorBuildingblock.UseVisualStyleBackColor = true;
            this.SelectorBuildingblock.Enabled = false;
            // 
            // SelectorSamples
            // 
            this.SelectorSamples.AutoSize = true;
            this.SelectorSamples.Location = new System.Drawing.Point(5, 148);
            this.SelectorSamples.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SelectorSamples.Name = "SelectorSamples";
            this.SelectorSamples.Size = new System.Drawing.Size(110, 17);
            this.SelectorSamples.TabIndex = 11;
            this.SelectorSamples.Text = "Import Samples";
            this.SelectorSamples.UseVisualStyleBackColor = true;
            this.SelectorSamples.Enabled = false;
            // 
            // lblExtracting
            // 
            this.lblExtracting.AutoSize = true;
            this.lblExtracting.ForeColor = System.Drawing.Color.Red;
            this.lblExtracting.Location = new System.Drawing.Point(4, 216);
            this.lblExtracting.Name = "lblExtracting";
            this.lblExtracting.Size = new System.Drawing.Size(71, 13);
            this.lblExtracting.TabIndex = 12;
            this.lblExtracting.Text = "Please wait...";
            this.lblExtracting.Visible = false;
            // 
            // PackageSelectPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblExtracting);
            this.Controls.Add(this.SelectorSamples);
            this.Controls.Add(this.SelectorBuildingblock);
            this.Controls.Add(this.SelectorConnector);
            this.Controls.Add(this.bbFinalText1);
            this.Controls.Add(this.btnExtractionPath);
            this.Controls.Add(this.txtExtractionPath);
            this.Controls.Add(this.lblExtractionPath);
            this.Name = "PackageSelectPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.CheckPackage);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.lblExtractionPath, 0);
            this.Controls.SetChildIndex(this.txtExtractionPath, 0);
            this.Controls.SetChildIndex(this.btnExtractionPath, 0);
            this.Controls.SetChildIndex(this.bbFinalText1, 0);
            this.Controls.SetChildIndex(this.SelectorConnector, 0);
            this.Controls.SetChildIndex(this.SelectorBuildingblock, 0);
            this.Controls.SetChildIndex(this.SelectorSamples, 0);
            this.Controls.SetChildIndex(this.lblExtracting, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblExtractionPath;
        private System.Windows.Forms.TextBox txtExtractionPath;
        private System.Windows.Forms.Button btnExtractionPath;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label bbFinalText1;
        private RadioButton SelectorConnector;
        private RadioButton SelectorBuildingblock;
        private RadioButton SelectorSamples;
        private Label lblExtracting;
    }
}
