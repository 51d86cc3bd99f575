/*
 * Buffers telemetry items in memory and uploads them as JSON to a remote HTTP endpoint. The
 * constructor first asks the backend for sending parameters and sets Enabled to false if that call
 * fails or sending is refused, after which Add and Flush return early. Flush holds a lock on the
 * item list while it folds every TasksTelemetry into one item, posts the whole list and clears it.
 * A successful upload records the send time in the 64-bit LocalMachine registry, while any failure
 * during Flush sets Enabled to false.
 */
using Newtonsoft.Json.Linq;
using ELROVAN.AutomationManager.Entities.Telemetry;
using GalvoMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace ELROVAN.AutomationManager.Common.Telemetry
{
    using Telemetry = ELROVAN.AutomationManager.Entities.Telemetry.Telemetry;

    public class RoaTelemetryManager
    {
        /// <summary>
        /// Both endpoint paths are appended to this base, so it must end with a slash.
        /// </summary>
        private const string DEFAULT_BASE_ADDRESS = "http://telemetry.example/";

        public string SenderId { get; set; }
        public bool Enabled { get; set; }
        public TimeSpan IntervalToSend { get; set; }
        public TimeSpan PrefferedTimeOfDayToSend { get; set; }
        /// <summary>
        /// Shared by Add and Flush, which both lock on this list object itself.
        /// </summary>
        public List<Telemetry> _telemetryItems;

        public RoaTelemetryManager(string _senderId)
        {
            try
            {
                SenderId = _senderId;
                _telemetryItems = new List<Telemetry>();

                using (HttpClient httpClient = new HttpClient())
                {
                    TelemetryParametersRequest request = new TelemetryParametersRequest();

                    System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                    // Blocks on .Result, so the constructor waits for the round trip; a
                    // non-success status throws at the next line and lands in the catch block.
                    HttpResponseMessage response = httpClient.PostAsync(DEFAULT_BASE_ADDRESS + "api/Telemetry/GetTelemetryParameters", new StringContent(jsSerializer.Serialize(request), Encoding.UTF8, "application/json")).Result;

                    response.EnsureSuccessStatusCode();

                    string responseAsStringResult = response.Content.ReadAsStringAsync().Result;

                    TelemetryParametersResponse result = jsSerializer.Deserialize<TelemetryParametersResponse>(responseAsStringResult);

                    ELROVANDiagnostics.TraceInfo("Telemetry parameter retrieval response: " + responseAsStringResult);

                    // Throwing here also ends in the catch block, so Enabled stays false and the
                    // two TimeSpan properties keep their default of zero.
                    if (!result.AllowedToSend)
                        throw new Exception("Sending Telemetry is not allowed from the Quamenia Service Hub backend service");

                    Enabled = result.AllowedToSend;
                    IntervalToSend = result.Interval;
                    PrefferedTimeOfDayToSend = result.PreferredTimeOfDayToSend;
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("RoaTelemetryManager::Exception while trying to set initial telemetry parameters: " + ex);
                Enabled = false;
            }
        }

        public void Add(Telemetry item)
        {
            try
            {
                if (!Enabled)
                    return;


                // Uses the same lock as Flush, so an Add that arrives during an upload waits until
                // the flush finishes.
                lock (_telemetryItems)
                {
                    _telemetryItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Error while adding a Telemetry item:" + ex);
            }
        }

        public void Flush()
        {
            try
            {
                if (!Enabled)
                    return;

                ELROVANDiagnostics.TraceInfo("Trying to flush Telemetry..");


                lock (_telemetryItems)
                {

                    // An empty buffer returns without contacting the server or updating the stored
                    // send time.
                    if (!_telemetryItems.Any())
                        return;

                    MergeTasksTelemetries();
                    UploadTelemetries();

                    // Reached only if the upload did not throw; on failure the items stay buffered
                    // and the catch block disables the manager.
                    _telemetryItems.Clear();
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Error while trying to flush telemetry:" + ex);
                Enabled = false;
            }
        }

        private void MergeTasksTelemetries()
        {
            var tasksTelemetries = _telemetryItems.OfType<TasksTelemetry>();

            if (tasksTelemetries.Any())
            {
                var merged = new TasksTelemetry
                {
                    Type = TelemetryTypes.Tasks
                };

                // Aggregate adds each accumulated dictionary's counts into the next item's Tasks
                // and returns that item, so the last TasksTelemetry ends up with the sums. For
                // example, {x:1} followed by {x:2,y:1} gives {x:3,y:1}. A single item is returned
                // unchanged.
                merged = tasksTelemetries.Aggregate((a, b) =>
                {
                    var bTasks = b.Tasks;
                    foreach (var key in a.Tasks.Keys)
                    {
                        bTasks[key] = bTasks.ContainsKey(key) ? bTasks[key] + a.Tasks[key] : a.Tasks[key];
                    }
                    return b;
                });

                // Removes by the Type property, which also drops the item returned by Aggregate,
                // so the next line adds it back at the end of the list.
                _telemetryItems.RemoveAll(a => a.Type == TelemetryTypes.Tasks);

                _telemetryItems.Add(merged);

            }

        }

        private void UploadTelemetries()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                // Each item is paired with its Type so that items of different kinds can be told
                // apart in one serialized list.
                var request = new PostTelemetryRequest
                {
                    SenderId = SenderId,
                    TypedObjects = _telemetryItems.Select(t => new KeyValuePair<TelemetryTypes, object>(t.Type, t)).ToList()
                };

                HttpResponseMessage response = httpClient.PostAsync(DEFAULT_BASE_ADDRESS + "api/Telemetry/PostTelemetry", new StringContent(jsSerializer.Serialize(request), Encoding.UTF8, "application/json")).Result;

                // Logged before EnsureSuccessStatusCode, so failed attempts are recorded with
                // their status too.
                ELROVANDiagnostics.TraceInfo("Sent {0} telemetry Items with StatusCode: {1}", _telemetryItems.Count, response.StatusCode);

                response.EnsureSuccessStatusCode();

                SetLastSendDateTime(DateTime.UtcNow);
            }
        }

        public DateTime GetLastSendDateTime()
        {
            var telemetryLastSentRegKey = new RegistryLocation(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64, "SOFTWARE\\Quamenia\\ServiceHubAgent");

            // If no value is stored, the fallback is 1 January 2000. Both that fallback and the
            // stored value are formatted with the current culture, and Parse reads them with the
            // current culture too.
            return DateTime.Parse(RegistryOperations.GetString(telemetryLastSentRegKey.Hive, telemetryLastSentRegKey.View, telemetryLastSentRegKey.Key, "TelemetryLastSent", new DateTime(2000, 1, 1).ToString()));
        }

        public void SetLastSendDateTime(DateTime timestamp)
        {
            var telemetryLastSentRegKey = new RegistryLocation(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64, "SOFTWARE\\Quamenia\\ServiceHubAgent");

            // Stores the value without a time-zone marker, so GetLastSendDateTime parses it back
            // with Kind Unspecified even though Flush passes a UTC time.
            RegistryOperations.SetString(telemetryLastSentRegKey.Hive, telemetryLastSentRegKey.View, telemetryLastSentRegKey.Key, "TelemetryLastSent", timestamp.ToString(), false);
        }
    }

}
