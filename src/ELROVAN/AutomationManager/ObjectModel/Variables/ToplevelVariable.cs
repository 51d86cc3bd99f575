/*
 * A named, described variable whose name, description, category and type live in its XML node.
 * Getters fall back to an empty string or VariableType.Text when no node is attached, and setters
 * then change nothing. Category is held in a field and also written to the node as CategoryGUID.
 * IsTopLevel is fixed at true.
 */
using System;
using System.Xml;
using GalvoMex;
using ELROVAN.AutomationManager.ObjectModel.Actions;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    public class ToplevelVariable<T> : AbstractVariable<T>, IVariable where T : VariableValue, new()
    {
        #region Properties

        public string Name
        {
            get
            {
                return Xml != null ? XmlOperations.GetNodeValue(Xml, "Name") : string.Empty;
            }
            set
            {
                if (Xml != null)
                    XmlOperations.SetNodeValue(Xml, "Name", value);
            }
        }

        public string Description
        {
            get
            {
                return Xml != null ? XmlOperations.GetNodeValue(Xml, "Description") : string.Empty;
            }
            set
            {
                if (Xml != null)
                    XmlOperations.SetNodeValue(Xml, "Description", value);
            }
        }

        /// <summary>
        /// The getter returns this field and never reads CategoryGUID back from the XML.
        /// </summary>
        private VariableCategory _category;
        public VariableCategory Category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
                if (Xml != null)
                {
                    // Clearing the category writes Guid.Empty into CategoryGUID rather than
                    // removing the node.
                    if (value != null)
                        XmlOperations.SetGuidNodeValue(Xml, "CategoryGUID", value.Guid);
                    else
                        XmlOperations.SetGuidNodeValue(Xml, "CategoryGUID", Guid.Empty);
                }
            }
        }

        public VariableType Type
        {
            get
            {
                // Falls back to Text both when there is no node and as the default passed to the
                // enum read.
                return Xml != null ? XmlOperations.GetEnumNodeValue<VariableType>(Xml, "Type", VariableType.Text, false) : VariableType.Text;
            }

            set
            {
                if (Xml != null)
                    XmlOperations.SetEnumNodeValue<VariableType>(Xml, "Type", value);
            }
        }

        public bool IsTopLevel
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// The given category is stored in the field only; unlike the Category setter, the node's
        /// CategoryGUID is not written here.
        /// </summary>
        public ToplevelVariable(XmlNode xml, VariableCategory category) : base(xml)
        {
            _category = category;
        }
    }
}
