using System.Drawing;
using System.Windows.Forms;
using ELROVAN.UI.SetCommands;

namespace ELROVAN.UI.Wizard
{
    public enum WizardButtonState
    {
        VisibleEnabled,
        VisibleDisabled,
        Invisible
    }

    public enum NavigationDirection
    {
        Forward,
        Backward
    }

    /// <summary>
    /// A page of a <see cref="WizardBase"/>. The wizard copies its collected data to the page when it is shown,
    /// and on Next copies the controls back and lets the page validate them.
    /// </summary>
    public class WizardPageBase : SetCommandsUserControl
    {
        public WizardPageBase()
        {
            Size = new Size(494, 330);
        }

        /// <summary>True when Next ends the wizard (the button reads Finish).</summary>
        public virtual bool IsFinishPage
        {
            get { return false; }
        }

        public virtual WizardButtonState BackButtonState
        {
            get { return WizardButtonState.VisibleEnabled; }
        }

        public virtual WizardButtonState CancelButtonState
        {
            get { return WizardButtonState.VisibleEnabled; }
        }

        /// <summary>Text of the Next button; null for the default.</summary>
        public virtual string NextButtonText
        {
            get { return null; }
        }

        /// <summary>Whether this page is shown when the user moves forward to it (e.g. only for one database type).</summary>
        public virtual bool IWantToBeNext()
        {
            return true;
        }

        public WizardBase GetWizard()
        {
            return FindForm() as WizardBase;
        }

        public T GetCollectedData<T>() where T : class
        {
            WizardBase wizard = GetWizard();
            return wizard == null ? null : wizard.CollectedData as T;
        }

        protected virtual void PageActivated(NavigationDirection direction)
        {
        }

        protected virtual void CopyCollectedDataToControls()
        {
        }

        protected virtual void CopyControlsToCollectedData()
        {
        }

        internal void Activate(NavigationDirection direction)
        {
            CopyCollectedDataToControls();
            PageActivated(direction);
        }

        /// <summary>Copies the controls to the collected data and validates them.</summary>
        internal bool Leave()
        {
            CopyControlsToCollectedData();
            return Validate();
        }

        /// <summary>Checks the page's input before the wizard moves forward.</summary>
        protected new virtual bool Validate()
        {
            return true;
        }
    }

    /// <summary>
    /// Inner page: a header with <see cref="titleLabel"/> and <see cref="subtitleLabel"/> above the <see cref="contentPanel"/>.
    /// </summary>
    public class WizardInternalPageBase : WizardPageBase
    {
        protected Panel headerPanel;
        protected Label titleLabel;
        protected Label subtitleLabel;
        protected EtchedLine headerLine;
        protected Panel contentPanel;

        public WizardInternalPageBase()
        {
            headerPanel = new Panel { Dock = DockStyle.Top, Height = 58, BackColor = SystemColors.Window, Name = "headerPanel" };
            titleLabel = new Label { Location = new Point(16, 8), Size = new Size(460, 18), Font = new Font(Font, FontStyle.Bold), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Name = "titleLabel" };
            subtitleLabel = new Label { Location = new Point(28, 28), Size = new Size(448, 28), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Name = "subtitleLabel" };
            headerLine = new EtchedLine { Dock = DockStyle.Top, Height = 2, Edge = EtchEdge.Bottom, Name = "headerLine" };
            contentPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(16, 8, 16, 8), Name = "contentPanel" };
            headerPanel.Controls.Add(titleLabel);
            headerPanel.Controls.Add(subtitleLabel);
            Controls.Add(contentPanel);
            Controls.Add(headerLine);
            Controls.Add(headerPanel);
        }
    }

    /// <summary>
    /// First page: a large title and a subtitle beside a coloured band.
    /// </summary>
    public class WizardStartPageBase : WizardPageBase
    {
        protected Label titleLabel;
        protected Label subtitleLabel;

        public WizardStartPageBase()
        {
            Panel band = new Panel { Dock = DockStyle.Left, Width = 164, BackColor = Color.FromArgb(0, 70, 127), Name = "band" };
            titleLabel = new Label { Location = new Point(176, 16), Size = new Size(300, 60), Font = new Font("Verdana", 12F, FontStyle.Bold), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Name = "titleLabel" };
            subtitleLabel = new Label { Location = new Point(176, 88), Size = new Size(300, 220), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Name = "subtitleLabel" };
            Controls.Add(titleLabel);
            Controls.Add(subtitleLabel);
            Controls.Add(band);
            BackColor = SystemColors.Window;
        }
    }

    /// <summary>
    /// Last page: like the start page; Next reads Finish and closes the wizard.
    /// </summary>
    public class WizardFinishPageBase : WizardStartPageBase
    {
        public override bool IsFinishPage
        {
            get { return true; }
        }

        public override WizardButtonState BackButtonState
        {
            get { return WizardButtonState.VisibleDisabled; }
        }

        public override WizardButtonState CancelButtonState
        {
            get { return WizardButtonState.VisibleDisabled; }
        }
    }
}
