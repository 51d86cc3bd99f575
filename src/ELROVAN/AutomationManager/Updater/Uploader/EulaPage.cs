/*
 * Shows a license text as a wizard page and lets the user move on only after choosing the accept
 * option. Each activation resets the choice to not accepted, shows only Back, and loads the
 * embedded RTF into the read-only box. The two radio buttons' handlers switch the wizard buttons
 * when the choice changes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AddOnImporter.Properties;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
    public class EulaPage : ELROVAN.UI.Wizard.InternalWizardPage
    {
        private System.ComponentModel.IContainer components;
        private RichTextBox rtbEula;
        private RadioButton rbtNotAccept;
        private RadioButton rbtAccept;

        public EulaPage()
        {
            InitializeComponent();

            // These resource strings overwrite the banner and option texts set in
            // InitializeComponent, which must run first so the controls exist.
            Banner.Title = Resources.Eula_Title;
            Banner.Subtitle = Resources.Eula_SubTitle;
            rbtNotAccept.Text = Resources.Eula_OptionNotAccept;
            rbtAccept.Text = Resources.Eula_OptionAccept;
        }

        private void EulaPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The explicit SetWizardButtons call below is still needed, because no CheckedChanged
            // fires if not-accept was already checked.
            rbtNotAccept.Checked = true;

            SetWizardButtons(ELROVAN.UI.Wizard.WizardButtons.Back);

            var assembly = Assembly.GetExecutingAssembly();
            string resource = string.Format("{0}.RTF.Eula.rtf", "AddOnImporter");
            // A missing resource gives null, and the box keeps whatever it showed before.
            Stream stream = assembly.GetManifestResourceStream(resource);

            if (stream != null)
            {
                rtbEula.LoadFile(stream, RichTextBoxStreamType.RichText);
                stream.Dispose();
            }

            ActiveControl = rbtNotAccept;
        }

        private void rbtNotAccept_CheckedChanged(object sender, EventArgs e)
        {
            SetWizardButtons(ELROVAN.UI.Wizard.WizardButtons.Back);
        }

        private void rbtAccept_CheckedChanged(object sender, EventArgs e)
        {
            SetWizardButtons(ELROVAN.UI.Wizard.WizardButtons.Back | ELROVAN.UI.Wizard.WizardButtons.Next);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EulaPage));
            this.rtbEula = new System.Windows.Forms.RichTextBox();
            this.rbtNotAccept = new System.Windows.Forms.RadioButton();
            this.rbtAccept = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.BackgroundImage = null;
            this.Banner.ForeColor = System.Drawing.Color.White;
            this.Banner.Size = new System.Drawing.Size(496, 61);
            this.Banner.Subtitle = "License agreement";
            this.Banner.Title = "End User License Agreement";
            // 
            // rtbEula
            // 
            this.rtbEula.Location = new System.Drawing.Point(8, 70);
            this.rtbEula.Name = "rtbEula";
            this.rtbEula.ReadOnly = true;
            this.rtbEula.Size = new System.Drawing.Size(479, 186);
            this.rtbEula.TabIndex = 3;
            this.rtbEula.TabStop = false;
            this.rtbEula.Text = "";
            // 
            // rbtNotAccept
            // 
            this.rbtNotAccept.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.rbtNotAccept.AutoSize = true;
            this.rbtNotAccept.Checked = true;
            this.rbtNotAccept.Location = new System.Drawing.Point(8, 280);
            this.rbtNotAccept.Name = "rbtNotAccept";
            this.rbtNotAccept.Size = new System.Drawing.Size(267, 17);
            this.rbtNotAccept.TabIndex = 2;
            this.rbtNotAccept.TabStop = true;
            this.rbtNotAccept.Text = "I do not accept the license agreement";
            this.rbtNotAccept.UseVisualStyleBackColor = true;
            this.rbtNotAccept.CheckedChanged += new System.EventHandler(this.rbtNotAccept_CheckedChanged);
            // 
            // rbtAccept
            // 
            this.rbtAccept.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.rbtAccept.AutoSize = true;
            this.rbtAccept.Location = new System.Drawing.Point(8, 262);
            this.rbtAccept.Name = "rbtAccept";
            this.rbtAccept.Size = new System.Drawing.Size(233, 17);
            this.rbtAccept.TabIndex = 1;
            this.rbtAccept.TabStop = true;
            this.rbtAccept.Text = "I accept the license agreement";
            this.rbtAccept.UseVisualStyleBackColor = true;
            this.rbtAccept.CheckedChanged += new System.EventHandler(this.rbtAccept_CheckedChanged);
            // 
            // EulaPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rtbEula);
            this.Controls.Add(this.rbtAccept);
            this.Controls.Add(this.rbtNotAccept);
            this.Name = "EulaPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.EulaPage_SetActive);
            this.Controls.SetChildIndex(this.rbtNotAccept, 0);
            this.Controls.SetChildIndex(this.rbtAccept, 0);
            this.Controls.SetChildIndex(this.rtbEula, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
