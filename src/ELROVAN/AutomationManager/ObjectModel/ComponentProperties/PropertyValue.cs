/*
 * Wraps a setting value together with the level it came from. Equality and hashing look only at
 * the value, so two instances with equal values but different origins compare equal. ToString
 * prints both the value and the origin, printing NULL when the value is null.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class PropertyValue<T>
    {
        public T Value { get; private set; }
        public PropertyOriginType SettingOrigin { get; private set; }

        #region Constructors

        public PropertyValue(T value)
        {
            Value = value;
            // With no explicit origin, the value is tagged as coming from the global level.
            SettingOrigin = PropertyOriginType.GLOBAL_SETTING;
        }

        public PropertyValue(T value, PropertyOriginType origin)
        {
            Value = value;
            SettingOrigin = origin;
        }

        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // Requires an exact type match, so an instance of a subclass never compares equal to
            // this one.
            if (obj.GetType() != typeof(PropertyValue<T>))
            {
                return false;
            }

            return Equals((PropertyValue<T>)obj);
        }

        public bool Equals(PropertyValue<T> other)
        {
            return Equals(other.Value, Value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash leaves out the origin so that it stays consistent with Equals.
                return Value != null ? Value.GetHashCode() : 0;
            }
        }

        #endregion

        public override string ToString()
        {
            if (Value != null)
            {
                // For example, the value 5 with origin TEAM_SETTING prints "5 [from
                // TEAM_SETTING]".
                return string.Format("{0} {1}", Value.ToString(), "[from " + SettingOrigin + "]");
            }
            else
            {
                return string.Format("{0} {1}", "NULL", "[from " + SettingOrigin + "]");
            }
        }		
    }
}
