namespace ELROVAN.DataAccess.UI
{
    public partial class DatabaseConfig
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.lblDBType = new System.Windows.Forms.Label();
            this.cbDBType = new System.Windows.Forms.ComboBox();
            this.lblDBServer = new System.Windows.Forms.Label();
            this.cbDBServer = new System.Windows.Forms.ComboBox();
            this.chkWindowsAuthentication = new System.Windows.Forms.CheckBox();
            this.lblLogin = new System.Windows.Forms.Label();
            this.txtDBUser = new System.Windows.Forms.TextBox();
            this.txtDBWinUser = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtDBPassword = new System.Windows.Forms.TextBox();
            this.txtDBWinPassword = new System.Windows.Forms.TextBox();
            this.lblDBName = new System.Windows.Forms.Label();
            this.cbDBName = new System.Windows.Forms.ComboBox();
            this.lblEncryption = new System.Windows.Forms.Label();
            this.cbDBProtocolEncryption = new System.Windows.Forms.ComboBox();
            this.GroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupBox1
            // 
            this.GroupBox1.Controls.Add(this.lblDBType);
            this.GroupBox1.Controls.Add(this.cbDBType);
            this.GroupBox1.Controls.Add(this.lblDBServer);
            this.GroupBox1.Controls.Add(this.cbDBServer);
            this.GroupBox1.Controls.Add(this.chkWindowsAuthentication);
            this.GroupBox1.Controls.Add(this.lblLogin);
            this.GroupBox1.Controls.Add(this.txtDBUser);
            this.GroupBox1.Controls.Add(this.txtDBWinUser);
            this.GroupBox1.Controls.Add(this.lblPassword);
            this.GroupBox1.Controls.Add(this.txtDBPassword);
            this.GroupBox1.Controls.Add(this.txtDBWinPassword);
            this.GroupBox1.Controls.Add(this.lblDBName);
            this.GroupBox1.Controls.Add(this.cbDBName);
            this.GroupBox1.Controls.Add(this.lblEncryption);
            this.GroupBox1.Controls.Add(this.cbDBProtocolEncryption);
            this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupBox1.Location = new System.Drawing.Point(0, 0);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(444, 207);
            this.GroupBox1.TabIndex = 0;
            this.GroupBox1.TabStop = false;
            // 
            // lblDBType
            // 
            this.lblDBType.AutoSize = true;
            this.lblDBType.Location = new System.Drawing.Point(12, 23);
            this.lblDBType.Name = "lblDBType";
            this.lblDBType.Text = "Database type:";
            // 
            // cbDBType
            // 
            this.cbDBType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDBType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDBType.Location = new System.Drawing.Point(150, 20);
            this.cbDBType.Name = "cbDBType";
            this.cbDBType.Size = new System.Drawing.Size(282, 21);
            this.cbDBType.TabIndex = 1;
            this.cbDBType.SelectedIndexChanged += new System.EventHandler(this.cbDBType_SelectedIndexChanged);
            this.cbDBType.Leave += new System.EventHandler(this.cbDBType_Leave);
            // 
            // lblDBServer
            // 
            this.lblDBServer.AutoSize = true;
            this.lblDBServer.Location = new System.Drawing.Point(12, 50);
            this.lblDBServer.Name = "lblDBServer";
            this.lblDBServer.Text = "Database server:";
            // 
            // cbDBServer
            // 
            this.cbDBServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDBServer.Location = new System.Drawing.Point(150, 47);
            this.cbDBServer.Name = "cbDBServer";
            this.cbDBServer.Size = new System.Drawing.Size(282, 21);
            this.cbDBServer.TabIndex = 2;
            this.cbDBServer.DropDown += new System.EventHandler(this.cbDBServer_DropDown);
            this.cbDBServer.TextChanged += new System.EventHandler(this.cbDBServer_TextChanged);
            this.cbDBServer.Leave += new System.EventHandler(this.cbDBServer_Leave);
            // 
            // chkWindowsAuthentication
            // 
            this.chkWindowsAuthentication.AutoSize = true;
            this.chkWindowsAuthentication.Location = new System.Drawing.Point(150, 76);
            this.chkWindowsAuthentication.Name = "chkWindowsAuthentication";
            this.chkWindowsAuthentication.TabIndex = 3;
            this.chkWindowsAuthentication.Text = "Use Windows authentication";
            this.chkWindowsAuthentication.UseVisualStyleBackColor = true;
            this.chkWindowsAuthentication.CheckedChanged += new System.EventHandler(this.chkWindowsAuthentication_CheckedChanged);
            this.chkWindowsAuthentication.Leave += new System.EventHandler(this.chkWindowsAuthentication_Leave);
            // 
            // lblLogin
            // 
            this.lblLogin.AutoSize = true;
            this.lblLogin.Location = new System.Drawing.Point(12, 104);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Text = "Login:";
            // 
            // txtDBUser
            // 
            this.txtDBUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDBUser.Location = new System.Drawing.Point(150, 101);
            this.txtDBUser.Name = "txtDBUser";
            this.txtDBUser.Size = new System.Drawing.Size(282, 21);
            this.txtDBUser.TabIndex = 4;
            this.txtDBUser.Enter += new System.EventHandler(this.txtDBUser_Enter);
            this.txtDBUser.MouseUp += new System.Windows.Forms.MouseEventHandler(this.txtDBUser_MouseUp);
            this.txtDBUser.TextChanged += new System.EventHandler(this.txtDBUser_TextChanged);
            this.txtDBUser.Leave += new System.EventHandler(this.txtDBUser_Leave);
            // 
            // txtDBWinUser
            // 
            this.txtDBWinUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDBWinUser.Location = new System.Drawing.Point(150, 101);
            this.txtDBWinUser.Name = "txtDBWinUser";
            this.txtDBWinUser.ReadOnly = true;
            this.txtDBWinUser.Size = new System.Drawing.Size(282, 21);
            this.txtDBWinUser.TabStop = false;
            this.txtDBWinUser.Visible = false;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 131);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password:";
            // 
            // txtDBPassword
            // 
            this.txtDBPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDBPassword.Location = new System.Drawing.Point(150, 128);
            this.txtDBPassword.Name = "txtDBPassword";
            this.txtDBPassword.Size = new System.Drawing.Size(282, 21);
            this.txtDBPassword.TabIndex = 5;
            this.txtDBPassword.UseSystemPasswordChar = true;
            this.txtDBPassword.Enter += new System.EventHandler(this.txtDBPassword_Enter);
            this.txtDBPassword.MouseUp += new System.Windows.Forms.MouseEventHandler(this.txtDBPassword_MouseUp);
            this.txtDBPassword.TextChanged += new System.EventHandler(this.txtDBPassword_TextChanged);
            this.txtDBPassword.Leave += new System.EventHandler(this.txtDBPassword_Leave);
            // 
            // txtDBWinPassword
            // 
            this.txtDBWinPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDBWinPassword.Location = new System.Drawing.Point(150, 128);
            this.txtDBWinPassword.Name = "txtDBWinPassword";
            this.txtDBWinPassword.ReadOnly = true;
            this.txtDBWinPassword.Size = new System.Drawing.Size(282, 21);
            this.txtDBWinPassword.TabStop = false;
            this.txtDBWinPassword.Text = "**************";
            this.txtDBWinPassword.Visible = false;
            // 
            // lblDBName
            // 
            this.lblDBName.AutoSize = true;
            this.lblDBName.Location = new System.Drawing.Point(12, 158);
            this.lblDBName.Name = "lblDBName";
            this.lblDBName.Text = "Database name:";
            // 
            // cbDBName
            // 
            this.cbDBName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDBName.Location = new System.Drawing.Point(150, 155);
            this.cbDBName.Name = "cbDBName";
            this.cbDBName.Size = new System.Drawing.Size(282, 21);
            this.cbDBName.TabIndex = 6;
            this.cbDBName.TextChanged += new System.EventHandler(this.cbDBName_TextChanged);
            // 
            // lblEncryption
            // 
            this.lblEncryption.AutoSize = true;
            this.lblEncryption.Location = new System.Drawing.Point(12, 185);
            this.lblEncryption.Name = "lblEncryption";
            this.lblEncryption.Text = "Protocol encryption:";
            // 
            // cbDBProtocolEncryption
            // 
            this.cbDBProtocolEncryption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDBProtocolEncryption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDBProtocolEncryption.Location = new System.Drawing.Point(150, 182);
            this.cbDBProtocolEncryption.Name = "cbDBProtocolEncryption";
            this.cbDBProtocolEncryption.Size = new System.Drawing.Size(282, 21);
            this.cbDBProtocolEncryption.TabIndex = 7;
            this.cbDBProtocolEncryption.SelectedIndexChanged += new System.EventHandler(this.cbDBProtocolEncryption_SelectedIndexChanged);
            // 
            // DatabaseConfig
            // 
            this.Controls.Add(this.GroupBox1);
            this.MinimumSize = new System.Drawing.Size(444, 207);
            this.Name = "DatabaseConfig";
            this.Size = new System.Drawing.Size(444, 207);
            this.Load += new System.EventHandler(this.DatabaseConfig_Load);
            this.GroupBox1.ResumeLayout(false);
            this.GroupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
