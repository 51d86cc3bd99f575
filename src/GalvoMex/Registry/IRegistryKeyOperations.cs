using System;
using Microsoft.Win32;

namespace GalvoMex.Registry
{
    /// <summary>
    /// An opened registry key that can be inspected. Dispose to close the key.
    /// </summary>
    public interface IRegistryKeyReadOperations : IDisposable
    {
        RegistryLocation RegistryLocation { get; }

        /// <summary>True if the key could be opened.</summary>
        bool IsValid { get; }

        RegKeyInfo GetKeyInfo();

        string[] GetSubKeyNames();
    }

    /// <summary>
    /// An opened registry key whose subkeys and values can be deleted.
    /// </summary>
    public interface IRegistryKeyDeleteOperations : IRegistryKeyReadOperations
    {
        Result DeleteSubKey(string subKeyName);

        Result DeleteValue(string valueName);
    }

    /// <summary>
    /// An opened (or created) registry key whose subkeys and values can be created, changed and deleted.
    /// </summary>
    public interface IRegistryKeyModifyOperations : IRegistryKeyDeleteOperations
    {
        IRegistryKeyModifyOperations CreateSubKey(string name, bool createVolatile = false);

        Result SetDWord(string valueName, int value);

        Result SetDWord(string valueName, uint value);

        Result SetBooleanAsDWord(string valueName, bool value);

        Result SetQWord(string valueName, long value);

        Result SetQWord(string valueName, ulong value);

        Result SetMultiString(string valueName, string[] value);

        Result SetString(string valueName, string value);

        Result SetExpandString(string valueName, string value);

        Result SetBooleanAsString(string valueName, bool value, ExtensionMethods.BooleanStringRepresentation representation);

        Result SetBinary(string valueName, byte[] value);

        Result SetRegistryObject(string valueName, object value, RegistryValueKind valueKind);

        Result SetRegistryObject(string valueName, object value, ExtendedRegistryValueKind valueKind);
    }
}
