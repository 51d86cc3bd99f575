/*
 * Defines the base for transactions that are stored as XML under a root element named
 * "Transaction". The constructor gives each instance a new Guid and the current UTC time. FromXml
 * and ToXml are sealed: they handle the id and timestamp attributes and call the abstract
 * ReadFromXml or WriteToXml for the subclass's own body. FileExtension reads the
 * TransactionAttribute on the concrete type, which is looked up on first use and then cached.
 * AppendDocument is a helper for subclasses that copies another document's root attributes and
 * children into a node.
 */
#region using
using System;
using System.Xml;

using GalvoMex;
using GalvoMex.Xml;

#endregion

namespace ELROVAN.AutomationManager.Transactions.Core
{
    public abstract class BaseTransaction : XmlSerializable
    {
        #region Attribute names
        protected const string ATTRIB_ID = "id";
        protected const string ATTRIB_TIMESTAMP = "timestamp";
        #endregion Attribute names

        #region Private fields
        /// <summary>
        /// Cache for the class's TransactionAttribute, filled by the TransactionAttribute property
        /// on first access.
        /// </summary>
        TransactionAttribute _attribute;
        #endregion Private fields

        #region Protected overriden methods
        protected abstract bool ReadFromXml(XmlNode rootNode);
        protected abstract void WriteToXml(XmlNode rootNode);
        #endregion Protected overriden methods

        #region Protected constructors
        /// <summary>
        /// Both values are only initial: FromXml overwrites the id and timestamp with those stored
        /// in the XML.
        /// </summary>
        protected BaseTransaction() : base(XmlEncodingType.UTF_16)
        {
            TransactionId = Guid.NewGuid();
            TimeStampUTC = DateTime.UtcNow;
        }
        #endregion Protected constructors

        #region Attributes

        private TransactionAttribute TransactionAttribute
        {
            get
            {
                // The lookup uses GetType(), so it finds the attribute on the concrete subclass,
                // such as ".createmj" on CreateMasterJobTransaction, rather than on this base
                // class.
                if (_attribute == null)
                    _attribute = GetType().GetFirstCustomAttribute<TransactionAttribute>(false);
                return _attribute;
            }
        }

        #endregion Attributes

        #region Public overriden properties

        public override string RootNodeName
        {
            get { return "Transaction"; }
        }
        #endregion Public overriden properties

        #region Public virtual properties
        public virtual Guid TransactionId { get; private set; }
        #endregion Public virtual properties

        #region Public properties

        public DateTime TimeStampUTC { get; set; }

        public string FileExtension
        {
            get { return TransactionAttribute.FileExtension; }
        }

        #endregion Public properties

        #region Public methods

        public sealed override bool FromXml(XmlNode rootNode)
        {
            if (rootNode != null)
            {
                TransactionId = XmlOperations.GetGuidAttributeValue(rootNode, ATTRIB_ID);
                // A missing timestamp attribute falls back to the time of reading.
                TimeStampUTC = XmlOperations.GetDateTimeAttributeValue(rootNode, ATTRIB_TIMESTAMP, DateTime.UtcNow);


                // The base attributes are read before the subclass body, and FromXml returns
                // whatever the subclass reports.
                return ReadFromXml(rootNode);
            }
            // A null node reads nothing and reports failure.
            return false;
        }

        protected sealed override void ToXml(XmlNode rootNode)
        {
            if (rootNode != null)
            {
                // The subclass writes its child elements first, and then the id and timestamp are
                // set as attributes on the same root.
                WriteToXml(rootNode);

                XmlOperations.SetGuidAttributeValue(rootNode, ATTRIB_ID, this.TransactionId);
                XmlOperations.SetDateTimeAttributeValue(rootNode, ATTRIB_TIMESTAMP, TimeStampUTC);
            }
        }
        #endregion Public methods



        #region Protected /static/ utilities

        /// <summary>
        /// Attributes go in through SetNamedItem, so one with the same name on rootNode is
        /// replaced. Children are deep-imported into rootNode's owner document before appending,
        /// because nodes from another document cannot be appended directly.
        /// </summary>
        protected void AppendDocument(XmlNode rootNode, XmlDocument document)
        {
            // A null document, or one without a root element, leaves rootNode unchanged.
            if (document != null
                && document.DocumentElement != null)
            {
                if (rootNode.Attributes != null)
                {
                    foreach (XmlAttribute attr in document.DocumentElement.Attributes)
                    {
                        rootNode.Attributes.SetNamedItem(rootNode.OwnerDocument.ImportNode(attr, true));
                    }
                }

                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (rootNode.OwnerDocument != null)
                        rootNode.AppendChild(rootNode.OwnerDocument.ImportNode(node, true));
                }
            }
        }
        #endregion Protected /static/ utilities
    }
}
