/*
 * Holds the wake-on-LAN tasks together with the UTC offset loaded alongside them, a Reload flag
 * that starts true and a check timestamp that starts at DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

using ELROVAN.AutomationManager.Entities.Jobs;

namespace ELROVAN.AutomationManager.ObjectModel.Networking
{
    public class WOLTaskList : List<WOLTask>
    {
        private DateTime _checkWakeOnLanTasks = DateTime.MinValue;

        public WOLTaskList()
        {
            this.Reload = true;
            this.UTCOffset = 0;
        }

        public bool IsTaskDone(Guid masterJobID)
        {
            // A master job id not in the list counts as not done.
            WOLTask task = base.Find(t => t.MasterJobID.Equals(masterJobID));
            return ((task == null) ? false : task.Done);
        }

        public bool Reload { get; set; }

        public int UTCOffset { get; set; }

        public DateTime CheckWakeOnLanTasks
        {
            get { return _checkWakeOnLanTasks; }
            set { _checkWakeOnLanTasks = value; }
        }
    }
}
