using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ELROVAN.UI.SetCommands;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Wizard form whose pages share one collected-data object. Next copies the page's controls to the data and
    /// validates them, then shows the next page that wants to be next; Back returns to the page shown before.
    /// </summary>
    public class WizardBase : Form
    {
        private readonly Panel _pagePanel;
        private readonly Button _backButton;
        private readonly Button _nextButton;
        private readonly Button _cancelButton;
        private readonly Stack<WizardNamedPage> _history = new Stack<WizardNamedPage>();
        private int _lockCount;

        public WizardBase(object collectedData)
        {
            CollectedData = collectedData;
            _pagePanel = new Panel { Dock = DockStyle.Fill, Name = "pagePanel" };
            Panel buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 44, Name = "buttonPanel" };
            EtchedLine line = new EtchedLine { Dock = DockStyle.Top, Height = 2, Edge = EtchEdge.Top };
            _backButton = new Button { Text = "< &Back", Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "backButton" };
            _nextButton = new Button { Text = "&Next >", Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "nextButton" };
            _cancelButton = new Button { Text = "Cancel", Size = new Size(75, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right, Name = "cancelButton", DialogResult = DialogResult.Cancel };
            buttonPanel.Controls.AddRange(new Control[] { line, _backButton, _nextButton, _cancelButton });
            buttonPanel.Resize += (s, e) =>
            {
                _cancelButton.Location = new Point(buttonPanel.Width - 87, 12);
                _nextButton.Location = new Point(_cancelButton.Left - 87, 12);
                _backButton.Location = new Point(_nextButton.Left - 75, 12);
            };
            _backButton.Click += (s, e) => Back();
            _nextButton.Click += (s, e) => Next();
            Controls.Add(_pagePanel);
            Controls.Add(buttonPanel);
            CancelButton = _cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Pages = new WizardNamedPageList(_pagePanel);
        }

        public object CollectedData { get; private set; }

        public WizardNamedPageList Pages { get; private set; }

        public WizardNamedPage CurrentPage { get; private set; }

        /// <summary>
        /// Lock disables the buttons (until as many UnLock), any other action updates them for the current page.
        /// </summary>
        public void SetCommands(SetCommandsActions action)
        {
            if (action == SetCommandsActions.Lock)
                _lockCount++;
            else if (action == SetCommandsActions.UnLock && _lockCount > 0)
                _lockCount--;
            UpdateButtons();
        }

        /// <summary>Presses Next (or Finish) as the user would.</summary>
        public void Next()
        {
            if (CurrentPage == null || _lockCount > 0)
                return;
            WizardPageBase page = CurrentPage.PageControl;
            if (!page.Leave())
                return;
            if (page.IsFinishPage)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            for (int i = Pages.IndexOf(CurrentPage) + 1; i < Pages.Count; i++)
            {
                if (Pages[i].PageControl.IWantToBeNext())
                {
                    _history.Push(CurrentPage);
                    ShowPage(Pages[i], NavigationDirection.Forward);
                    return;
                }
            }
        }

        /// <summary>Presses Back as the user would.</summary>
        public void Back()
        {
            if (CurrentPage == null || _lockCount > 0 || _history.Count == 0)
                return;
            ShowPage(_history.Pop(), NavigationDirection.Backward);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (CurrentPage == null && Pages.Count > 0)
                ShowPage(Pages[0], NavigationDirection.Forward);
        }

        private void ShowPage(WizardNamedPage namedPage, NavigationDirection direction)
        {
            foreach (WizardNamedPage other in Pages)
                other.PageControl.Visible = other == namedPage;
            namedPage.PageControl.Dock = DockStyle.Fill;
            CurrentPage = namedPage;
            namedPage.PageControl.Activate(direction);
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            if (CurrentPage == null)
                return;
            WizardPageBase page = CurrentPage.PageControl;
            bool locked = _lockCount > 0;
            SetButton(_backButton, page.BackButtonState, locked || _history.Count == 0);
            SetButton(_cancelButton, page.CancelButtonState, locked);
            SetButton(_nextButton, WizardButtonState.VisibleEnabled, locked);
            _nextButton.Text = page.IsFinishPage ? "&Finish" : page.NextButtonText ?? "&Next >";
        }

        private static void SetButton(Button button, WizardButtonState state, bool locked)
        {
            button.Visible = state != WizardButtonState.Invisible;
            button.Enabled = state == WizardButtonState.VisibleEnabled && !locked;
        }
    }
}
