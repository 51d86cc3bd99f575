using System;
using System.Reflection;

namespace GalvoMex.UnitTestSupport
{
    /// <summary>
    /// Provides support methods for working with private members that do not have accessors in unit tests
    /// </summary>
    public static class UnitTestReflectionHelper
    {
        /// <summary>
        /// Gets the value of a member that might normally be inaccessible
        /// </summary>
        /// <typeparam name="T">The expected type of the member</typeparam>
        /// <param name="target">The object of which the member belongs to</param>
        /// <param name="name">The name of the member to get the value of</param>
        /// <returns>Returns the value of the specified member</returns>
        public static T GetValue<T>(object target, string name)
        {
            if (target == null)
                throw new ArgumentException(Constants.strExBadTarget);

            object value = null;

            var targetType = target.GetType();
            var targetProperty = targetType.GetProperty(name, 
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | 
                BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | 
                BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy);
            var targetField = targetType.GetField(name,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static |
                BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public |
                BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy);
            if (targetProperty != null)
            {
                value = targetProperty.GetValue(target, null);
            }
            else if (targetField != null)
            {
                value = targetField.GetValue(target);
            }

            return (T)value;
        }

        /// <summary>
        /// Sets the value of the member
        /// </summary>
        /// <typeparam name="T">The type of the member being set</typeparam>
        /// <param name="target">The object that contains the member to set</param>
        /// <param name="name">The name of the member being set</param>
        /// <param name="value">The value to assign to the member</param>
        /// <remarks>If the named member cannot be found, then it will be silently ignored</remarks>
        public static void SetValue<T>(object target, string name, T value)
        {
            if (target == null)
                throw new ArgumentException(Constants.strExBadTarget);

            var targetType = target.GetType();
            var targetProperty = targetType.GetProperty(name, 
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | 
                BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | 
                BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy);
            var targetField = targetType.GetField(name,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static |
                BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public |
                BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy);
            if (targetProperty != null)
            {
                targetProperty.SetValue(target, value, null);
                return;
            }

            if (targetField != null)
            {
                targetField.SetValue(target, value);
            }
        }
	}
}
