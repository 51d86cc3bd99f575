using System;
using System.ComponentModel;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Buttons of a <see cref="WizardSheet"/> that a page enables.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        /// <summary>Next button labelled "Upgrade": moves on and starts the update.</summary>
        Upgrade = 4,
        /// <summary>Next button labelled "Finish": closes the sheet.</summary>
        Finish = 8
    }

    /// <summary>
    /// Arguments of the <see cref="InternalWizardPage.WizardNext"/> and <see cref="InternalWizardPage.WizardBack"/> events.
    /// Set <see cref="NewPage"/> to the name of the page to go to, or Cancel to stay.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
        public string NewPage { get; set; }
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);
}
