/*
 * Reads typed property values; int calls bind to the non-generic overload, and string cannot use
 * the generic one because of its struct constraint.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public interface IReadStrategy
    {
        PropertyValue<int> ReadPropertyValue(ObjectProperties settings, PropertyInfo<int> property);

        PropertyValue<string> ReadPropertyValue(ObjectProperties settings, PropertyInfo<string> property);

        PropertyValue<T> ReadPropertyValue<T>(ObjectProperties settings, PropertyInfo<T> property) where T : struct;
    }
}
