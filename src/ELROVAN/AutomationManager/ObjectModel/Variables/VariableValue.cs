/*
 * Base for variable values kept as up to three named entries, Value1 to Value3, under an XML node.
 * Reads give an empty string and writes are dropped while no node is attached. The factories
 * create a subclass through its parameterless constructor and then attach the node with LoadXml.
 * The type-based Create maps each VariableType to its subclass.
 */
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    public abstract class VariableValue
    {
        /// <summary>
        /// Set only by the constructors and LoadXml, so subclasses and callers outside the assembly
        /// cannot replace the node.
        /// </summary>
        protected internal XmlNode Xml { get; private set; }

        protected VariableValue(XmlNode xml)
        {
            Xml = xml;
        }

        protected VariableValue()
        {
            Xml = null;
        }

        protected void LoadXml(XmlNode xml)
        {
            Xml = xml;
        }

        /// <summary>
        /// Returns an empty string when no node is attached.
        /// </summary>
        private string GetValue(string valueName)
        {
            XmlNode value = Xml;
            return value != null ? XmlOperations.GetNodeValue(value, valueName) : string.Empty;
        }

        private void SetValue(string valueName, string value)
        {
            XmlNode x = Xml;
            if (x != null)
                XmlOperations.SetNodeValue(x, valueName, value);
        }

        public string Value1 { get { return GetValue("Value1"); } set { SetValue("Value1", value); } }
        public string Value2 { get { return GetValue("Value2"); } set { SetValue("Value2", value); } }
        public string Value3 { get { return GetValue("Value3"); } set { SetValue("Value3", value); } }

        /// <summary>
        /// new T() cannot take arguments, so the node is attached afterwards through LoadXml.
        /// </summary>
        public static T Create<T>(XmlNode valueNode) where T : VariableValue, new()
        {
            T variable = new T();
            variable.LoadXml(valueNode);
            return variable;
        }

        public static VariableValue Create(VariableType type, XmlNode value)
        {
            switch (type)
            {
                case VariableType.Text:
                    return Create<TextValue>(value);
                case VariableType.PassWord:
                    return Create<PasswordValue>(value);
                case VariableType.Credentials:
                    return Create<CredentialsValue>(value);
                // Any type not listed, including unexpected enum values, is treated as text.
                default:
                    return Create<TextValue>(value);
            }
        }
    }
}
