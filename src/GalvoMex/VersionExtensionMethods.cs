using System;
using System.Runtime.InteropServices;

namespace GalvoMex
{
	/// <summary>
	/// Adds a extension methods to version for checking OS versions.
	/// </summary>
	public static class VersionExtensionMethods
	{
		private static bool? _IsWorkStationDoNotUse;

		#region GetRealOsVersion
		/// <summary>
		/// Gets the real OS version when the current OS reports itself as version 6.2 (Win8), so that Win8.1 can be detected.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>		  
		private static Version GetRealOSVersion(Version version) {
			if (ReferenceEquals(version, Environment.OSVersion.Version) && version.Major == 6 && version.Minor == 2)
				version = NatviveMethods.GetOSVersion();

			return version;
		} 
		#endregion

		#region Srv2008

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008.
		/// </returns>
		public static bool IsWinSrv2008(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return !IsWorkStation && osVersion.IsVersion(6, 0);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 or greater.
		/// </returns>
		public static bool IsWinSrv2008OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return !IsWorkStation && osVersion.IsVersionOrGreater(6, 0);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 or Windows Vista.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 or Windows Vista.
		/// </returns>
		public static bool IsWinSrv2008OrWinVista(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWinVista(osVersion) || IsWinSrv2008(osVersion);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008, Windows Vista or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008, Windows Vista or greater.
		/// </returns>
		public static bool IsWinSrv2008OrWinVistaOrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWinVistaOrGreater(osVersion) || IsWinSrv2008OrGreater(osVersion);
		}
		#endregion

		#region Srv2008R2

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 R2.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 R2.
		/// </returns>
		public static bool IsWinSrv2008R2(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return !IsWorkStation && osVersion.IsVersion(6, 1);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 R2 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 R2 or greater.
		/// </returns>
		public static bool IsWinSrv2008R2OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return !IsWorkStation && osVersion.IsVersionOrGreater(6, 1);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 R2 or Windows 7.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 R2 or Windows 7.
		/// </returns>
		public static bool IsWinSrv2008R2OrWin7(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin7(osVersion) || IsWinSrv2008R2(osVersion);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2008 R2, Windows 7 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2008 R2, Windows 7 or greater.
		/// </returns>
		public static bool IsWinSrv2008R2OrWin7OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin7OrGreater(osVersion) || IsWinSrv2008R2OrGreater(osVersion);
		}
		#endregion

		#region Srv2012

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012.
		/// </returns>
		public static bool IsWinSrv2012(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return !IsWorkStation && osVersion.IsVersion(6, 2);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 R2.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 R2.
		/// </returns>
		public static bool IsWinSrv2012R2(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return !IsWorkStation && osVersion.IsVersion(6, 3);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 or greater.
		/// </returns>
		public static bool IsWinSrv2012OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return !IsWorkStation && osVersion.IsVersionOrGreater(6, 2);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 R2 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 R2 or greater.
		/// </returns>
		public static bool IsWinSrv2012R2OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return !IsWorkStation && osVersion.IsVersionOrGreater(6, 3);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 or Windows 8.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 or Windows 8.
		/// </returns>
		public static bool IsWinSrv2012OrWin8(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin8(osVersion) || IsWinSrv2012(osVersion);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 R2 or Windows 8.1.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 R2 or Windows 8.1.
		/// </returns>
		public static bool IsWinSrv2012R2OrWin81(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin81(osVersion) || IsWinSrv2012R2(osVersion);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012, Windows 8 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012, Windows 8 or greater.
		/// </returns>
		public static bool IsWinSrv2012OrWin8OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin8OrGreater(osVersion) || IsWinSrv2012OrGreater(osVersion);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Server 2012 R2, Windows 8.1 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows Server 2012 R2, Windows 8.1 or greater.
		/// </returns>
		public static bool IsWinSrv2012R2OrWin81OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWin81OrGreater(osVersion) || IsWinSrv2012R2OrGreater(osVersion);
		}
		#endregion

		private static bool IsVersion(this Version osVersion, int major, int minor)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return ((osVersion.Major == major) && (osVersion.Minor == minor));
		}

		#region PreWinVista

		/// <summary>
		/// Indicates whether the current version is older than Windows Vista, including all versions of Windows 2000, and Windows Server 2003 and Windows Server 2003 R2.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is older than Windows Vista and Windows Server 2008.
		/// </returns>
		public static bool IsPreWinVista(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return (osVersion.Major < 6);
		}
		#endregion

		#region WinVista

		/// <summary>
		/// Indicates whether the current version is Windows Vista.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is Windows Vista.
		/// </returns>
		public static bool IsWinVista(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWorkStation && osVersion.IsVersion(6, 0);
		}

		/// <summary>
		/// Indicates whether the current version is Windows Vista or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is Windows Vista or greater.
		/// </returns>
		public static bool IsWinVistaOrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWorkStation && osVersion.IsVersionOrGreater(6, 0);
		}
		#endregion

		#region Win7

		/// <summary>
		/// Indicates whether the current version is  Windows 7.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows 7.
		/// </returns>
		public static bool IsWin7(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWorkStation && osVersion.IsVersion(6, 1);
		}

		/// <summary>
		/// Indicates whether the current version is  Windows 7 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is Windows 7 or greater.
		/// </returns>
		public static bool IsWin7OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWorkStation && osVersion.IsVersionOrGreater(6, 1);
		}
		#endregion

		#region Win8

		/// <summary>
		/// Indicates whether the current version is  Windows 8.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows 8.
		/// </returns>
		public static bool IsWin8(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return IsWorkStation && osVersion.IsVersion(6, 2);
		}

		/// <summary>
		/// Indicates whether the current version is  Windows 8 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is Windows 8 or greater.
		/// </returns>
		public static bool IsWin8OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;

			return IsWorkStation && osVersion.IsVersionOrGreater(6, 2);
		}
		#endregion

		#region Win8.1

		/// <summary>
		/// Indicates whether the current version is  Windows 8.1.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is  Windows 8.1.
		/// </returns>
		public static bool IsWin81(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return IsWorkStation && osVersion.IsVersion(6, 3);
		}

		/// <summary>
		/// Indicates whether the current version is  Windows 8.1 or later.
		/// </summary>
		/// <param name="osVersion">The current version of the OS.</param>
		/// <returns>
		/// <c>true</c> if the version of the operating system is Windows 8.1 or greater.
		/// </returns>
		public static bool IsWin81OrGreater(this Version osVersion)
		{
			if (osVersion == null)
				osVersion = Environment.OSVersion.Version;
			osVersion = GetRealOSVersion(osVersion);

			return IsWorkStation && osVersion.IsVersionOrGreater(6, 3);
		}
		#endregion

		private static bool IsVersionOrGreater(this Version osVersion, int major, int minor)
		{
			Version requirdVersion = new Version(major, minor);
			return osVersion >= requirdVersion;
		}

		#region Interop


		private static class NatviveMethods
		{
			[StructLayout(LayoutKind.Sequential)]
			private struct OSVERSIONINFOEX
			{
				public int dwOSVersionInfoSize;
				public int dwMajorVersion;
				public int dwMinorVersion;
				public int dwBuildNumber;
				public int dwPlatformId;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public string szCSDVersion;
				public short wServicePackMajor;
				public short wServicePackMinor;
				public short wSuiteMask;
				public byte wProductType;
				public byte wReserved;
			}

			private const uint VER_MINORVERSION = 1;
			private const uint VER_MAJORVERSION = 2;
			private const byte VER_EQUAL = 1;
			private const int ERROR_OLD_WIN_VERSION = 1150;
		
			[DllImport("kernel32.dll", SetLastError = true)]
			static extern ulong VerSetConditionMask(
				ulong dwlConditionMask,
				uint dwTypeBitMask,
				byte dwConditionMask
			);

			[DllImport("kernel32.dll", SetLastError = true)]
			static extern bool VerifyVersionInfo(
			   [In] ref OSVERSIONINFOEX lpVersionInfo,
			   uint dwTypeMask,
			   ulong dwlConditionMask
			);

			[DllImport("kernel32.dll")]
			static extern int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

			private static Version _OsVersion;
			public static Version GetOSVersion()
			{
				if (_OsVersion != null)
					return _OsVersion;

				var result = Environment.OSVersion.Version;
				if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2)
				{
					OSVERSIONINFOEX osVersioninfo = new OSVERSIONINFOEX();
					osVersioninfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
					if (GetVersionEx(ref osVersioninfo) == 0)
						return result;

					ulong conditionMask = 0;
					conditionMask = VerSetConditionMask(conditionMask, VER_MAJORVERSION | VER_MINORVERSION, VER_EQUAL);
					if (!VerifyVersionInfo(ref osVersioninfo, VER_MAJORVERSION | VER_MINORVERSION, conditionMask) && Marshal.GetLastWin32Error() == ERROR_OLD_WIN_VERSION)
					{
						osVersioninfo.dwMinorVersion = 3;
						if (VerifyVersionInfo(ref osVersioninfo, VER_MAJORVERSION | VER_MINORVERSION, conditionMask))
							result = new Version(osVersioninfo.dwMajorVersion, osVersioninfo.dwMinorVersion, osVersioninfo.dwBuildNumber, Environment.OSVersion.Version.Revision);
					}
				}


				_OsVersion = result;
				return result;				
			}
		}

