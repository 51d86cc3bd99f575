/*
 * The wizard's first page, named "Start": it shows the localized welcome title, subtitle and begin
 * text, and offers only Next.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ELROVAN.UI.Wizard;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	/// <summary>
	/// First page ("Start"): what the installer does.
	/// </summary>
	public class StartPage : InternalWizardPage
	{
		private Label lblBegin;

		public StartPage()
		{
			InitializeComponent();
			Banner.Title = AddOnImporter.Properties.Resources.Welcome_Title;
			Banner.Subtitle = AddOnImporter.Properties.Resources.Welcome_SubTitle;
			lblBegin.Text = AddOnImporter.Properties.Resources.Welcome_BeginText;
		}

		private void StartPage_SetActive(object sender, CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.Next);
		}

		private void InitializeComponent()
		{
			this.lblBegin = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblBegin
			// 
			this.lblBegin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblBegin.Location = new System.Drawing.Point(12, 80);
			this.lblBegin.Name = "lblBegin";
			this.lblBegin.Size = new System.Drawing.Size(472, 210);
			this.lblBegin.TabIndex = 1;
			// 
			// StartPage
			// 
			this.Controls.Add(this.lblBegin);
			this.Name = "Start";
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.StartPage_SetActive);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.ResumeLayout(false);
		}
	}
}
