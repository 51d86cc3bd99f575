/*
 * Base class for the create-database wizard pages. It gives them the wizard's collected data as a
 * CreateDbWizardCollectedData and a way to show validation errors in a message box titled with the
 * DatabaseCreation resource.
 */
namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    using System;
    using System.Windows.Forms;

    using ELROVAN.UI.Wizard;

    /// <summary>
    /// Used just to access the CollectedData in a more convenient way.
    /// </summary>
    public class CreateDBWizardPage : WizardInternalPageBase
    {
        /// <summary>
        /// Protected, so the class can only be created as the base of a derived page.
        /// </summary>
        protected CreateDBWizardPage()
        {
        }

        /// <summary>
        /// Convenient way to access CollectedData
        /// </summary>
        protected CreateDbWizardCollectedData CollectedData =>
            base.GetCollectedData<CreateDbWizardCollectedData>();

        /// <summary>
        /// Formats message with args through string.Format before showing it, so placeholders such
        /// as {0} must match the args given.
        /// </summary>
        protected void ShowValidationErrorMessage(
            [System.ComponentModel.Localizable(true)] string message, 
            params object[] args)

        {
            // A bad format string or a failing MessageBox is caught here, so the calling
            // validation code never gets an exception.
            try
            {
                MessageBox.Show(
                    string.Format(message, args),
                    Properties.Resources.DatabaseCreation,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            catch (Exception exc)
            {
                // Passes the unformatted message, because formatting it may be what failed.
                Core.ExceptionHandler.HandleException(exc, message);
            }
        }
    }
}
