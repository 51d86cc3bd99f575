/*
 * Reads int, string and struct settings through the shared base helper, starting the lookup at the
 * parent properties rather than at the object itself. When the helper returns null, each overload
 * falls back to the property's default and tags it with this object's origin.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.DataBinding;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class ReadForceInheritStrategy : ReadStrategyBase, IReadStrategy
    {
        #region IReadStrategy

        public PropertyValue<int> ReadPropertyValue(ObjectProperties settings, PropertyInfo<int> property)
        {
            // The lookup starts at ParentProperties, so a value stored on this object is not read
            // in this step.
            PropertyValue<int> value = GetInheritedSetting(settings.ParentProperties, property);
            if (value == null)
            {
                // The default is tagged with this object's own origin, not the parent's, even
                // though nothing was inherited.
                value = new PropertyValue<int>(property.DefaultValue, settings.SettingOrigin);
            }

            return value;
        }

        public PropertyValue<string> ReadPropertyValue(ObjectProperties settings, PropertyInfo<string> property)
        {
            PropertyValue<string> value = GetInheritedSetting(settings.ParentProperties, property);
            if (value == null)
            {
                value = new PropertyValue<string>(property.DefaultValue, settings.SettingOrigin);
            }

            return value;
        }

        /// <summary>
        /// This overload handles value types such as enums. For int properties the non-generic
        /// overload above is chosen, because C# prefers a non-generic method over a generic one
        /// with the same signature.
        /// </summary>
        public PropertyValue<T> ReadPropertyValue<T>(ObjectProperties settings, PropertyInfo<T> property) where T : struct
        {
            PropertyValue<T> value = GetInheritedSetting<T>(settings.ParentProperties, property);
            if (value == null)
            {
                value = new PropertyValue<T>(property.DefaultValue, settings.SettingOrigin);
            }

            return value;
        }
        #endregion
    }
}
