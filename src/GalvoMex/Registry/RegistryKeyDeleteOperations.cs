using System;
using System.ComponentModel;
using System.IO;
using GalvoMex.Registry.Interop;

namespace GalvoMex.Registry
{
	/// <inheritdoc />
	/// <summary>
	/// Provides generic registry key, subkey and value delete operations.
	/// </summary>
	internal class RegistryKeyDeleteOperations : RegistryKeyReadOperations, IRegistryKeyDeleteOperations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:GalvoMex.Registry.RegistryKeyDeleteOperations" /> class.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="createIfNotExists">If set to <c>true</c> a new key will be created if not existing.</param>
		/// <param name="createVolatile">If set to <c>true</c> a new key will be created or opened in volatile mode.</param>
		protected RegistryKeyDeleteOperations(RegistryLocation location, bool createIfNotExists, bool createVolatile) : base(location, true, createIfNotExists, createVolatile)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:GalvoMex.Registry.RegistryKeyDeleteOperations" /> class.
		/// </summary>
		/// <param name="location">The location.</param>
		public RegistryKeyDeleteOperations(RegistryLocation location) : this(location, false, false)
		{
		}

		/// <summary>
		/// Deletes the subkey.
		/// </summary>
		/// <param name="subKeyName">Name of the subkey to delete.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result DeleteSubKey(string subKeyName)
		{
			Result result;
			try
			{
				DeleteSubKeyInternal(subKeyName);
				result = Result.OKResult;
			}
			catch (Exception exception)
			{
				string uniqueID = RegistryOperations.ConstructUniqueID(RegistryLocation.Hive, RegistryLocation.View, RegistryLocation.Key);
				ExceptionHandler.HandleException(exception, "An error occured while trying to delete subkey {1} in key {0}!", new object[]
				{
					uniqueID,
					subKeyName
				});
				result = new FailedResult(exception);
			}
			return result;
		}

		private void DeleteSubKeyInternal(string subkey)
		{
			try
			{
				RegistryKeyDeleteOperations registryKeyDeleteOperations = new RegistryKeyDeleteOperations(new RegistryLocation(RegistryLocation.Hive, RegistryLocation.View, Path.Combine(RegistryLocation.Key, subkey)));
				using (registryKeyDeleteOperations)
				{
					if (registryKeyDeleteOperations.IsValid)
					{
						if (registryKeyDeleteOperations.GetKeyInfo().SubKeyCount > 0)
						{
							string[] subKeyNames = registryKeyDeleteOperations.GetSubKeyNames();
							for (int index = 0; index < subKeyNames.Length; index++)
							{
								string name = subKeyNames[index];
								registryKeyDeleteOperations.DeleteSubKeyInternal(name);
							}
						}
						Win32Native.DeleteRegKey(this.KeyHandle, RegistryLocation.View, subkey);
					}
				}
			}
			catch (Win32Exception ex)
			{
				int nativeErrorCode = ex.NativeErrorCode;
				if (nativeErrorCode != 2)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Deletes the value.
		/// </summary>
		/// <param name="valueName">Name of the value.</param>
		/// <returns>
		/// A result indicating whether the operation succeeded.
		/// </returns>
		public Result DeleteValue(string valueName)
		{
			Result result;
			try
			{
				if (IsValid)
				{
					Win32Native.DeleteRegValue(KeyHandle, valueName);
				}
				result = Result.OKResult;
			}
			catch (Exception exception)
			{
				Win32Exception ex = exception as Win32Exception;
				if (ex != null && ex.NativeErrorCode == 2)
				{
					result = Result.OKResult;
				}
				else
				{
					string uniqueID = RegistryOperations.ConstructUniqueID(RegistryLocation.Hive, RegistryLocation.View, RegistryLocation.Key);
					ExceptionHandler.HandleException(exception, "An error occured while trying to delete value {1} in key {0}!", new object[]
					{
						uniqueID,
						valueName
					});
					result = new FailedResult(exception);
				}
			}
			return result;
		}
	}
}
