/*
 * Decides whether the current time falls inside a configured weekly launch window and raises
 * OnOpened or OnClosed when that answer changes. The constructor reads settings from XML, parses
 * the restrictions into a bit array per weekday and records the initial availability.
 * StartMonitoring runs a background task that polls IsActive every five seconds until the token is
 * cancelled or Dispose sets the stop event. IndexForTime maps a time of day to a half-hour slot.
 * DefaultLaunchWindow is always active and is never monitored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public partial class LaunchWindow : IDisposable
    {
        /// <summary>
        /// Both events are raised on the monitoring task's thread with a null sender.
        /// </summary>
        public event EventHandler OnOpened;
        public event EventHandler OnClosed;
        
        private enum TimeType
        {
            AgentLocalTime = 1,
            DispatcherUtcTime = 2,
        }

        // timeless state
        private bool _useGlobalSettings;
        private bool _enabled;

        // agent state info
        private TimeType _timeType;
        /// <summary>
        /// Added to the current UTC time when the time type is DispatcherUtcTime.
        /// </summary>
        private TimeSpan _dispatcherUtcTimeOffset;
        
        // volatile state
        private bool _lastWindowAvailability;

        public LaunchWindow(XmlNode node, TimeSpan dispatcherUtcTimeOffset)
        {
            _dispatcherUtcTimeOffset = dispatcherUtcTimeOffset;
            // With a null node every setting keeps its default; _enabled stays false, so IsActive
            // returns true.
            if (node != null)
            {
                string value = XmlOperations.GetNodeValue(node, "WindowRestrictions");
                WindowRestrictions = ParseAdvanced(value);
                
                _enabled = XmlOperations.GetBoolNodeValue(node, "Enabled");
                _timeType = XmlOperations.GetEnumNodeValue<TimeType>(node, "TimeType", TimeType.AgentLocalTime);
                _useGlobalSettings = XmlOperations.GetBoolAttributeValue(node, "useGlobalSettings");
                
                _lastWindowAvailability = IsActive();
            }
        }

        public void StartMonitoring(CancellationToken token)
        {
            // skip default object
            if (this is DefaultLaunchWindow)
            {
                return;
            }
            
            // The snapshot is refreshed so that only changes occurring after monitoring starts
            // raise events.
            _lastWindowAvailability = IsActive();
            
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested && !_stopEvent.IsSet)
                {
                    try
                    {
                        bool currentWindowAvailability = IsActive();
                        
                        if (currentWindowAvailability != _lastWindowAvailability)
                        {
                            if (currentWindowAvailability)
                            {
                                ELROVANDiagnostics.TraceInfo("Launch window opened");
                                OnOpened?.Invoke(null, EventArgs.Empty);
                            }
                            else
                            {
                                ELROVANDiagnostics.TraceInfo("Launch window closed");
                                OnClosed?.Invoke(null, EventArgs.Empty);
                            }
                            
                            _lastWindowAvailability = currentWindowAvailability;
                        }
                        
                        // Waits up to 5000 ms but returns early when either the token or the stop
                        // event is signalled, so the loop can exit promptly.
                        WaitHandle.WaitAny(new[] { token.WaitHandle, _stopEvent.WaitHandle }, 5000);
                    }
                    catch (Exception e)
                    {
                        // An exception is logged and the loop keeps polling after the same wait
                        // instead of ending the task.
                        ELROVANDiagnostics.TraceInfo("Launch window monitoring error: " + e);
                        WaitHandle.WaitAny(new[] { token.WaitHandle, _stopEvent.WaitHandle }, 5000);
                    }
                }
                
                ELROVANDiagnostics.TraceInfo("Reached end of launch window monitoring thread execution");
                
            }, token);
        }
        
        /// <summary>
        /// Keyed by weekday; each BitArray holds one bit per half-hour slot as numbered by
        /// IndexForTime.
        /// </summary>
        private Dictionary<DayOfWeek, BitArray> WindowRestrictions { get; set; }

        // can be overriden by deriving subclasses
        protected virtual DateTime Now => _timeType == TimeType.DispatcherUtcTime
            ? DateTime.UtcNow + _dispatcherUtcTimeOffset
            : DateTime.Now;

        /// <summary>
        /// A disabled window imposes no restriction and is always active; an enabled window with no
        /// parsed restrictions is never active.
        /// </summary>
        public virtual bool IsActive()
        {
            if (!_enabled)
            {
                return true;
            }

            if (WindowRestrictions == null)
            {
                return false;
            }
            
            // Only the availability is used here; the time left until the next change is
            // discarded.
            GetAvailability(WindowRestrictions, Now, out bool isAvailable, out TimeSpan timeLeftUntilChange);

            return isAvailable;
        }
        
        internal static int IndexForTime(DateTime dateTime)
        {
            return IndexForTime(dateTime.TimeOfDay);
        }
        
        /// <summary>
        /// Two slots per hour: 13:45 gives 13 * 2 + 1 = 27, 00:00 gives 0, 23:59 gives 47, so a day
        /// spans 48 slots.
        /// </summary>
        internal static int IndexForTime(TimeSpan time)
        {
            int index = time.Hours * 2;
            
            if (time.Minutes >= 30)
            {
                index++;
            }
            
            return index;
        }

        private const int BITS_PER_HEX_NR = 8;

        /// <summary>
        /// Six groups of eight bits give 48, one bit for each half-hour slot in a day.
        /// </summary>
        private const int BITS_PER_DAY = 6 * BITS_PER_HEX_NR;

        /// <summary>
        /// Only signals the stop event; the monitoring task ends when it next wakes or checks the
        /// loop condition.
        /// </summary>
        public void Dispose()
        {
            _stopEvent.Set();
        }

        ManualResetEventSlim _stopEvent = new ManualResetEventSlim();
    }
    
    /// <summary>
    /// StartMonitoring returns immediately for this type, so it never raises OnOpened or OnClosed.
    /// </summary>
    public class DefaultLaunchWindow : LaunchWindow
    {
        public DefaultLaunchWindow() : base(null, TimeSpan.Zero)
        {
        }
        
        public override bool IsActive()
        {
            return true;
        }
    }
}
