/*
 * Watches Windows device-change broadcasts and turns volume arrivals and removals into events
 * carrying a drive root such as "E:\". A hidden form, whose handle is created in its constructor,
 * forwards every window message to the detector's WndProc after normal processing. WndProc keeps
 * only WM_DEVICECHANGE messages with a volume header and skips media and network changes. It
 * converts the unit bitmask to a letter and raises DeviceArrived or DeviceRemoved. Disposing the
 * detector disposes the hidden form, after which its window receives no more broadcasts.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalvoMex;


namespace ELROVAN.OperatingSystem.USBSupport
{
    public class DriveDetectorEventArgs : EventArgs
    {
        /// <summary>
        /// Root path of the affected drive, for example "E:\"; empty until WndProc fills it.
        /// </summary>
        public string Drive;
        public DriveDetectorEventArgs() { Drive = ""; }
    }

    public class USBDriveDetector : IDisposable
    {
        /// <summary>
        /// Owns the window that receives the broadcasts; it lives as long as the detector and is
        /// released only in Dispose.
        /// </summary>
        private readonly USBDriveDetectorForm _messageCatcherForm;

        public USBDriveDetector()
        {
            _messageCatcherForm = new USBDriveDetectorForm(WndProc);            
        }

        public void Dispose()
        {
            if (_messageCatcherForm != null && !_messageCatcherForm.IsDisposed)
            {
                // Disposal goes through InvokeEx on the form; the check above skips a form already
                // disposed, so a second Dispose call does nothing further.
                _messageCatcherForm.InvokeEx(()=>_messageCatcherForm.Dispose());
            }
        }

        #region callback delegate

        /// <summary>
        /// Backing delegate for DeviceArrived, which WndProc reads directly when raising arrival
        /// events.
        /// </summary>
        private DriveDetectorEventHandler DriveDetected;

        public event DriveDetectorEventHandler DeviceArrived
        {
            add { DriveDetected += value; }
            remove { DriveDetected -= value; }
        }

        public event DriveDetectorEventHandler DeviceRemoved;

        #endregion

        #region for DeviceNotification

        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DBT_DEVTYP_HANDLE = 6;
        private const int BROADCAST_QUERY_DENY = 0x424D5144;

        #endregion

        #region for WndProc

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEQUERYREMOVE = 0x8001;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x0002; // drive type is logical volume

        /// <summary>
        /// Native layout of the volume broadcast: size, device type at byte offset 4, reserved,
        /// unit bitmask with bit 0 for drive A, then flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public DEV_BROADCAST_VOLUME_FLAGS dbcv_flags;
        }

        [Flags]
        internal enum DEV_BROADCAST_VOLUME_FLAGS : short
        {
            None = 0,
            /// <summary>
            /// Change affects media in drive. If not set, change affects physical device or drive
            /// </summary>
            DBTF_MEDIA = 0x0001,
            /// <summary>
            ///  Indicated logical volume is a network volume.
            /// </summary>
            DBTF_NET = 0x0002,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DEV_BROADCAST_HANDLE
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
            public IntPtr dbch_handle;
            public IntPtr dbch_hdevnotify;
            public Guid dbch_eventguid;
            public long dbch_nameoffset;
            public byte dbch_data;
            public byte dbch_data1;
        }

        /// <summary>
        /// Runs for every message the hidden form receives, so handlers run inside that form's
        /// message processing, on the thread that pumps its messages.
        /// </summary>
        public void WndProc(Message m)
        {
            DriveDetectorEventHandler driveDetectorEventHandler;

            // if it's a device change message
            if (m.Msg != WM_DEVICECHANGE)
                return;

            switch (m.WParam.ToInt32())
            {
                //Drive Inserted:
                case DBT_DEVICEARRIVAL:
                    // Offset 4 is the device-type field after the 4-byte size in every broadcast
                    // header; checking it first avoids reading a volume structure out of another
                    // kind of broadcast.
                    if (Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_VOLUME)
                        break;

                    var vol = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));

                    // Only changes with no flags pass, so media inserted into an existing drive
                    // and network volumes raise no event.
                    if (vol.dbcv_flags != DEV_BROADCAST_VOLUME_FLAGS.None)
                        break;

                    string driveRoot = DriveMaskToDriveRoot(vol.dbcv_unitmask);

                    // Copying the delegate to a local keeps a concurrent unsubscribe from nulling
                    // it between the check and the call.
                    driveDetectorEventHandler = DriveDetected;

                    if (driveDetectorEventHandler != null)
                    {
                        DriveDetectorEventArgs args = new DriveDetectorEventArgs();
                        args.Drive = driveRoot;
                        driveDetectorEventHandler(this, args);
                    }

                    break;

                //Drive Removed:
                case DBT_DEVICEREMOVECOMPLETE:

                    if (Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_VOLUME)
                        break;

                    // WParam contains a value indicating whether the drive has been inserted or removed.
                    var volRemoved = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));

                    if (volRemoved.dbcv_flags != DEV_BROADCAST_VOLUME_FLAGS.None)
                        break;

                    driveRoot = DriveMaskToDriveRoot(volRemoved.dbcv_unitmask);

                    driveDetectorEventHandler = DeviceRemoved;

                    if (driveDetectorEventHandler == null)
                        break;
                    
                    DriveDetectorEventArgs args1 = new DriveDetectorEventArgs();
                    args1.Drive = driveRoot;
                    driveDetectorEventHandler(this, args1);

                    break;
            }
        }

        #region Drive Mask helpers

        /// <summary>
        /// Halves the mask until it reaches zero, and the step count picks the letter, so the
        /// highest set bit wins. Example: mask 4 (binary 100) reaches 0 on the third halving, i =
        /// 2, giving "C:\". Mask 0 yields "A:\", and a bit above Z leaves '?', giving "?:\".
        /// </summary>
        private static string DriveMaskToDriveRoot(int mask)
        {
            // start from 1, A drive.
            char driveRootChar = '?';
            for (int i = 0; i < "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length; i++)
            {
                mask = mask / 2;
                if (mask == 0)
                {
                    driveRootChar = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[i];
                    break;
                }
            }
            return driveRootChar + ":\\";
        }

        #endregion

        #endregion

        /// <summary>
        /// Hidden top-level window: CreateHandle in the constructor gives the form a real handle
        /// without showing it, so broadcasts such as WM_DEVICECHANGE reach it.
        /// </summary>
        private class USBDriveDetectorForm : Form
        {
            private readonly Action<Message> _wndProc;

            public USBDriveDetectorForm(Action<Message> wndProc)
            {
                _wndProc = wndProc;
                CreateHandle();
            }

            protected override void WndProc(ref Message m)
            {
                //In here we will get whatver message sent from Window...
                base.WndProc(ref m);
                // The callback runs after the base form has handled the message and gets a copy of
                // the struct, so it cannot change the result returned to Windows.
                _wndProc.Invoke(m);
            }
        }
    }
}
