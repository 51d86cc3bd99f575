using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace GalvoMex; 

#region EventArgs Classes

public class RegistryChangedEventArgs : EventArgs {

	public RegistryLocation ChangedItem {
		get; set;
	}
}

#endregion EventArgs Classes

public class RegistryMonitor : IDisposable {


	//	Private Variables

	private Thread? _thread = default;
	private readonly object _threadLock = new object();
	private readonly ManualResetEvent _eventReInit = new ManualResetEvent(true);
	private readonly ManualResetEvent _eventTerminate = new ManualResetEvent(false);

	private bool _disposed = false;

	private readonly ConcurrentDictionary<string, RegMonitorItem> _monitorList;


	public event EventHandler<RegistryChangedEventArgs>? RegistryChanged;

	/// <summary>
	/// Raised when [registry has changed]
	/// </summary>
	protected void OnRegChanged(RegistryLocation changedItem) {
		EventOperations.InvokeOnCallerThread(RegistryChanged, this, new RegistryChangedEventArgs { ChangedItem = changedItem });
	}

	//	Public Functions

	/// <summary>
	/// Initializes a new instance of the <see cref="RegistryMonitor"/> class.
	/// </summary>
	public RegistryMonitor() {
		this._monitorList = new ConcurrentDictionary<string, RegMonitorItem>();
	}

	/// <summary>
	/// Gets a value indicating whether this instance is monitoring.
	/// </summary>
	/// <value><c>true</c> if this instance is monitoring; otherwise, <c>false</c>.</value>
	public bool IsMonitoring {
		get {
			return (_thread != null);
		}
	}

