using Microsoft.Win32;

namespace GalvoMex.Registry
{
	/// <summary>
	/// Representation of a registry value.
	/// </summary>
    public class RegistryValue
    {
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
        public RegistryValueKind Type { get; private set; }

		/// <summary>
		/// Gets the kind of the value.
		/// </summary>
		/// <value>
		/// The kind of the value.
		/// </value>
        public ExtendedRegistryValueKind ValueKind { get; private set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
        public object Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistryValue"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="value">The value.</param>
        public RegistryValue(string name, RegistryValueKind type, object value) : this(name, (ExtendedRegistryValueKind)type, value)
        {
        }

	    /// <summary>
	    /// Initializes a new instance of the <see cref="RegistryValue"/> class.
	    /// </summary>
	    /// <param name="name">The name.</param>
	    /// <param name="valueKind">Kind of the value.</param>
	    /// <param name="value">The value.</param>
		public RegistryValue(string name, ExtendedRegistryValueKind valueKind, object value)
        {
            Name = name;
            Type = (RegistryValueKind)valueKind;
            Value = value;
            ValueKind = valueKind;
        }
    }
}
