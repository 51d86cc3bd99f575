using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// List of <see cref="WizardNamedPage" /> which will be automatically added to the owner controls collection as soon as it is added.
    /// </summary>
    public class WizardNamedPageList : List<WizardNamedPage>
    {
        private readonly Panel _owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardNamedPageList" /> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        internal WizardNamedPageList(Panel owner)
            : base()
        {
            _owner = owner;
        }

        /// <summary>
        /// Finds a <see cref="WizardPageBase" /> in this list by the underlying pageName.
        /// </summary>
        /// <param name="pageName">The name of the <see cref="WizardPageBase" /> to find.</param>
        /// <returns>The found instance or was Null.</returns>
        public WizardNamedPage FindPage(string pageName)
        {
            return this.FirstOrDefault(page => page.Name.Equals(pageName));
        }

        private void AddPageToOwner(WizardNamedPage page)
        {
            if (!_owner.Controls.Contains(page.PageControl))
            {
                _owner.Controls.Add(page.PageControl);
            }
        }

        public new void Add(WizardNamedPage page)
        {
            AddPageToOwner(page);
            base.Add(page);
        }

        public new void Insert(int index, WizardNamedPage page)
        {
            AddPageToOwner(page);
            base.Insert(index, page);
        }

        public new void InsertRange(int index, IEnumerable<WizardNamedPage> pages)
        {
            var pageList = new List<WizardNamedPage>(pages);
            foreach (WizardNamedPage page in pageList)
            {
                AddPageToOwner(page);
            }
            base.InsertRange(index, pageList);
        }

        /// <summary>
        ///     Removes the <see cref="WizardPageBase" /> from the collection. As parameter we accept the
        ///     <see cref="WizardPageBase" /> object that is to remove from the collection.
        /// </summary>
        /// <param name="page">The object is of type <see cref="WizardPageBase" />.</param>
        public new bool Remove(WizardNamedPage page)
        {
            _owner.Controls.Remove(page.PageControl);
            return base.Remove(page);
        }

        /// <summary>
        ///     Removes the <see cref="WizardPageBase" /> from the collection. As parameter we accept the
        ///     <see cref="WizardPageBase" /> objects index that is to remove from the collection.
        /// </summary>
        /// <param name="index">The index Property represents the index in the collection to remove object from.</param>
        public new bool RemoveAt(int index)
        {
            WizardNamedPage oldPage = this[index];
            return Remove(oldPage);
        }

        public new void Clear()
        {
            foreach (WizardNamedPage page in this)
            {
                _owner.Controls.Remove(page.PageControl);
            }
            base.Clear();
        }
    }
}
