/*
 * Holds automation settings as a layer over a parent: each property keeps an optional local value,
 * and its getter falls back to the parent when that value is unset. The default root is a
 * DefaultAutomationProperties. FromXml fills local values only for settings that the XML node
 * carries and that are not deferred to global settings; anything else keeps inheriting.
 * GetAgentPropertiesForInstaller writes the effective dispatcher settings back to XML, with a flag
 * telling whether each one was set at this level. ToString reports the effective values of the
 * whole chain.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

using GalvoMex;

using ELROVAN.AutomationManager.ObjectModel.DataCollection;
using ELROVAN.AutomationManager.ObjectModel.Variables;
using ELROVAN.AutomationManager.ObjectModel.Automation;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
	/// <summary>
	/// Stacking instances (child → parent → defaults) lets a lower level override only the settings
	/// it actually defines.
	/// </summary>
	public class AutomationProperties : IAutomationProperties
	{
		/// <summary>
		/// The fallback for every unset setting; getters use it without a null check, so it must be
		/// non-null before any unset property is read.
		/// </summary>
		private readonly IAutomationProperties _parent;

		#region Fields: Settings

		/// <summary>
		/// In every settings field, null means "not set at this level, inherit from the parent";
		/// only an assignment through a property setter or FromXml makes it local.
		/// </summary>
		private DispatcherDiscovery		                _dispatcherDiscovery				= null;
		private DispatcherLocationType?						_dispatcherLocations				= null;
		private DispatcherRecoveryType?						_dispatcherRecovery					= null;
		private int?												_bandwidthThrottling				= null;
		private ProtocolEncryption?                            _protocolEncryption                 = null;
		private string                                         _agentResourceFolder                = null;
		private UpdateOfDetailedTaskResult?					_updateOfDetailedTaskResult			= null;
		private LaunchWindow                                   _launchWindow                       = null;
		private SnapshotUsedAction?							_snapshotUsedAction					= null;
		private SnapshotSkip?									_snapshotSkip						= null;
		private AutoUpdateAgent?								_autoUpdateAgent					= null;
		private VariablesContainer                             _variables                          = null;
		private bool?											_clocksync							= null;
		#endregion Fields: Settings

		#region Constructors
		/// <summary>
		/// Starts a new chain whose only fallback is the built-in defaults.
		/// </summary>
		public AutomationProperties()
		{
			_parent = new DefaultAutomationProperties();
		}

		public AutomationProperties(IAutomationProperties parent)
		{
			_parent = parent;
		}

		/// <summary>
		/// The parent is assigned before FromXml runs because reading a variables container chains
		/// it onto _parent.Variables.
		/// </summary>
		public AutomationProperties(IAutomationProperties parent, XmlNode node)
		{
			_parent = parent;
			FromXml(node);
		}

		public AutomationProperties(XmlNode node)
		{
			_parent = new DefaultAutomationProperties();
			FromXml(node);
		}
		#endregion Constructors

		#region Properties
		public DispatcherDiscovery DispatcherDiscovery
        {
			get
			{
				// E.g. with no local discovery set, the parent's value is returned; after
				// DispatcherDiscovery is assigned here, the parent is no longer consulted for this
				// setting.
				return _dispatcherDiscovery ?? _parent.DispatcherDiscovery;
			}
			set
			{
				_dispatcherDiscovery = value;
			}
		}

		public DispatcherLocationType DispatcherLocations
		{
			get
			{
				return _dispatcherLocations ?? _parent.DispatcherLocations;
			}
			set
			{
				_dispatcherLocations = value;
			}
		}

		public DispatcherRecoveryType DispatcherRecovery
		{
			get
			{
				return _dispatcherRecovery ?? _parent.DispatcherRecovery;
			}
			set
			{
				_dispatcherRecovery = value;
			}
		}

		/// <summary>
		/// A local 0 is a real value and hides the parent's; only null inherits.
		/// </summary>
		public int BandwidthThrottling
		{
			get
			{
                return _bandwidthThrottling ?? _parent.BandwidthThrottling;
			}
			set
			{
				_bandwidthThrottling = value;
			}
		}

		public ProtocolEncryption ProtocolEncryption
		{
			get
			{
				return _protocolEncryption ?? _parent.ProtocolEncryption;
			}
			set
			{
				_protocolEncryption = value;
			}
		}

		/// <summary>
		/// A local empty string also counts as set, because only null falls through to the parent.
		/// </summary>
		public string AgentResourceFolder
		{
			get
			{
				return _agentResourceFolder ?? _parent.AgentResourceFolder;
			}
			set
			{
				_agentResourceFolder = value;
			}
		}

		public UpdateOfDetailedTaskResult UpdateOfDetailedTaskResult
		{
			get
			{
				return _updateOfDetailedTaskResult ?? _parent.UpdateOfDetailedTaskResult;
			}
			set
			{
				_updateOfDetailedTaskResult = value;
			}
		}

		public LaunchWindow LaunchWindow
		{
			get
			{
				return _launchWindow ?? _parent.LaunchWindow;
			}
			set
			{
				_launchWindow = value;
			}
		}

        public SnapshotUsedAction SnapshotUsedAction
		{
			get
			{
				return _snapshotUsedAction ?? _parent.SnapshotUsedAction;
			}
			set
			{
				_snapshotUsedAction = value;
			}
		}

		public SnapshotSkip SnapshotSkipShutdownAndReboot
        {
			get
			{
				return _snapshotSkip ?? _parent.SnapshotSkipShutdownAndReboot;
			}
			set
			{
				_snapshotSkip = value;
			}
		}

		public AutoUpdateAgent AutoUpdateAgent
		{
			get
			{
				return _autoUpdateAgent ?? _parent.AutoUpdateAgent;
			}
			set
			{
				_autoUpdateAgent = value;
			}
		}

		/// <summary>
		/// The local container, once set, replaces the parent's container as the return value,
		/// although FromXml builds it with the parent's container passed in.
		/// </summary>
		public VariablesContainer Variables
		{
			get
			{
                return _variables ?? _parent.Variables;
			}
			set
			{
				_variables = value;
			}
		}

		public bool ClockSync
		{
			get
			{
				return _clocksync ?? _parent.ClockSync;
			}
			set
			{
				_clocksync = value;
			}
		}
		#endregion Properties

		#region Constants
		private const string    DISPATCHER_LOCATION                       = "dispatcherlocation";
		private const string    DISPATCHER_LOCATION_AUTODETECT_XPATH      = DISPATCHER_LOCATION + "/autodetect";
		private const string    DISPATCHER_LOCATION_ADDRESSLIST_XPATH     = DISPATCHER_LOCATION + "/" + "addresslist";
		private const string    DISPATCHER_LOCATION_FIRSTTRYAUTODETECT_XPATH= DISPATCHER_LOCATION + "/" + "firsttryautodetect";
		private const string    DISPATCHER_LOCATION_RETRIEVE_COMPLETE_LIST_XPATH = DISPATCHER_LOCATION + "/" + "retrievecompletelist";
		private const string    DISPATCHER_LOCATION_RECOVERY_XPATH        = DISPATCHER_LOCATION + "/" + "recovery";
		private const string    BPS_WDS2_WAS_XPATH                        = "bps/wds2was";
		private const string    PROTOCOL_ENCRYPTION_DISPATCHER_XPATH      = "protocolencryptiondispatcher";
		private const string    RESOURCE_CACHE_LOCATION_WINDOWS_XPATH     = "agentcache/resourcecachelocation_windowsagent";
		private const string    TASK_STATUS_UPDATE_METHOD_XPATH           = "taskstatusupdatemethod";
		private const string LAUNCH_WINDOW_RESTRICTIONS_XPATH = "launchwindowrestictions";
		private const string    SNAPSHOT_INTELLIGENCE_ACTION_XPATH        = "snapshotintelligence/action";
		private const string    SNAPSHOT_INTELLIGENCE_SKIP_XPATH          = "snapshotintelligence/skip";
		private const string    OTHER_AGENT_AUTO_UPDATE_XPATH             = "other/agentautoupdate";
		private const string    VARIABLES_CONTAINER                       = "variablescontainer";
		private const string    CLOCKSYNC_XPATH                           = "clocksync";
		private const string    ISAGENTSETTING_ATTRIBUTENAME              = "isagentsetting";
		#endregion Constants

		#region Methods: Public
		public bool FromXml(XmlNode node)
		{
			if (node != null)
			{
				// The discovery object is replaced only when the autodetect node exists and is not
				// deferred to global settings; otherwise the current or inherited discovery stays
				// as it is.
				bool autodetectExists = SettingExists(node, DISPATCHER_LOCATION_AUTODETECT_XPATH);

				if (autodetectExists == true)
				{
					// With autodetect off, the address list is split on ';', empty entries are
					// dropped and each entry is trimmed, e.g. "a; b;;" gives the addresses "a" and
					// "b"; a missing list gives an empty one.
					if (XmlOperations.GetBoolNodeValue(node, DISPATCHER_LOCATION_AUTODETECT_XPATH, false) == false)
					{
						DispatcherDiscovery = new DispatcherDiscovery();
						DispatcherDiscovery.Autodetect = false;
						DispatcherDiscovery.AddressList = new DispatcherAddressList(XmlOperations.GetNodeValue(node, DISPATCHER_LOCATION_ADDRESSLIST_XPATH, String.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => new DispatcherAddress(x.Trim())));
						DispatcherDiscovery.FirstTryAutodetect = XmlOperations.GetBoolNodeValue(node, DISPATCHER_LOCATION_FIRSTTRYAUTODETECT_XPATH, false);
					}
					else
					{
						// With autodetect on, a fresh default DispatcherDiscovery is stored, so
						// any address list or first-try flag from the XML is ignored.
						DispatcherDiscovery = new DispatcherDiscovery();
					}
				}

				if (SettingExists(node, DISPATCHER_LOCATION_RETRIEVE_COMPLETE_LIST_XPATH) == true)
				{
					// The XML stores a boolean: true maps to ASK, false to FIXED;
					// GetAgentPropertiesForInstaller writes it back the same way.
					DispatcherLocations = XmlOperations.GetBoolNodeValue(node, DISPATCHER_LOCATION_RETRIEVE_COMPLETE_LIST_XPATH, false) == true ? DispatcherLocationType.ASK : DispatcherLocationType.FIXED;
				}

				if (SettingExists(node, DISPATCHER_LOCATION_RECOVERY_XPATH) == true)
				{
					// The enum is read from the node's text, with RETRY passed as the default; the
					// same pattern is used for the other enum settings below.
					DispatcherRecovery = XmlOperations.GetEnumNodeValueFromStringNode < DispatcherRecoveryType>(node, DISPATCHER_LOCATION_RECOVERY_XPATH, DispatcherRecoveryType.RETRY, false);
				}
				if (SettingExists(node, BPS_WDS2_WAS_XPATH) == true)
				{
					BandwidthThrottling = XmlOperations.GetIntNodeValue(node, BPS_WDS2_WAS_XPATH, 0);
				}
				if (SettingExists(node, PROTOCOL_ENCRYPTION_DISPATCHER_XPATH) == true)
				{
					ProtocolEncryption = XmlOperations.GetEnumNodeValueFromStringNode<ProtocolEncryption>(node, PROTOCOL_ENCRYPTION_DISPATCHER_XPATH, ProtocolEncryption.Dispatcher, false);
				}
				if (SettingExists(node, RESOURCE_CACHE_LOCATION_WINDOWS_XPATH) == true)
				{
					// Passing null as the default means a read that returns it leaves this setting
					// inheriting from the parent.
					AgentResourceFolder = XmlOperations.GetNodeValue(node, RESOURCE_CACHE_LOCATION_WINDOWS_XPATH, null);
				}
				if (SettingExists(node, TASK_STATUS_UPDATE_METHOD_XPATH) == true)
				{
					UpdateOfDetailedTaskResult = XmlOperations.GetEnumNodeValueFromStringNode<UpdateOfDetailedTaskResult>(node, TASK_STATUS_UPDATE_METHOD_XPATH, UpdateOfDetailedTaskResult.OnJobCompletion, false);
				}
				if (SettingExists(node, LAUNCH_WINDOW_RESTRICTIONS_XPATH) == true)
				{
					// The launch window parses its own sub-node; TimeSpan.Zero is passed in as the
					// second argument.
					LaunchWindow = new LaunchWindow(node.SelectSingleNode(LAUNCH_WINDOW_RESTRICTIONS_XPATH), TimeSpan.Zero);
				}
				if (SettingExists(node, SNAPSHOT_INTELLIGENCE_ACTION_XPATH) == true)
				{
					SnapshotUsedAction = XmlOperations.GetEnumNodeValueFromStringNode<SnapshotUsedAction>(node, SNAPSHOT_INTELLIGENCE_ACTION_XPATH, SnapshotUsedAction.DoNothing, false);
				}
				if (SettingExists(node, SNAPSHOT_INTELLIGENCE_SKIP_XPATH) == true)
				{
					SnapshotSkipShutdownAndReboot = XmlOperations.GetEnumNodeValueFromStringNode<SnapshotSkip>(node, SNAPSHOT_INTELLIGENCE_SKIP_XPATH, SnapshotSkip.None, false);
				}
				if (SettingExists(node, OTHER_AGENT_AUTO_UPDATE_XPATH) == true)
				{
					// When the product edition does not support this setting, the XML value is
					// ignored and Enabled is stored as a local value.
					if (ELROVAN.AutomationManager.Common.ProductEdition.SettingIsSupported("AgentAutoUpdate") == true)
					{
					    AutoUpdateAgent = XmlOperations.GetEnumNodeValueFromStringNode<AutoUpdateAgent>(node, OTHER_AGENT_AUTO_UPDATE_XPATH, AutoUpdateAgent.Enabled, false);
					}
					else
					{
					    AutoUpdateAgent = AutoUpdateAgent.Enabled;
					}
				}
				if (SettingExists(node, VARIABLES_CONTAINER) == true)
				{
					// The new container gets the parent's variables alongside its own node.
					Variables = new VariablesContainer(node.SelectSingleNode(VARIABLES_CONTAINER), _parent.Variables);
				}
				if (SettingExists(node, CLOCKSYNC_XPATH) == true)
				{
					ClockSync = XmlOperations.GetBoolNodeValue(node, CLOCKSYNC_XPATH, false);
				}
				// True is returned for any non-null node, even one that sets nothing; false only
				// for null.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the effective dispatcher values, own or inherited, under rootNode; each
		/// isagentsetting attribute is "true" only when the matching local field is set. Only the
		/// dispatcher settings are written.
		/// </summary>
		public void GetAgentPropertiesForInstaller(XmlNode rootNode)
		{
            XmlOperations.CreateNode(rootNode, "settings");

			{
				// The attribute reflects the local discovery object, not its contents: an
				// inherited discovery is written with isagentsetting "false".
				XmlNode dispLocAutodetectPath = XmlOperations.SetNodeValue(rootNode, DISPATCHER_LOCATION_AUTODETECT_XPATH, DispatcherDiscovery.Autodetect ? "true" : "false");
				XmlOperations.SetAttributeValue(dispLocAutodetectPath, ISAGENTSETTING_ATTRIBUTENAME, _dispatcherDiscovery == null ? "false" : "true");
				// The address list is written only when autodetect is off; the first-try flag
				// below is always written.
				if (DispatcherDiscovery.Autodetect == false)
				{
					XmlOperations.SetNodeValue(rootNode, DISPATCHER_LOCATION_ADDRESSLIST_XPATH, string.Join(";", DispatcherDiscovery.AddressList.Select(a => a.HostName)));
				}
				XmlOperations.SetNodeValue(rootNode, DISPATCHER_LOCATION_FIRSTTRYAUTODETECT_XPATH, DispatcherDiscovery.FirstTryAutodetect ? "true" : "false");
			}

			XmlNode dispLocCompleteListPath = XmlOperations.SetNodeValue(rootNode, DISPATCHER_LOCATION_RETRIEVE_COMPLETE_LIST_XPATH, DispatcherLocations == DispatcherLocationType.ASK ? "true" : "false");
			XmlOperations.SetAttributeValue(dispLocCompleteListPath, ISAGENTSETTING_ATTRIBUTENAME, _dispatcherLocations == null ? "false" : "true");

			XmlNode dispLocRecoveryPath = XmlOperations.SetNodeValue(rootNode, DISPATCHER_LOCATION_RECOVERY_XPATH, DispatcherRecovery.ToString());
			XmlOperations.SetAttributeValue(dispLocRecoveryPath, ISAGENTSETTING_ATTRIBUTENAME, _dispatcherRecovery == null ? "false" : "true");
		}
        #endregion Methods: Public

        #region Methods: Private
        /// <summary>
        /// Decides whether a setting is defined at this level: a missing node or the inner text
        /// "GLOBAL" gives false; a node with no useGlobalSettings attribute gives true; with the
        /// attribute, only the exact value "false" gives true. E.g. useGlobalSettings="true" or
        /// "False" both yield false, so the setting keeps inheriting.
        /// </summary>
        private bool SettingExists(XmlNode node, string name)
		{
			XmlNode tmpNode = node.SelectSingleNode(name);
			if (tmpNode != null)
			{
				// The comparison is case-sensitive, so "global" counts as a local value.
				if (tmpNode.InnerText == "GLOBAL")
				{
					return false;
				}
				if (XmlOperations.AttributeExist(tmpNode, "useGlobalSettings") == false)
				{
					return true;
				}
				else if (XmlOperations.GetAttributeValue(tmpNode, "useGlobalSettings", null) == "false")
				{
					return true;
				}
			}
			return false;
		}
		#endregion Methods: Private
		
		#region Methods: Overridden
		/// <summary>
		/// Every line reads through the properties, so values come from wherever in the chain they
		/// are set; 1024 is only the builder's starting capacity.
		/// </summary>
		public override string ToString()
		{
			StringBuilder returnValue = new StringBuilder(1024);
			returnValue.AppendLineFormat("Autodetect dispatchers: {0}", DispatcherDiscovery.Autodetect);
			returnValue.AppendLineFormat("Dispatcher addresses: {0}", string.Join(", ", DispatcherDiscovery.AddressList));
			returnValue.AppendLineFormat("First try autodetect: {0}", DispatcherDiscovery.FirstTryAutodetect);
			returnValue.AppendLineFormat("Dispatcher locations: {0}", DispatcherLocations);
			returnValue.AppendLineFormat("Bandwidth throttling: {0}", BandwidthThrottling);
			returnValue.AppendLineFormat("Protocol encryption: {0}", ProtocolEncryption);
			returnValue.AppendLineFormat("Agent resource folder: {0}", AgentResourceFolder);
			returnValue.AppendLineFormat("Update of detailed task result: {0}", UpdateOfDetailedTaskResult);
			// "set" is true when the effective launch window is not a DefaultLaunchWindow
			// instance; "active" asks the window itself.
			returnValue.AppendLineFormat("Launch window: set={0} active={1}", LaunchWindow is DefaultLaunchWindow == false, LaunchWindow.IsActive());
			returnValue.AppendLineFormat("Snapshot used action: {0}", SnapshotUsedAction);
			returnValue.AppendLineFormat("Snapshot skip shutdown and reboot: {0}", SnapshotSkipShutdownAndReboot);
			returnValue.AppendLineFormat("Auto update agent: {0}", AutoUpdateAgent);
			returnValue.AppendLineFormat("Clock sync: {0}", ClockSync);

			return returnValue.ToString();
		}
		#endregion
	}
}
