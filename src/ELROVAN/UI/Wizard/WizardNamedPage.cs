using System.Windows.Forms;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Controls how a control is presented along with some meta data.
    /// </summary>
    public class WizardNamedPage
    {
        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Get the instance of ctrl.
        /// </summary>
        /// <value>The instance of ctrl.</value>
        public WizardPageBase PageControl { get; private set; }

        /// <summary>
        /// Gets or sets the HTML help link related to this page.
        /// </summary>
        /// <value>
        /// The HTML help.
        /// </value>
        public string HelpTopicID { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardNamedPage" /> class.
        /// </summary>
        /// <param name="name">Name of the page.</param>
        /// <param name="pageControl">The page control.</param>
        /// <param name="helpTopicID">The HTML help topic id for the help button.</param>
        public WizardNamedPage(string name, WizardPageBase pageControl, string helpTopicID)
        {
            Name = name;
            PageControl = pageControl;
            PageControl.Tag = name;
            HelpTopicID = helpTopicID;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>The Name of this instance.</returns>
        public override string ToString()
        {
            return string.Format("WizardNamedPage {0}, {1}", Name, PageControl.Name);
        }
    }
}
