namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Describes a setting: its node name, its default value and the special value that means "inherit".
    /// </summary>
    public class PropertyInfo<T>
    {
        public string Name { get; private set; }
        public T DefaultValue { get; private set; }
        public T SpecialValue { get; private set; }

        public PropertyInfo(string name, T defaultValue, T specialValue)
        {
            Name = name;
            DefaultValue = defaultValue;
            SpecialValue = specialValue;
        }
    }
}