	/// <summary>
	/// Gets or sets the default change notify filter.
	/// </summary>
	/// <value>The default change notify filter. Defaults to <c>RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security</c>, which is all possible events.</value>
	private RegChangeNotifyFilter DefaultChangeNotifyFilter { get => _defaultFilter; set => _defaultFilter = value; }
	private RegChangeNotifyFilter _defaultFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security;

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="fullRegistryKey">The full registry key, in the form of "<c>HKEY_LOCAL_MACHINE\Software\SomeKey</c>".
	/// Uses the monitor's default <c>RegChangeNotifyFilter</c>.
	/// </param>
	public void RegisterKeyToMonitor(string fullRegistryKey) {
		this.RegisterKeyToMonitor(fullRegistryKey, _defaultFilter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="fullRegistryKey">The full registry key, in the form of "<c>HKEY_LOCAL_MACHINE\Software\SomeKey</c>".
	/// Uses the monitor's default <c>RegChangeNotifyFilter</c>.
	/// </param>
	public void RegisterKeyToMonitor(string fullRegistryKey, RegistryView view) {
		this.RegisterKeyToMonitor(fullRegistryKey, view, _defaultFilter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="fullRegistryKey">The full registry key, in the form of "<c>HKEY_LOCAL_MACHINE\Software\SomeKey</c>".</param>
	/// <param name="filter">The filter to use.</param>
	public void RegisterKeyToMonitor(string fullRegistryKey, RegChangeNotifyFilter filter) {
		this.RegisterKeyToMonitor(fullRegistryKey, RegistryView.Default, filter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="fullRegistryKey">The full registry key, in the form of "<c>HKEY_LOCAL_MACHINE\Software\SomeKey</c>".</param>
	/// <param name="filter">The filter to use.</param>
	public void RegisterKeyToMonitor(string fullRegistryKey, RegistryView view, RegChangeNotifyFilter filter) {
		var subject = new RegistryLocation(fullRegistryKey, view);
		this.RegisterKeyToMonitor(subject, filter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="hive">The registry hive.</param>
	/// <param name="registryKey">The registry key.</param>
	public void RegisterKeyToMonitor(RegistryHive hive, string registryKey) {
		this.RegisterKeyToMonitor(hive, registryKey, _defaultFilter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="hive">The hive.</param>
	/// <param name="view"></param>
	/// <param name="registryKey">The registry key.</param>
	public void RegisterKeyToMonitor(RegistryHive hive, RegistryView view, string registryKey) {
		this.RegisterKeyToMonitor(hive, view, registryKey, _defaultFilter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="hive">The hive.</param>
	/// <param name="registryKey">The registry key.</param>
	/// <param name="filter">The filter.</param>
	public void RegisterKeyToMonitor(RegistryHive hive, string registryKey, RegChangeNotifyFilter filter) {
		this.RegisterKeyToMonitor(hive, RegistryView.Default, registryKey, filter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="hive">The hive.</param>
	/// <param name="view"></param>
	/// <param name="registryKey">The registry key.</param>
	/// <param name="filter">The filter.</param>
	public void RegisterKeyToMonitor(RegistryHive hive, RegistryView view, string registryKey, RegChangeNotifyFilter filter) {
		var subject = new RegistryLocation(hive, view, registryKey);
		this.RegisterKeyToMonitor(subject, filter);
	}

	/// <summary>
	/// Registers the key to monitor.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="filter">The filter.</param>
	public void RegisterKeyToMonitor(RegistryLocation item, RegChangeNotifyFilter filter) {
		this.AddMonitorItem(item, filter);

	}

	/// <summary>
	/// Unregister a registry key from the monitor, if it exists.
	/// </summary>
	/// <param name="hive"></param>
	/// <param name="registryKey"></param>
	/// <returns></returns>
	public bool UnregisterKeyFromMonitor(RegistryHive hive, string registryKey) {
		return this.RemoveMonitorItem(hive, registryKey);
	}

	/// <summary>
	/// Unregister a registry key from the monitor, if it exists.
	/// </summary>
	/// <param name="fullRegistryKey"></param>
	/// <returns></returns>
	public bool UnregisterKeyFromMonitor(string fullRegistryKey) {
		return this.RemoveMonitorItem(fullRegistryKey);
	}


	/// <summary>
	/// Starts this instance.
	/// </summary>
	public void Start() {
		if (this._disposed)
			throw new ObjectDisposedException(null, "Monitor.Disposed");

		try {
			lock (this._threadLock) {
				if (!this.IsMonitoring) {
					this._eventTerminate.Reset();
					this._eventReInit.Set();
					this._thread = new Thread(this.MonitorThreaded) {
						Name = "QuameniaRegistryMonitor",
						IsBackground = true
					};
					this._thread.Start();
				}
			}
		} catch (Exception ex) {
			ExceptionHandler.HandleException(ex);
		}
	}

	/// <summary>
	/// Stops this instance.
	/// </summary>
	public void Stop() {
		try {
			if (this._disposed)
				throw new ObjectDisposedException(null, "Monitor.Disposed");

			lock (this._threadLock) {
				if (this._thread != null) {
					this._eventTerminate.Set();
					this._thread.Join();
					this._thread = null;
				}
			}
		} catch (Exception ex) {
			ExceptionHandler.HandleException(ex);
		}
	}

	/// <summary>
	/// Adds the monitor item.
	/// </summary>
	/// <param name="subject">The subject item.</param>
	/// <param name="filter">The filter.</param>
	private void AddMonitorItem(RegistryLocation subject, RegChangeNotifyFilter filter) {
		var item = new RegMonitorItem(subject, filter);
		if (this._monitorList.TryAdd(item.Subject.UniqueID, item))
			this._eventReInit.Set();
	}

	/// <summary>
	/// Removes the specified hive and registry key.
	/// </summary>
	/// <param name="hive">The hive.</param>
	/// <param name="registryKey">The registry key.</param>
	/// <returns></returns>
	private bool RemoveMonitorItem(RegistryHive hive, string registryKey) {
		return this.RemoveMonitorItem(hive, RegistryView.Default, registryKey);
	}

	/// <summary>
	/// Removes the specified hive and registry key.
	/// </summary>
	/// <param name="hive">The hive.</param>
	/// <param name="view"></param>
	/// <param name="registryKey">The registry key.</param>
	/// <returns></returns>
	private bool RemoveMonitorItem(RegistryHive hive, RegistryView view, string registryKey) {
		var uniqueID = RegistryOperations.ConstructUniqueID(hive, view, registryKey);
		return this.RemoveMonitorItem(uniqueID);
	}

	/// <summary>
	/// Removes the specified Unique ID from the monitor item list.
	/// </summary>
	/// <param name="uniqueID">The unique ID.</param>
	/// <returns></returns>
	private bool RemoveMonitorItem(string uniqueID) {
		RegMonitorItem? item = null;
		bool removed = this._monitorList.TryRemove(uniqueID, out item);
		if (removed) {
			item.Dispose();
			this._eventReInit.Set();
		}

		return removed;
	}

	/// <summary>
	/// Monitors the registered keys on the monitor thread.
	/// </summary>
	private void MonitorThreaded() {
		try {
			Dictionary<WaitHandle, RegMonitorItem?> handleList = new();

			while (!this._eventTerminate.WaitOne(0)) {
				if (this._eventReInit.WaitOne(0)) {
					this._eventReInit.Reset();

					handleList.Clear();
					handleList.Add(this._eventTerminate, null);
					handleList.Add(this._eventReInit, null);

					if (this._monitorList.Count > 0) {
						foreach (var item in this._monitorList.Values) {
							handleList.Add(item.EventNotify, item);
							item.Init();
						}
					}
				}

				// Create an array of current event handles
				var handles = handleList.Keys.ToArray();

				// Wait on any handles to be signaled
				var chosenMonitorIndex = WaitHandle.WaitAny(handles);
				var chosenMonitor = handleList[handles[chosenMonitorIndex]];


				// Get the signaled item, and fire the event

				if (chosenMonitor != null) {
					chosenMonitor.Reset();
					OnRegChanged(chosenMonitor.Subject);
				}
			}

			foreach (var item in this._monitorList.Values)
				item.Stop();
		} catch (Exception ex) {
			ExceptionHandler.HandleException(ex);
		}
	}

	public void Dispose() {
		this.Stop();

		foreach (var item in this._monitorList.Values)
			item.Dispose();
		this._monitorList.Clear();

		_eventTerminate?.Dispose();
		_eventReInit?.Dispose();

		this._disposed = true;
		GC.SuppressFinalize(this);
	}
}
