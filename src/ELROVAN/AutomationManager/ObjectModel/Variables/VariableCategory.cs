/*
 * Represents one variable category in one of two modes. When backed by an XML node, GUID and Name
 * are read from and written to its child nodes on each access. When detached, both come from
 * fields set once by the constructor.
 */
using System.Xml;

using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    public class VariableCategory
    {
        private XmlNode Xml { get; set; }

        private readonly System.Guid _guid;
        public System.Guid Guid
        {
            get
            {
                if (this.Xml != null) { return XmlOperations.GetGuidNodeValue(this.Xml, "GUID"); }
                return _guid;
            }
        }

        private readonly string _name;
        public string Name
        {
            get
            {
                if (this.Xml != null) { return XmlOperations.GetNodeValue(this.Xml, "Name"); }
                return _name;
            }
            // Setting the name of a detached category has no effect, because only the XML node can
            // hold a changed value.
            set
            {
                if (this.Xml != null) { XmlOperations.SetNodeValue(this.Xml, "Name", value); }
            }
        }
        
        public VariableCategory(XmlNode xml)
        {
            this.Xml = xml;
        }

        public VariableCategory(System.Guid categoryId, string categoryName)
        {
            _guid = categoryId;
            _name = categoryName;
        }
    }
}
