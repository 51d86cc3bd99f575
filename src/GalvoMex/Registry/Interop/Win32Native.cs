/*
 * Wraps advapi32 registry calls behind managed helpers. OpenRegKey turns a RegistryLocation into
 * an open SafeRegistryHandle, and the other public methods take such a handle to read, enumerate,
 * write or delete keys and values. Reads go through the private RegQueryValue, which grows a byte
 * buffer until the call fits. ConvertValueDataToValueKind then turns those raw bytes into a
 * string, string array, integer or byte array by value kind, and SetValue does the reverse
 * encoding. A failing Win32 status becomes a Win32Exception, except a not-found on a value read,
 * which yields null or the default.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace GalvoMex.Registry.Interop
{
	internal static class Win32Native
	{
		/// <summary>
		/// Sequential layout keeps the fields in declared order so the class marshals as the native
		/// structure that RegCreateKeyEx takes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal class SECURITY_ATTRIBUTES
		{
			internal int nLength;

			internal IntPtr pSecurityDescriptor;

			internal int bInheritHandle;
		}

		/// <summary>
		/// Access masks for RegOpenKeyEx; OpenRegKey uses the literal values of KEY_READ and
		/// KEY_READWRITE directly.
		/// </summary>
		private const int KEY_READ = 131097;

		private const int KEY_WRITE = 131078;

		private const int KEY_READWRITE = 131103;

		/// <summary>
		/// Status codes returned by the advapi32 calls; several methods compare against the same
		/// values as literals 234, 0 and 2.
		/// </summary>
		private const int ERROR_MORE_DATA = 234;

		private const int ERROR_NO_MORE_ITEMS = 259;

		private const int ERROR_SUCCESS = 0;

		private const int ERROR_FILE_NOT_FOUND = 2;

		/// <summary>
		/// Each import returns the Win32 status code directly, so callers test the returned int
		/// instead of reading a last-error value.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegOpenKeyEx(SafeRegistryHandle hKey, string lpSubKey, int ulOptions, int samDesired, out SafeRegistryHandle hkResult);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegQueryValueEx(SafeRegistryHandle hKey, string lpValueName, int[] lpReserved, ref int lpType, [Out] byte[] lpData, ref int lpcbData);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegCreateKeyEx(SafeRegistryHandle hKey, string lpSubKey, int reserved, string lpClass, int dwOptions, int samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out SafeRegistryHandle hkResult, out int lpdwDisposition);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegSetValueEx(SafeRegistryHandle hKey, string lpValueName, int reserved, int dwType, byte[] lpData, int cbData);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteKeyEx(SafeRegistryHandle hKey, string lpSubKey, RegistryView samDesired, int reserved);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteKey(SafeRegistryHandle hKey, string lpSubKey);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegDeleteValue(SafeRegistryHandle hKey, string lpValueName);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegQueryInfoKey(SafeRegistryHandle hKey, [Out] StringBuilder lpClass, int[] lpcbClass, IntPtr lpReserved, ref int lpcSubKeys, int[] lpcbMaxSubKeyLen, int[] lpcbMaxClassLen, ref int lpcValues, int[] lpcbMaxValueNameLen, int[] lpcbMaxValueLen, int[] lpcbSecurityDescriptor, int[] lpftLastWriteTime);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegEnumKeyEx(SafeRegistryHandle hKey, int dwIndex, StringBuilder lpName, ref int lpcbName, int[] lpReserved, [Out] StringBuilder lpClass, int[] lpcbClass, long[] lpftLastWriteTime);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int RegEnumValue(SafeRegistryHandle hKey, int dwIndex, StringBuilder lpValueName, ref int lpcValueName, IntPtr lpReserved, ref int lpType, IntPtr lpData, ref int lpcbData);

		/// <summary>
		/// Opens the subkey under its hive with the view flag OR'd into the access mask, read-only
		/// unless writable is true; the caller owns and must dispose the returned handle.
		/// </summary>
		public static SafeRegistryHandle OpenRegKey(RegistryLocation registryLocation, bool writable, bool isPerfData)
		{
			// The hive enum value is used as the predefined root handle value, narrowed to int
			// before becoming an IntPtr.
			IntPtr hKey = (IntPtr)(int)registryLocation.Hive;
			SafeRegistryHandle hkResult;
			RegistryView Subkey = registryLocation.View;
			string key = registryLocation.Key;
			// The wrapper owns the root handle, and so closes it on dispose, only when isPerfData
			// is true; the using block disposes just this wrapper, not hkResult.
			using (SafeRegistryHandle safeRegistryHandle = new SafeRegistryHandle(hKey, isPerfData))
			{
				int valueRet = RegOpenKeyEx(safeRegistryHandle, key, 0, checked((int)Subkey) | ((!writable) ? 131097 : 131103), out hkResult);
				checked
				{
					// A zero status with an invalid handle still throws, giving a Win32Exception
					// built from status 0.
					if (valueRet != 0 || hkResult.IsInvalid)
					{
						throw new Win32Exception(valueRet);
					}
					return hkResult;
				}
			}
		}

		/// <summary>
		/// Returns defaultValue when the value does not exist; otherwise it decodes the bytes by
		/// their reported kind, and defaultValue also decides integer signedness.
		/// </summary>
		public static object RegQueryValue(SafeRegistryHandle hkey, string valueName, object defaultValue, out ExtendedRegistryValueKind valueKind, RegistryValueOptions valueOptions)
		{
			checked
			{
				object value = defaultValue;
				byte[] array = RegQueryValue(hkey, valueName, out valueKind);
				if (array != null)
				{
					value = ConvertValueDataToValueKind(array, valueKind, valueOptions, defaultValue);
				}
				return value;
			}
		}

		/// <summary>
		/// Retries RegQueryValueEx while it reports ERROR_MORE_DATA. Each pass uses the size
		/// written back if it exceeds the current buffer, else grows by 4096. For example, 256
		/// bytes failing with a reported 1000 retries with 1000, while an initialBufferSize of 0
		/// starts at 4096.
		/// </summary>
		private static byte[] RegQueryValue(SafeRegistryHandle hkey, string valueName, out ExtendedRegistryValueKind valueKind, int initialBufferSize = 256)
		{
			byte[] data = null;
			checked
			{
				int bufferSize = 0;
				valueKind = default(ExtendedRegistryValueKind);
				int type = 0;
				int lpcbData = initialBufferSize;
				int retVal;
				do
				{
					if (bufferSize >= lpcbData)
					{
						bufferSize += 4096;
					}
					else
					{
						bufferSize = lpcbData;
					}
					data = new byte[bufferSize];
					lpcbData = bufferSize;
					retVal = RegQueryValueEx(hkey, valueName, null, ref type, data, ref lpcbData);
				}
				while (retVal == 234);
				if (retVal == 0)
				{
					valueKind = type.ToExtendedRegistryValueKind();
					// Trims the buffer to the byte count actually written so decoding sees no
					// trailing slack.
					Array.Resize(ref data, lpcbData);
					return data;
				}
				// A missing value (ERROR_FILE_NOT_FOUND) returns null with valueKind left at its
				// default; any other status throws.
				if (retVal == 2)
				{
					return null;
				}
				throw new Win32Exception(retVal);
			}
		}

		/// <summary>
		/// Decodes UTF-16 bytes and drops one trailing null, so "ab\0" becomes "ab".
		/// </summary>
		private static string ConvertValueDataToString(this byte[] valueData)
		{
			return Encoding.Unicode.GetChars(valueData).ConvertValueDataToString();
		}

		private static string ConvertValueDataToString(this char[] valueData)
		{
			if (valueData.Length > 0 && valueData[valueData.Length - 1] == '\0')
			{
				return new string(valueData, 0, valueData.Length - 1);
			}
			return new string(valueData);
		}

		/// <summary>
		/// Splits a null-separated char block into strings, first appending a terminator if it is
		/// absent. Tracing "a\0\0b\0" gives "a", an empty string for the inner empty slot, then
		/// "b". An empty slot just before the block's end is not added, so "a\0b\0\0" yields only
		/// "a" and "b". An empty block yields an empty array.
		/// </summary>
		private static string[] ConvertValueDataToStringArray(this char[] chArray)
		{
			if (chArray.Length > 0 && chArray[chArray.Length - 1] != 0)
			{
				char[] valueArray = new char[chArray.Length + 1];
				Array.Copy(chArray, valueArray, chArray.Length);
				valueArray[valueArray.Length - 1] = '\0';
				chArray = valueArray;
			}
			List<string> strArray = new List<string>();
			int j = 0;
			checked
			{
				int valDataLen = chArray.Length;
				int nextIndexOfZero;
				while (j < valDataLen)
				{
					for (nextIndexOfZero = j; nextIndexOfZero < valDataLen && chArray[nextIndexOfZero] != 0; nextIndexOfZero++)
					{
					}
					if (nextIndexOfZero >= valDataLen)
					{
						strArray.Add(new string(chArray, j, valDataLen - j));
					}
					else
					{
						if (nextIndexOfZero - j > 0)
						{
							strArray.Add(new string(chArray, j, nextIndexOfZero - j));
						}
						else
						{
							if (nextIndexOfZero != valDataLen - 1)
							{
								strArray.Add(string.Empty);
							}
						}
					}
					j = nextIndexOfZero + 1;
				}
				return strArray.ToArray();
			}
		}

		private static string[] ConvertValueDataToStringArray(this byte[] valueData)
		{
			return Encoding.Unicode.GetChars(valueData).ConvertValueDataToStringArray();
		}

		/// <summary>
		/// Maps raw bytes to a managed value by kind; unrecognised kinds and integer data longer
		/// than 8 bytes come back as the raw byte array.
		/// </summary>
		private static object ConvertValueDataToValueKind(byte[] valueData, ExtendedRegistryValueKind valueKind, RegistryValueOptions valueOptions, object defaultValue)
		{
			object retVal = defaultValue;
			checked
			{
				if (valueData == null)
				{
					return retVal;
				}
				switch (valueKind)
				{
				case ExtendedRegistryValueKind.String:
					retVal = valueData.ConvertValueDataToString();
					break;
				case ExtendedRegistryValueKind.ExpandString:
				{
					string xpandedStr2 = valueData.ConvertValueDataToString();
					// Environment variables are expanded unless the caller passes
					// DoNotExpandEnvironmentNames.
					if (xpandedStr2 != null && !valueOptions.HasFlag(RegistryValueOptions.DoNotExpandEnvironmentNames))
					{
						xpandedStr2 = Environment.ExpandEnvironmentVariables(xpandedStr2);
					}
					retVal = xpandedStr2;
					break;
				}
				// DWord and QWord share one path keyed on data length rather than kind. Up to 4
				// bytes gives a 32-bit number and up to 8 bytes a 64-bit one, signed when
				// defaultValue is int or long and unsigned otherwise. RegQueryValues passes a null
				// default, so there a DWord comes back as uint.
				case ExtendedRegistryValueKind.DWord:
				case ExtendedRegistryValueKind.QWord:
					if (valueData.Length <= 4)
					{
						if (defaultValue is int || defaultValue is long)
						{
							retVal = BitConverter.ToInt32(valueData, 0);
							break;
						}
						retVal = BitConverter.ToUInt32(valueData, 0);
					}
					else if (valueData.Length <= 8)
					{
						if (defaultValue is long || defaultValue is int)
						{
							retVal = BitConverter.ToInt64(valueData, 0);
							break;
						}
						retVal = BitConverter.ToUInt64(valueData, 0);
					}
					else
					{
						retVal = valueData;
					}
					break;
				case ExtendedRegistryValueKind.MultiString:
					retVal = valueData.ConvertValueDataToStringArray();
					break;
				default:
					retVal = valueData;
					break;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Deletes the named subkey in the given view; if advapi32 has no RegDeleteKeyEx entry
		/// point, it falls back to RegDeleteKey, which takes no view.
		/// </summary>
		public static void DeleteRegKey(SafeRegistryHandle hkey, RegistryView view, string name)
		{
			int retVal;
			try
			{
				retVal = RegDeleteKeyEx(hkey, name, view, 0);
			}
			catch (EntryPointNotFoundException)
			{
				retVal = RegDeleteKey(hkey, name);
			}
			if (retVal != 0)
			{
				throw new Win32Exception(retVal);
			}
		}

		/// <summary>
		/// Reads only the subkey and value counts; the other outputs are passed as null so the call
		/// skips them.
		/// </summary>
		public static RegKeyInfo RegQueryKeyInfo(SafeRegistryHandle hkey)
		{
			int subkeyCount = 0;
			int valueCount = 0;
			int retVal = RegQueryInfoKey(hkey, null, null, IntPtr.Zero, ref subkeyCount, null, null, ref valueCount, null, null, null, null);
			if (retVal != 0)
			{
				throw new Win32Exception(retVal);
			}
			return new RegKeyInfo(subkeyCount, valueCount);
		}

		/// <summary>
		/// Lazily yields each value name by index from zero; a status other than
		/// ERROR_NO_MORE_ITEMS surfaces as an exception only when enumeration reaches that index.
		/// </summary>
		public static IEnumerable<string> RegQueryValueNames(SafeRegistryHandle hkey)
		{
			int index = 0;
			StringBuilder nameBuilder = new StringBuilder(260);
			int retVal;
			do
			{
				do
				{
					// nameLength is reset to the builder's capacity before each call because
					// RegEnumValue overwrites it.
					int nameLength = nameBuilder.Capacity;
					int type = 0;
					int dataLength = 0;
					retVal = RegEnumValue(hkey, index, nameBuilder, ref nameLength, IntPtr.Zero, ref type, IntPtr.Zero, ref dataLength);
					// On ERROR_MORE_DATA the builder is replaced with capacity one more than the
					// returned nameLength, and the same index is retried.
					if (retVal == ERROR_MORE_DATA)
					{
						nameBuilder = new StringBuilder(nameLength + 1);
					}
				}
				while (retVal == ERROR_MORE_DATA);
				if (retVal == ERROR_SUCCESS)
				{
					yield return nameBuilder.ToString();
				}
				index++;
			}
			while (retVal == ERROR_SUCCESS);
			if (retVal != ERROR_NO_MORE_ITEMS)
			{
				throw new Win32Exception(retVal);
			}
		}

		/// <summary>
		/// Type code 0 maps to None, and other codes go through ToAnEnum; ToValueType below maps
		/// None back to 0.
		/// </summary>
		private static ExtendedRegistryValueKind ToExtendedRegistryValueKind(this int valueType)
		{
			if (valueType == 0)
			{
				return ExtendedRegistryValueKind.None;
			}
			return valueType.ToAnEnum<ExtendedRegistryValueKind>(false);
		}

		private static int ToValueType(this ExtendedRegistryValueKind valueKind)
		{
			if (valueKind == ExtendedRegistryValueKind.None)
			{
				return 0;
			}
			return (int)valueKind;
		}

		/// <summary>
		/// Enumerates like RegQueryValueNames but also reads each value. Passing a null data
		/// pointer makes RegEnumValue report only the data size in dataLength, which then sizes the
		/// first read buffer.
		/// </summary>
		public static IEnumerable<RegistryValue> RegQueryValues(SafeRegistryHandle hkey, RegistryValueOptions valueOptions)
		{
			int index = 0;
			StringBuilder nameBuilder = new StringBuilder(260);
			int retVal;
			do
			{
				int type = 0;
				int dataLength = 0;
				do
				{
					int nameLength = nameBuilder.Capacity;
					retVal = RegEnumValue(hkey, index, nameBuilder, ref nameLength, IntPtr.Zero, ref type, IntPtr.Zero, ref dataLength);
					if (retVal == ERROR_MORE_DATA)
					{
						nameBuilder = new StringBuilder(nameLength + 1);
					}
				}
				while (retVal == ERROR_MORE_DATA);
				if (retVal == ERROR_SUCCESS)
				{
					string name = nameBuilder.ToString();
					ExtendedRegistryValueKind valueKind;
					byte[] data = RegQueryValue(hkey, name, out valueKind, dataLength);
					// A value that vanished between enumeration and read comes back as null and is
					// skipped rather than yielded.
					if (data != null)
					{
						object value = ConvertValueDataToValueKind(data, valueKind, valueOptions, null);
						yield return new RegistryValue(name, valueKind, value);
					}
				}
				index++;
			}
			while (retVal == ERROR_SUCCESS);
			if (retVal != ERROR_NO_MORE_ITEMS)
			{
				throw new Win32Exception(retVal);
			}
		}

		/// <summary>
		/// Encodes value by kind, then writes it. Strings get a null terminator, and an array
		/// ["a","b"] becomes "a\0b\0\0". DWord and QWord keep uint or ulong bit patterns and
		/// otherwise go through Convert.ToInt32 or ToInt64, so uint 4294967295 and int -1 both
		/// write FF FF FF FF.
		/// </summary>
		public static void SetValue(SafeRegistryHandle hkey, string valueName, object value, ExtendedRegistryValueKind valueKind)
		{
			byte[] data;
			switch (valueKind)
			{
			case ExtendedRegistryValueKind.String:
			case ExtendedRegistryValueKind.ExpandString:
				data = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + "\0");
				break;
			case ExtendedRegistryValueKind.MultiString:
				data = Encoding.Unicode.GetBytes(string.Concat(((string[])value).Select(s => s + "\0")) + "\0");
				break;
			case ExtendedRegistryValueKind.DWord:
				data = value is uint ? BitConverter.GetBytes((uint)value) : BitConverter.GetBytes(Convert.ToInt32(value));
				break;
			case ExtendedRegistryValueKind.QWord:
				data = value is ulong ? BitConverter.GetBytes((ulong)value) : BitConverter.GetBytes(Convert.ToInt64(value));
				break;
			default:
				// Other kinds expect a byte array; null writes zero bytes.
				data = (byte[])value ?? new byte[0];
				break;
			}
			int retVal = RegSetValueEx(hkey, valueName, 0, valueKind.ToValueType(), data, data.Length);
			if (retVal != 0)
			{
				throw new Win32Exception(retVal);
			}
		}

		public static void DeleteRegValue(SafeRegistryHandle hKey, string valueName)
		{
			int retVal = RegDeleteValue(hKey, valueName);
			if (retVal != 0)
			{
				throw new Win32Exception(retVal);
			}
		}
	}
}
