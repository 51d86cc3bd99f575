namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    partial class OracleDbFilesPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.Label Label22;
        internal System.Windows.Forms.TextBox txtDataFile;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.NumericUpDown nudAutoGrowDataFile;
        private System.Windows.Forms.NumericUpDown nudDataFileSize;
        internal System.Windows.Forms.Label Label17;
        internal System.Windows.Forms.Label Label14;
        internal System.Windows.Forms.Label Label13;
        internal System.Windows.Forms.Label Label12;
        private System.Windows.Forms.RadioButton rbUseTableSpace;
        private System.Windows.Forms.RadioButton rbCreateTableSpace;
        private System.Windows.Forms.ComboBox cboSelectTablespace;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtTablespace;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OracleDbFilesPage));
            this.button1 = new System.Windows.Forms.Button();
            this.Label17 = new System.Windows.Forms.Label();
            this.nudAutoGrowDataFile = new System.Windows.Forms.NumericUpDown();
            this.nudDataFileSize = new System.Windows.Forms.NumericUpDown();
            this.Label22 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Label14 = new System.Windows.Forms.Label();
            this.Label13 = new System.Windows.Forms.Label();
            this.Label12 = new System.Windows.Forms.Label();
            this.rbCreateTableSpace = new System.Windows.Forms.RadioButton();
            this.rbUseTableSpace = new System.Windows.Forms.RadioButton();
            this.cboSelectTablespace = new System.Windows.Forms.ComboBox();
            this.txtTablespace = new System.Windows.Forms.TextBox();
            this.txtDataFile = new System.Windows.Forms.TextBox();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowDataFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDataFileSize)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            // 
            // Label17
            // 
            resources.ApplyResources(this.Label17, "Label17");
            this.Label17.Name = "Label17";
            // 
            // nudAutoGrowDataFile
            // 
            resources.ApplyResources(this.nudAutoGrowDataFile, "nudAutoGrowDataFile");
            this.nudAutoGrowDataFile.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudAutoGrowDataFile.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudAutoGrowDataFile.Name = "nudAutoGrowDataFile";
            this.nudAutoGrowDataFile.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // nudDataFileSize
            // 
            resources.ApplyResources(this.nudDataFileSize, "nudDataFileSize");
            this.nudDataFileSize.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudDataFileSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDataFileSize.Name = "nudDataFileSize";
            this.nudDataFileSize.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // Label22
            // 
            resources.ApplyResources(this.Label22, "Label22");
            this.Label22.Name = "Label22";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // Label14
            // 
            resources.ApplyResources(this.Label14, "Label14");
            this.Label14.Name = "Label14";
            // 
            // Label13
            // 
            resources.ApplyResources(this.Label13, "Label13");
            this.Label13.Name = "Label13";
            // 
            // Label12
            // 
            resources.ApplyResources(this.Label12, "Label12");
            this.Label12.Name = "Label12";
            // 
            // rbCreateTableSpace
            // 
            resources.ApplyResources(this.rbCreateTableSpace, "rbCreateTableSpace");
            this.rbCreateTableSpace.Checked = true;
            this.rbCreateTableSpace.Name = "rbCreateTableSpace";
            this.rbCreateTableSpace.TabStop = true;
            this.rbCreateTableSpace.UseVisualStyleBackColor = true;
            this.rbCreateTableSpace.CheckedChanged += new System.EventHandler(this.rbCreateTableSpace_CheckedChanged);
            // 
            // rbUseTableSpace
            // 
            resources.ApplyResources(this.rbUseTableSpace, "rbUseTableSpace");
            this.rbUseTableSpace.Name = "rbUseTableSpace";
            this.rbUseTableSpace.TabStop = false;
            this.rbUseTableSpace.UseVisualStyleBackColor = true;
            this.rbUseTableSpace.CheckedChanged += new System.EventHandler(this.rbUseTableSpace_CheckedChanged);
            // 
            // cboSelectTablespace
            // 
            this.cboSelectTablespace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSelectTablespace.FormattingEnabled = true;
            resources.ApplyResources(this.cboSelectTablespace, "cboSelectTablespace");
            this.cboSelectTablespace.Name = "cboSelectTablespace";
            // 
            // txtTablespace
            // 
            resources.ApplyResources(this.txtTablespace, "txtTablespace");
            this.txtTablespace.Name = "txtTablespace";
            // 
            // txtDataFile
            // 
            resources.ApplyResources(this.txtDataFile, "txtDataFile");
            this.txtDataFile.Name = "txtDataFile";
            // 
            // OracleDbFilesPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "OracleDbFilesPage";
            this.contentPanel.Controls.Add(this.cboSelectTablespace);
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.txtTablespace);
            this.contentPanel.Controls.Add(this.rbUseTableSpace);
            this.contentPanel.Controls.Add(this.rbCreateTableSpace);
            this.contentPanel.Controls.Add(this.nudAutoGrowDataFile);
            this.contentPanel.Controls.Add(this.nudDataFileSize);
            this.contentPanel.Controls.Add(this.Label22);
            this.contentPanel.Controls.Add(this.txtDataFile);
            this.contentPanel.Controls.Add(this.Label17);
            this.contentPanel.Controls.Add(this.Label14);
            this.contentPanel.Controls.Add(this.Label13);
            this.contentPanel.Controls.Add(this.Label12);
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAutoGrowDataFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDataFileSize)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
