using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace GalvoMex;

/// <summary>
/// The kinds of change a <see cref="RegistryMonitor"/> is notified of (REG_NOTIFY_CHANGE_* flags).
/// </summary>
[Flags]
public enum RegChangeNotifyFilter {
	/// <summary>A subkey was added or deleted.</summary>
	Key = 1,
	/// <summary>An attribute of the key changed.</summary>
	Attribute = 2,
	/// <summary>A value of the key was added, deleted or changed.</summary>
	Value = 4,
	/// <summary>The security descriptor of the key changed.</summary>
	Security = 8
}

/// <summary>
/// One key watched by a <see cref="RegistryMonitor"/>: <see cref="EventNotify"/> is signalled when the key or one of its subkeys changes
/// (advapi32 RegNotifyChangeKeyValue; Windows only).
/// </summary>
internal class RegMonitorItem : IDisposable {

	private readonly RegChangeNotifyFilter _filter;
	private readonly AutoResetEvent _eventNotify = new AutoResetEvent(false);
	private RegistryKey _key;

	public RegMonitorItem(RegistryLocation subject, RegChangeNotifyFilter filter) {
		Subject = subject;
		_filter = filter;
	}

	public RegistryLocation Subject { get; }

	public WaitHandle EventNotify => _eventNotify;

	/// <summary>
	/// Opens the key and arms the change notification.
	/// </summary>
	public void Init() {
		Stop();
		using (var hiveKey = RegistryKey.OpenBaseKey(Subject.Hive, Subject.View))
			_key = hiveKey.OpenSubKey(Subject.Key, false);

		if (_key == null)
			throw new InvalidOperationException($"Registry key to monitor does not exist: {Subject.FullPath}");

		Arm();
	}

	/// <summary>
	/// Re-arms the notification after it was signalled.
	/// </summary>
	public void Reset() {
		_eventNotify.Reset();
		if (_key != null)
			Arm();
	}

	/// <summary>
	/// Closes the key, which ends the notification.
	/// </summary>
	public void Stop() {
		_key?.Dispose();
		_key = null;
	}

	public void Dispose() {
		Stop();
		_eventNotify.Dispose();
	}

	private void Arm() {
		int result = RegNotifyChangeKeyValue(_key.Handle, true, _filter, _eventNotify.SafeWaitHandle, true);
		if (result != 0)
			throw new Win32Exception(result);
	}

	[DllImport("advapi32.dll", SetLastError = true)]
	private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);
}
