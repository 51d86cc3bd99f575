/*
 * Wizard start page that overrides the Back button state so Back is invisible.
 */
using ELROVAN.UI.Wizard;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal partial class WelcomePage : WizardStartPageBase
    {
        public override ELROVAN.UI.Wizard.WizardButtonState BackButtonState
        {
            get { return WizardButtonState.Invisible; }
        }
    }
}
