using System;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;
using Elrovan.Resource;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Settings of a component (global, team, agent or dispatcher) kept as xml: one node per setting under the root.
    /// A setting that is not set, holds its special value or has the attribute "useGlobalSettings" is inherited from
    /// the parent properties (see <see cref="ReadStrategy"/>).
    /// </summary>
    public abstract class ObjectProperties
    {
        /// <summary>Default of the WDS to WAS speed: no limit.</summary>
        public const int DEFAULTVALUE_SPEED_WDS2WAS = -1;

        private const string ROOT_XML = "<Properties/>";
        private const string LAUNCH_WINDOW_NODE = "LaunchWindow";

        /// <summary>The properties settings are inherited from, or null.</summary>
        public ObjectProperties ParentProperties { get; private set; }

        /// <summary>The settings.</summary>
        public XmlDocument XmlDoc { get; private set; }

        /// <summary>Where the settings of this instance come from.</summary>
        public virtual PropertyOriginType SettingOrigin
        {
            get { return PropertyOriginType.INHERITED_SETTING; }
        }

        /// <summary>The update id of the loaded settings.</summary>
        public Guid UpdateGUID { get; private set; }

        /// <summary>How settings are read: inherited (default), only from the parents, or only from this instance.</summary>
        public IReadStrategy ReadStrategy { get; set; }

        protected ObjectProperties(ObjectProperties parentProperties)
        {
            ParentProperties = parentProperties;
            ReadStrategy = new ReadInheritedStrategy();
            XmlDoc = XmlOperations.CreateDocument(ROOT_XML, XmlEncodingType.UTF_16);
        }

        /// <summary>
        /// Loads the settings xml and update id of an entity.
        /// </summary>
        public virtual void Load(PropertiesEntity data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            UpdateGUID = data.UpdateGuid;

            XmlDocument document = string.IsNullOrEmpty(data.PropertiesXml) ? null : XmlOperations.CreateDocument(data.PropertiesXml, XmlEncodingType.UTF_16);
            XmlDoc = document != null && document.DocumentElement != null ? document : XmlOperations.CreateDocument(ROOT_XML, XmlEncodingType.UTF_16);
        }

        #region Read / write settings

        protected PropertyValue<int> ReadValue(PropertyInfo<int> property)
        {
            return ReadStrategy.ReadPropertyValue(this, property);
        }

        protected PropertyValue<string> ReadValue(PropertyInfo<string> property)
        {
            return ReadStrategy.ReadPropertyValue(this, property);
        }

        protected PropertyValue<T> ReadValue<T>(PropertyInfo<T> property) where T : struct
        {
            if (property is PropertyInfo<int> intProperty)
            {
                return (PropertyValue<T>)(object)ReadStrategy.ReadPropertyValue(this, intProperty);
            }

            return ReadStrategy.ReadPropertyValue(this, property);
        }

        /// <summary>
        /// Stores a setting in this instance (the "useGlobalSettings" attribute of the node is kept).
        /// </summary>
        protected void WriteValue<T>(string name, PropertyValue<T> value)
        {
            WriteXmlValue(name, value == null || value.Value == null ? string.Empty : value.Value.ToString());
        }

        /// <summary>
        /// Reads a setting of this instance only; the default when it is not set or cannot be read.
        /// </summary>
        protected T ReadXmlValue<T>(string name, T defaultValue)
        {
            XmlElement root = XmlDoc.DocumentElement;
            if (root == null || !XmlOperations.NodeExist(root, name))
            {
                return defaultValue;
            }

            string text = XmlOperations.GetNodeValue(root, name);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            try
            {
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), text.Trim(), true);
                }

                return (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        protected void WriteXmlValue(string name, string value)
        {
            XmlOperations.SetNodeValue(XmlDoc.DocumentElement, name, value ?? string.Empty);
        }

        protected bool GetUseGlobalSettingsAttribute(string name)
        {
            XmlNode node = XmlDoc.DocumentElement == null ? null : XmlDoc.DocumentElement.SelectSingleNode(name);
            return node != null && XmlOperations.GetBoolAttributeValue(node, Resource.Elrovan_common_0801, false);
        }

        protected void SetUseGlobalSettingsAttribute(string name, bool value)
        {
            XmlNode node = XmlDoc.DocumentElement.SelectSingleNode(name) ?? XmlOperations.CreateNode(XmlDoc.DocumentElement, name);
            XmlOperations.SetBoolAttributeValue(node, Resource.Elrovan_common_0801, value);
        }

        #endregion

        /// <summary>
        /// Gets the launch window of this instance; inherited from the parents when it is not set or set to use the global
        /// settings, and a launch window that is always open when no instance sets it.
        /// </summary>
        protected LaunchWindow GetLaunchWindow()
        {
            XmlNode node = XmlDoc.DocumentElement == null ? null : XmlDoc.DocumentElement.SelectSingleNode(LAUNCH_WINDOW_NODE);
            if (node != null && !XmlOperations.GetBoolAttributeValue(node, Resource.Elrovan_common_0801, false))
            {
                return new LaunchWindow(node, TimeSpan.Zero);
            }

            return ParentProperties != null ? ParentProperties.GetLaunchWindow() : new DefaultLaunchWindow();
        }

        /// <summary>
        /// The default of the dispatcher protocol encryption: enabled.
        /// </summary>
        protected ProtocolEncryptionDispatcherType GetDefaultValueProtocolEncryptionDispatcher()
        {
            return ProtocolEncryptionDispatcherType.ENABLED;
        }

        /// <summary>
        /// Gets the port, or the default port when it is out of range.
        /// </summary>
        protected static int LimitPort(int port, int defaultPort)
        {
            return port < 1 || port > 65535 ? defaultPort : port;
        }
    }
}
