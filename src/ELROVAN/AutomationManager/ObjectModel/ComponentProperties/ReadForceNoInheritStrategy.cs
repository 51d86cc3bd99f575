/*
 * Reads int, string and struct settings only from this object's own XML document, with no parent
 * lookup. Each overload starts from the property's default. It replaces the default only when a
 * node named after the property exists and holds non-empty text. In both cases the result carries
 * this object's SettingOrigin. The struct overload parses the node text with an XmlOperations enum
 * reader.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.DataBinding;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class ReadForceNoInheritStrategy : ReadStrategyBase, IReadStrategy
    {
        #region IReadStrategy

        public PropertyValue<int> ReadPropertyValue(ObjectProperties properties, PropertyInfo<int> property)
        {
            // The default is assigned first, so a missing or blank node yields the default.
            int value = property.DefaultValue;
            PropertyOriginType origin = properties.SettingOrigin;

            // Both checks are needed: without the emptiness test, a node that exists but is empty
            // would be read instead of falling back to the default.
            if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name) == true &&
                string.IsNullOrEmpty(XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name)) == false)
            {
                // Read from settings values
                value = XmlOperations.GetIntNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.DefaultValue);
                // This reassigns the origin already set above, so the origin is the same whether
                // or not the node was read.
                origin = properties.SettingOrigin;
            }

            return new PropertyValue<int>(value, origin);
        }

        public PropertyValue<string> ReadPropertyValue(ObjectProperties properties, PropertyInfo<string> property)
        {
            // For strings this matters directly: an empty element such as <Name></Name> leaves the
            // default in place rather than returning an empty string.
            string value = property.DefaultValue;
            PropertyOriginType origin = properties.SettingOrigin;

            if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name) == true &&
                string.IsNullOrEmpty(XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name)) == false)
            {
                // Read from settings values
                value = XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.DefaultValue);
                origin = properties.SettingOrigin;
            }

            return new PropertyValue<string>(value, origin);
        }

        /// <summary>
        /// The node text goes to GetEnumNodeValueFromStringNode, which also receives the default
        /// and a false flag.
        /// </summary>
        public PropertyValue<T> ReadPropertyValue<T>(ObjectProperties properties, PropertyInfo<T> property) where T : struct
        {
            T value = property.DefaultValue;
            PropertyOriginType origin = properties.SettingOrigin;

            if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name) == true &&
                string.IsNullOrEmpty(XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name)) == false)
            {
                // Read from settings values
                value = XmlOperations.GetEnumNodeValueFromStringNode<T>(properties.XmlDoc.DocumentElement, property.Name, property.DefaultValue, false);
                origin = properties.SettingOrigin;
            }

            return new PropertyValue<T>(value, origin);
        }

        #endregion
    }
}
