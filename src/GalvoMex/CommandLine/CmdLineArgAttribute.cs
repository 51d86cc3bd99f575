using System;

namespace GalvoMex.CommandLine
{
    /// <summary>
    /// CmdLineArgAttribute is an attribute class for properties that represent command line arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class CmdLineArgAttribute : Attribute
    {
        /// <summary>
        /// This is the command line argument key for the property.
        /// </summary>
        public string KeyName { get; private set; }

        /// <summary>
        /// Specifies the type of argument.
        /// </summary>
        public ArgType ArgumentType { get; private set; }

        /// <summary>
        /// CmdLineArgAttribute constructor.
        /// </summary>
        /// <param name="keyName">The command line argumnet key that is used for this property. Must not be null.</param>
        /// <param name="argumentType">The type of the command line argument.</param>
        public CmdLineArgAttribute(string keyName, ArgType argumentType)
        {
            if (keyName == null)
                throw new ArgumentNullException("keyName");

            KeyName = keyName;
            ArgumentType = argumentType;
        }
    }
}
