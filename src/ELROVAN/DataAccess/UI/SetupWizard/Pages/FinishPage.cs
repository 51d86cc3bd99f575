/*
 * Final page of the setup wizard, built on WizardFinishPageBase; it builds its controls in the
 * constructor and releases its component container on disposal before the base class disposes.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ELROVAN.UI.Wizard;



namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal partial class FinishPage : WizardFinishPageBase
    {
        private System.ComponentModel.IContainer components;

        public FinishPage()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

    }
}
