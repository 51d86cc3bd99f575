using System;
using System.IO;
using Microsoft.Win32;
using GalvoMex.Registry.Interop;
using GalvoMex.ExtensionMethods;

namespace GalvoMex.Registry
{
	/// <summary>
	/// Provides generic registry key, subkey, volume and value modification operations.
	/// </summary>
	internal class RegistryKeyModifyOperations : RegistryKeyDeleteOperations, IRegistryKeyModifyOperations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RegistryKeyModifyOperations"/> class.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="createVolatile">if set to <c>true</c> [create volatile].</param>
		public RegistryKeyModifyOperations(RegistryLocation location, bool createVolatile = false) : base(location, true, createVolatile)
		{
		}

		/// <summary>
		/// Creates the sub key.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="createVolatile">if set to <c>true</c> [create volatile].</param>
		/// <returns></returns>
		public IRegistryKeyModifyOperations CreateSubKey(string name, bool createVolatile = false)
		{
			string subKeyPath = Path.Combine(RegistryLocation.Key, name);
			var info = new RegistryLocation(RegistryLocation, subKeyPath);
			return new RegistryKeyModifyOperations(info, createVolatile);
		}

		/// <summary>
		/// Sets the DWORD.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetDWord(string valueName, int value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.DWord);
		}

		/// <summary>
		/// Sets the DWORD.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetDWord(string valueName, uint value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.DWord);
		}

		/// <summary>
		/// Sets a boolean value as a DWORD registry value.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetBooleanAsDWord(string valueName, bool value)
		{
			int intValue = value.ToInt();
			return SetDWord(valueName, intValue);
		}

		/// <summary>
		/// Sets the QWORD.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetQWord(string valueName, long value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.QWord);
		}

		/// <summary>
		/// Sets the QWORD.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetQWord(string valueName, ulong value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.QWord);
		}

		/// <summary>
		/// Sets the multi string.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetMultiString(string valueName, string[] value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.MultiString);
		}

		/// <summary>
		/// Sets the string.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetString(string valueName, string value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.String);
		}

		/// <summary>
		/// Sets the expanded string.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetExpandString(string valueName, string value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.ExpandString);
		}

		/// <summary>
		/// Sets a boolean value as a string registry value.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		/// <param name="representation">The BooleanStringRepresentation.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetBooleanAsString(string valueName, bool value, BooleanStringRepresentation representation)
		{
			string stringValue = value.ToBoolString(representation);
			return SetString(valueName, stringValue);
		}

		/// <summary>
		/// Sets the binary.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetBinary(string valueName, byte[] value)
		{
			return SetRegistryObject(valueName, value, RegistryValueKind.Binary);
		}

		/// <summary>
		/// Sets the registry object.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <param name="valueKind">The value type.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetRegistryObject(string valueName, object value, RegistryValueKind valueKind)
		{
			return SetRegistryObject(valueName, value, (ExtendedRegistryValueKind) valueKind);
		}

		/// <summary>
		/// Sets the registry object.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="value">The value.</param>
		/// <param name="valueKind">The kind of the value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result SetRegistryObject(string valueName, object value, ExtendedRegistryValueKind valueKind)
		{
			Result result;
			try
			{
				Win32Native.SetValue(KeyHandle, valueName, value, valueKind);
				result = Result.OKResult;
			}
			catch (Exception exception)
			{
				string uniqueID = RegistryOperations.ConstructUniqueID(RegistryLocation.Hive, RegistryLocation.View, RegistryLocation.Key);
				ExceptionHandler.HandleException(exception, "An error occured while trying to set value {1} in key {0}!", new object[]
				{
					uniqueID,
					valueName
				});
				result = new FailedResult(exception);
			}
			return result;
		}
	}
}
