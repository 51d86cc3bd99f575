/*
 * Data shapes for telemetry exchange. A post request pairs a sender id with type-tagged objects,
 * and the parameter request and response carry an environment's identity and the sending rules
 * returned for it. Each Telemetry subclass sets Type in its constructor to match the collection it
 * holds and starts that collection empty rather than null.
 */
using ELROVAN.AutomationManager.Enums;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.Entities.Telemetry
{
    public class PostTelemetryRequest
    {
        public string SenderId { get; set; }
        /// <summary>
        /// Each pair's key is the TelemetryTypes tag for its object; the value is typed as object
        /// so that different payload classes fit in one list.
        /// </summary>
        public List<KeyValuePair<TelemetryTypes, object>> TypedObjects { get; set; }
    }

    public class Telemetry
    {
        public TelemetryTypes Type { get; set; }
	}

    public class TasksTelemetry : Telemetry
    {
        /// <summary>
        /// Maps each task key to a double value; a dictionary cannot hold the same key twice.
        /// </summary>
        public Dictionary<string, double> Tasks { get; set; }

        public TasksTelemetry()
        {
            Type = TelemetryTypes.Tasks;
            Tasks = new Dictionary<string, double>();
        }
    }

    public class ComponentTelemetry
    {
        public string Version { get; set; }
        public string OSVersion { get; set; }
        public string OSName { get; set; }
        public long DotNetRelease { get; set; }
        /// <summary>
        /// ComponentTelemetry does not derive from Telemetry, so this Type is a component kind, not
        /// the TelemetryTypes tag.
        /// </summary>
        public TelemetryComponentType Type { get; set; }
    }

    public class DispatchersTelemetryEntity : Telemetry
    {
        public List<ComponentTelemetry> Dispatchers { get; set; }

        public DispatchersTelemetryEntity()
        {
            Type = TelemetryTypes.Dispatchers;
            Dispatchers = new List<ComponentTelemetry>();
        }
    }

    public class AgentsTelemetryEntity : Telemetry
    {
        public List<ComponentTelemetry> Agents { get; set; }

        public AgentsTelemetryEntity()
        {
            Type = TelemetryTypes.Agents;
            Agents = new List<ComponentTelemetry>();
        }
    }

    public class TelemetryParametersRequest
    {
        public Guid EnvironmentId { get; set; }
        public string EnvironmentName { get; set; }
    }

    public class TelemetryParametersResponse
    {
        public bool AllowedToSend { get; set; }
        public TimeSpan Interval { get; set; }
        public TimeSpan PreferredTimeOfDayToSend { get; set; }
        public int BandwidthLimit { get; set; }
    }
}
