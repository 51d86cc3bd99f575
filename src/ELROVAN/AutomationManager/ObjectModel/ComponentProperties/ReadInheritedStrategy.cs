/*
 * Reads int, string and struct settings through the shared base helper, starting the lookup at
 * this object's own properties rather than at its parent. When the helper finds nothing it returns
 * null, and each overload substitutes the property's default tagged with this object's origin.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.DataBinding;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class ReadInheritedStrategy : ReadStrategyBase, IReadStrategy
    {
        #region IReadStrategy

        public PropertyValue<int> ReadPropertyValue(ObjectProperties properties, PropertyInfo<int> property)
        {
            // Passing properties itself instead of ParentProperties is the only difference from
            // ReadForceInheritStrategy.
            PropertyValue<int> value = GetInheritedSetting(properties, property);
            if (value == null)
            {
                // A null from the helper means no level produced a value, so the default is used.
                value = new PropertyValue<int>(property.DefaultValue, properties.SettingOrigin);
            }

            return value;
        }

        public PropertyValue<string> ReadPropertyValue(ObjectProperties properties, PropertyInfo<string> property)
        {
            PropertyValue<string> value = GetInheritedSetting(properties, property);
            if (value == null)
            {
                value = new PropertyValue<string>(property.DefaultValue, properties.SettingOrigin);
            }

            return value;
        }

        public PropertyValue<T> ReadPropertyValue<T>(ObjectProperties properties, PropertyInfo<T> property) where T : struct
        {
            PropertyValue<T> value = GetInheritedSetting<T>(properties, property);
            if (value == null)
            {
                value = new PropertyValue<T>(property.DefaultValue, properties.SettingOrigin);
            }

            return value;
        }

        #endregion
    }
}
