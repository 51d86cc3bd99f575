using System.ComponentModel;
using System.Windows.Forms;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// A page of a <see cref="WizardSheet"/> with a <see cref="WizardBanner"/> on top.
    /// </summary>
    public class InternalWizardPage : UserControl
    {
        public InternalWizardPage()
        {
            Banner = new WizardBanner();
            Controls.Add(Banner);
            Size = new System.Drawing.Size(496, 313);
        }

        public WizardBanner Banner { get; private set; }

        /// <summary>Raised each time the page is shown.</summary>
        public event CancelEventHandler SetActive;

        /// <summary>Raised when the user presses Next (or Upgrade).</summary>
        public event WizardPageEventHandler WizardNext;

        /// <summary>Raised when the user presses Back.</summary>
        public event WizardPageEventHandler WizardBack;

        protected WizardSheet Sheet
        {
            get { return FindForm() as WizardSheet; }
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            WizardSheet sheet = Sheet;
            if (sheet != null)
                sheet.SetWizardButtons(buttons);
        }

        protected void EnableCancelButton(bool enable)
        {
            WizardSheet sheet = Sheet;
            if (sheet != null)
                sheet.EnableCancelButton(enable);
        }

        internal void OnSetActive(CancelEventArgs e)
        {
            CancelEventHandler handler = SetActive;
            if (handler != null)
                handler(this, e);
        }

        internal void OnWizardNext(WizardPageEventArgs e)
        {
            WizardPageEventHandler handler = WizardNext;
            if (handler != null)
                handler(this, e);
        }

        internal void OnWizardBack(WizardPageEventArgs e)
        {
            WizardPageEventHandler handler = WizardBack;
            if (handler != null)
                handler(this, e);
        }
    }
}
