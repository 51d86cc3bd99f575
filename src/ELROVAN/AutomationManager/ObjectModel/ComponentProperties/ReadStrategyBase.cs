/*
 * Resolves a setting by walking from one ObjectProperties level up through ParentProperties and
 * taking the first level whose XML holds a usable value for the node. The overloads share that
 * walk and differ only in conversion: int, string, or a struct type read with the enum reader. A
 * level is skipped when its node is missing, has the Elrovan_common_0801 attribute true, or holds
 * the SpecialValue. The result carries the supplying level's SettingOrigin, or is null when no
 * level supplies one.
 */
using GalvoMex;
using System;
using System.ComponentModel;
using System.Xml;
using Elrovan.Resource;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex.Extensions;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public abstract class ReadStrategyBase
    {
        /// <summary>
        /// Example: an agent node holds the special value and its team parent's node holds 30. The
        /// agent level is skipped, and 30 comes back tagged with the team's SettingOrigin.
        /// </summary>
        protected PropertyValue<int> GetInheritedSetting(ObjectProperties properties, PropertyInfo<int> property)
        {
            PropertyValue<int> propertyValue = null;
            while (properties != null)
            {
                // A level without a document or root element ends the whole walk. Its parents are
                // never consulted, and null is returned unless a value was already found.
                if (properties.XmlDoc != null && properties.XmlDoc.DocumentElement != null)
                {
                    if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name))
                    {
                        //Check 'UseGlobalSettings' only at node level.
                        if (!XmlOperations.GetBoolAttributeValue(properties.XmlDoc.DocumentElement.SelectSingleNode(property.Name), Resource.Elrovan_common_0801, false))
                        {
                            // The special-value test compares text against
                            // SpecialValue.ToString(). Only a differing value is then read as an
                            // int, with DefaultValue passed as the fallback.
                            if (!XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.SpecialValue.ToString()).Equals(property.SpecialValue.ToString()))
                            {
                                int intNodeValue = XmlOperations.GetIntNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.DefaultValue);
                                PropertyOriginType origin = properties.SettingOrigin;
                                propertyValue = new PropertyValue<int>(intNodeValue, origin);
                                break;
                            }
                        }
                    }
                }
                else
                    break;

                // Reached only after a skip; a found value breaks out of the loop first.
                properties = properties.ParentProperties;
            }
            return propertyValue;
        }

        protected PropertyValue<string> GetInheritedSetting(ObjectProperties properties, PropertyInfo<string> property)
        {
            PropertyValue<string> propertyValue = null;
            while (properties != null)
            {
                if (properties.XmlDoc != null && properties.XmlDoc.DocumentElement != null)
                {
                    if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name))
                    {
                        //Check 'UseGlobalSettings' only at node level.
                        if (!XmlOperations.GetBoolAttributeValue(properties.XmlDoc.DocumentElement.SelectSingleNode(property.Name), Resource.Elrovan_common_0801, false))
                        {
                            // Strings compare directly with SpecialValue, and the matched text
                            // itself becomes the value with no conversion.
                            string strNodeValue = XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.SpecialValue);
                            if (!strNodeValue.Equals(property.SpecialValue))
                            {
                                propertyValue = new PropertyValue<string>(strNodeValue, properties.SettingOrigin);
                                break;
                            }
                        }
                    }
                }
                else
                    break;

                properties = properties.ParentProperties;
            }
            return propertyValue;
        }

        protected PropertyValue<T> GetInheritedSetting<T>(ObjectProperties properties, PropertyInfo<T> property) where T : struct
        {
            PropertyValue<T> propertyValue = null;
            while (properties != null)
            {
                if (properties.XmlDoc != null && properties.XmlDoc.DocumentElement != null)
                {
                    if (XmlOperations.NodeExist(properties.XmlDoc.DocumentElement, property.Name))
                    {
                        //Check 'UseGlobalSettings' only at node level.
                        if (!XmlOperations.GetBoolAttributeValue(properties.XmlDoc.DocumentElement.SelectSingleNode(property.Name), Resource.Elrovan_common_0801, false))
                        {
                            if (!XmlOperations.GetNodeValue(properties.XmlDoc.DocumentElement, property.Name, property.SpecialValue.ToString()).Equals(property.SpecialValue.ToString()))
                            {
                                // As in the int overload, the special-value test ran on the text
                                // before this conversion, which passes DefaultValue as the
                                // fallback.
                                T enumNodeValueFromStringNode = XmlOperations.GetEnumNodeValueFromStringNode<T>(properties.XmlDoc.DocumentElement, property.Name, property.DefaultValue, false);
                                PropertyOriginType origin = properties.SettingOrigin;
                                propertyValue = new PropertyValue<T>(enumNodeValueFromStringNode, origin);
                                break;
                            }
                        }
                    }
                }
                else
                    break;

                properties = properties.ParentProperties;
            }
            return propertyValue;
        }
    }
}
