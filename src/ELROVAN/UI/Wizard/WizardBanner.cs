using System.Drawing;
using System.Windows.Forms;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Header of an <see cref="InternalWizardPage"/> showing a title and a subtitle.
    /// </summary>
    public class WizardBanner : UserControl
    {
        private readonly Label _titleLabel;
        private readonly Label _subtitleLabel;

        public WizardBanner()
        {
            _titleLabel = new Label { AutoSize = false, Location = new Point(12, 8), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            _subtitleLabel = new Label { AutoSize = false, Location = new Point(24, 28), BackColor = Color.Transparent, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            Controls.Add(_titleLabel);
            Controls.Add(_subtitleLabel);
            BackColor = Color.FromArgb(0, 70, 127);
            ForeColor = Color.White;
            Dock = DockStyle.Top;
            Size = new Size(496, 61);
            Name = "Banner";
            TabStop = false;
        }

        public string Title
        {
            get { return _titleLabel.Text; }
            set { _titleLabel.Text = value; }
        }

        public string Subtitle
        {
            get { return _subtitleLabel.Text; }
            set { _subtitleLabel.Text = value; }
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            _titleLabel.Size = new Size(System.Math.Max(0, Width - _titleLabel.Left - 8), 18);
            _subtitleLabel.Size = new Size(System.Math.Max(0, Width - _subtitleLabel.Left - 8), System.Math.Max(0, Height - _subtitleLabel.Top - 4));
        }
    }
}
