/*
 * Binds a variable to its XML node. The constructor builds the value from the node's "Value"
 * child. The Value setter imports a new value's XML into the same document, replacing the node it
 * tracked before or appending one.
 */
using System;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    /// <summary>
    ///     Defines a <see cref="AbstractVariable" /> interface
    /// </summary>
    public abstract class AbstractVariable<T> where T : VariableValue, new()
    {
        /// <summary>
        /// _valueXml tracks the value node currently under Xml, so a later set replaces it rather
        /// than adding a second one.
        /// </summary>
        private VariableValue _value;
        private XmlNode _valueXml;

        /// <summary>
        ///     The Variable XML Node
        /// </summary>
        protected XmlNode Xml { get; private set; }

        /// <summary>
        ///     Variable Value in a global context
        /// </summary>
        public Guid Guid
        {
            get
            {
                return Xml != null ? Xml.GetGuidNodeValue("GUID") : Guid.Empty;
            }
        }

        /// <summary>
        ///     Variable Value
        /// </summary>
        public VariableValue Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // A null value is ignored, leaving both the value and the XML as they were.
                if (value != null)
                {
                    var xmlDoc = this.Xml.OwnerDocument;
                    // Without an owner document the XML is left untouched and only the in-memory
                    // value changes.
                    if (xmlDoc != null)
                    {
                        var importedXml = this.Xml.OwnerDocument.ImportNode(value.Xml, true);
                        if (this._valueXml != null)
                        {
                            this.Xml.ReplaceChild(importedXml,
                                this._valueXml);
                        }
                        else
                        {
                            this.Xml.AppendChild(importedXml);
                        }
                        this._valueXml = importedXml;
                    }
                    this._value = value;
                }
            }
        }

        /// <summary>
        ///     Default Constructor
        /// </summary>
        protected AbstractVariable(XmlNode xml)
        {
            this.Xml = xml;
            // Xml must not be null, since its "Value" child is read at once; a null value leaves
            // _valueXml null, so the first set appends.
            this._value = VariableValue.Create<T>(this.Xml.SelectSingleNode("Value"));
            this._valueXml = this._value != null ? this._value.Xml : null;
        }

    }
}
