/*
 * Drives the uploader wizard form in memory. The first test checks the page sequence and the
 * window title, and checks that Next and Back move between the first two pages. The second test
 * checks that the Next button on the licence page follows the accept choice. Each test builds its
 * own form in a using block, so the form is disposed even when an assertion throws, and calls Show
 * before any navigation.
 */
using System.Linq;
using System.Windows.Forms;
using ELROVAN.AutomationManager.Updater.Uploader;
using ELROVAN.UI.Wizard;
using Xunit;

namespace AddOnImporter.Tests.Installer
{
    public class WizardStartTests
    {
        [Fact]
        public void StartBuildsTheWizardWithItsPagesInOrder()
        {
            using (var form = new UploaderForm())
            {
                // Assert.Equal compares the two sequences item by item, so both the page names and
                // their order are checked.
                Assert.Equal(
                    new[] { "Start", "EulaPage", "ChangeFolder", "PackageSelectPage", "DbConfigPage", "DisplayContentsPage", "BeforeUpdatePage", "ImportPage", "Complete" },
                    form.Pages.Select(p => p.Name));
                Assert.Equal(Program.Title, form.Text);

                form.Show();
                Assert.Equal("Start", form.ActivePage.Name);
                form.Next();
                Assert.Equal("EulaPage", form.ActivePage.Name);
                form.Back();
                Assert.Equal("Start", form.ActivePage.Name);
            }
        }

        [Fact]
        public void EulaMustBeAcceptedBeforeNext()
        {
            using (var form = new UploaderForm())
            {
                form.Show();
                form.Next();
                var eula = form.ActivePage;
                // Single throws unless the licence page holds exactly one rich text box, so adding
                // a second one to the page would break this lookup.
                var text = AllControls(eula).OfType<RichTextBox>().Single();
                Assert.Contains("License Agreement", text.Text);

                var accept = AllControls(eula).OfType<RadioButton>().Single(r => r.Text == Properties.Resources.Eula_OptionAccept);
                var notAccept = AllControls(eula).OfType<RadioButton>().Single(r => r.Text == Properties.Resources.Eula_OptionNotAccept);
                // The page opens with the not-accept option checked, so only Back is offered until
                // the user accepts.
                Assert.True(notAccept.Checked);
                Assert.Equal(WizardButtons.Back, form.Buttons);

                accept.Checked = true;
                Assert.Equal(WizardButtons.Back | WizardButtons.Next, form.Buttons);
                notAccept.Checked = true;
                Assert.Equal(WizardButtons.Back, form.Buttons);
            }
        }

        /// <summary>
        /// Walks the control tree depth first and yields each parent before its children. Radio
        /// buttons placed inside panels or group boxes are found this way, while parent.Controls
        /// alone would miss them.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in AllControls(child))
                    yield return grandChild;
            }
        }
    }
}