		private static class Interop
		{
			internal enum ProductType
			{
				VER_UNKNOWN = 0,
				VER_NT_WORKSTATION = 1,
				VER_NT_DOMAIN_CONTROLLER = 2,
				VER_NT_SERVER = 3
			}

			[StructLayout(LayoutKind.Sequential)]
			private struct OSVERSIONINFOEX
			{
				public int dwOSVersionInfoSize;
				public int dwMajorVersion;
				public int dwMinorVersion;
				public int dwBuildNumber;
				public int dwPlatformId;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
				public string szCSDVersion;
				public short wServicePackMajor;
				public short wServicePackMinor;
				public short wSuiteMask;
				public byte wProductType;
				public byte wReserved;
			}

			[DllImport("kernel32.dll")]
			static extern int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

			private static OSVERSIONINFOEX GetOsVersionInfo()
			{
				OSVERSIONINFOEX info = new OSVERSIONINFOEX();
				info.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
				GetVersionEx(ref info);
				return info;
			}

			public static ProductType GetProductType()
			{
				return (ProductType)GetOsVersionInfo().wProductType;
			}
		}

		private static bool IsWorkStation
		{
			get
			{
				if (!_IsWorkStationDoNotUse.HasValue)
					_IsWorkStationDoNotUse = (Interop.GetProductType() == Interop.ProductType.VER_NT_WORKSTATION);
				return _IsWorkStationDoNotUse.Value;
			}
		}

		#endregion
	}
}
