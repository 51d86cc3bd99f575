/*
 * Maps a drive letter to the device instance ID of the USB device behind it, and lists connected
 * USB mass storage devices by walking every controller and hub. FindInstanceID matches the
 * volume's device number against each present disk interface through SetupAPI, then reads the ID
 * of that disk's parent devnode. GetMassStorageDeviceForDrive joins the two by looking up that ID
 * in a freshly enumerated list. Nothing is cached, so each lookup re-walks the bus.
 */
using ELROVAN.OperatingSystem.USBSupport.USB;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ELROVAN.OperatingSystem.USBSupport
{
    public static class USBManager
    {
        /// <summary>
        /// Returns null when the letter gives no USB ID or when no enumerated device has exactly
        /// that InstanceID, since List.Find yields null for reference types.
        /// </summary>
        public static MassStorageDevice GetMassStorageDeviceForDrive(char driveletter)
        {
            string id = FindInstanceID(driveletter);
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            List<MassStorageDevice> connectedMassStorageDevices = GetConnectedMassStorageDevices();
            return connectedMassStorageDevices.Find((MassStorageDevice d) => d.InstanceID.Equals(id));
        }

        public static string GetInstanceIDForDrive(char driveletter)
        {
            return FindInstanceID(driveletter);
        }

        /// <summary>
        /// Returns the parent device ID only when it begins with USB\VID, and null in every other
        /// case.
        /// </summary>
        private static string FindInstanceID(char driveletter)
        {
            int memberStringArraySize, memberIndex;
            IntPtr pDevInfoSet;
            string path = string.Empty;

            // For 'E' the queried path is \\?\E:\; a negative number ends the search at once.
            int driveNumber = Device.GetDeviceNumber(string.Format(@"\\?\{0}:\", driveletter));

            if (driveNumber < 0)
            {
                return null;
            }

            Guid guid = new Guid(USB.UsbApi.DiskDrive);

            // Lists only present devices that expose the disk interface class, and the list is
            // destroyed after the loop, including after the break.
            pDevInfoSet = USB.UsbApi.SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, USB.UsbApi.DIGCF_PRESENT | USB.UsbApi.DIGCF_DEVICEINTERFACE);

            if (pDevInfoSet != USB.UsbApi.INVALID_HANDLE_VALUE)
            {
                bool fMoreData = true;
                memberIndex = 0;

                while (fMoreData)
                {
                    USB.UsbApi.SP_DEVICE_INTERFACE_DATA interfaceData = new USB.UsbApi.SP_DEVICE_INTERFACE_DATA();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    // A false result at memberIndex ends the loop, so indices run from zero until
                    // enumeration is exhausted.
                    fMoreData = USB.UsbApi.SetupDiEnumDeviceInterfaces(pDevInfoSet, IntPtr.Zero, ref guid, memberIndex, ref interfaceData);

                    if (fMoreData)
                    {
                        USB.UsbApi.SP_DEVINFO_DATA devInfo = new USB.UsbApi.SP_DEVINFO_DATA();
                        devInfo.cbSize = Marshal.SizeOf(devInfo);

                        USB.UsbApi.SP_DEVICE_INTERFACE_DETAIL_DATA detailData = new USB.UsbApi.SP_DEVICE_INTERFACE_DETAIL_DATA();
                        // SetupAPI expects the size of the fixed header, not the whole struct: 4
                        // plus one character on 32-bit (6 with 2-byte chars), 8 on 64-bit because
                        // of alignment.
                        detailData.cbSize = IntPtr.Size == 4 ? (4 + Marshal.SystemDefaultCharSize) : 8;
                        // 2048 serves both as the detail buffer size passed here and as the byte
                        // size of the ID buffer below.
                        memberStringArraySize = 2048;
                        
                        int numRequiredBufferSize = 0;
                        if (USB.UsbApi.SetupDiGetDeviceInterfaceDetail(pDevInfoSet, ref interfaceData, ref detailData, memberStringArraySize, ref numRequiredBufferSize, ref devInfo))
                        {
                            // Only the interface whose device number equals the volume's number is
                            // the disk behind the letter.
                            if (Device.GetDeviceNumber(detailData.DevicePath) == driveNumber)
                            {
                                IntPtr pchIdentifierBuffer;
                                IntPtr pParentDevInst;
                                // The parent of the disk devnode is the device whose ID is later
                                // compared against the enumerated InstanceId values.
                                USB.UsbApi.CM_Get_Parent(out pParentDevInst, devInfo.DevInst, 0);

                                pchIdentifierBuffer = Marshal.AllocHGlobal(memberStringArraySize);
                                USB.UsbApi.CM_Get_Device_ID(pParentDevInst, pchIdentifierBuffer, memberStringArraySize, 0);
                                path = Marshal.PtrToStringAuto(pchIdentifierBuffer);

                                Marshal.FreeHGlobal(pchIdentifierBuffer);

                                break;
                            }
                        }                            
                    }

                    memberIndex++;
                }
                USB.UsbApi.SetupDiDestroyDeviceInfoList(pDevInfoSet);
            }

            // If no disk matched, path is still empty, so this fails and null is returned.
            if (path.StartsWith(@"USB\VID"))
            {
                return path;
            }

            return null;
        }

        /// <summary>
        /// If the walk throws, the exception goes to the handler and the devices gathered so far
        /// are still converted and returned. Vendor and Manufacturer both receive the Manufacturer
        /// string.
        /// </summary>
        public static List<MassStorageDevice> GetConnectedMassStorageDevices()
        {
            UsbBus usbBus = new UsbBus();
           
            List<Device> devices = new List<Device>();

            try
            {
                foreach (UsbController controller in usbBus.Controller)
                {
                    foreach (UsbHub hub in controller.Hubs)
                    {
                        GetMassStorageDevicesFromHub(hub, devices);
                    }
                }
            }
            catch (Exception ex)
            {
                Core.ExceptionHandler.HandleException(ex);
            }

            return new List<MassStorageDevice>(devices.ConvertAll((Device a) => {
                return new MassStorageDevice() { InstanceID = a.InstanceId, Product=a.Product,ProductID = a.DeviceDescriptor.idProduct,Vendor = a.Manufacturer, VendorID= a.DeviceDescriptor.idVendor, SerialNumber = a.SerialNumber,Manufacturer = a.Manufacturer };
            }));
        }


        /// <summary>
        /// Hubs found among a hub's devices are recursed into before the connection and class
        /// checks, so those checks never filter out a hub's children.
        /// </summary>
        private static void GetMassStorageDevicesFromHub(UsbHub hub, List<Device> devices)
        {

            foreach (Device device in hub.Devices)
            {
                if (device == null)
                {
                    continue;
                }

                UsbHub deviceAsHub = device as UsbHub;

                if(deviceAsHub != null)
                {
                    GetMassStorageDevicesFromHub(deviceAsHub, devices);
                    continue;
                }

                if(device.IsConnected == false)
                {
                    continue;
                }

                UsbApi.UsbDeviceClass bDeviceClass = device.DeviceDescriptor.bDeviceClass;

                // A device class of 0 means the class is given per interface, so the interface
                // descriptor decides.
                if(bDeviceClass != 0)
                {
                    continue;
                }

                if(device.InterfaceDescriptor == null)
                {
                    continue;
                }

                // Only the first interface is examined, so a device whose mass storage interface
                // comes later is skipped.
                if (device.InterfaceDescriptor.Count > 0)
                {
                    if (device.InterfaceDescriptor[0].bInterfaceClass == UsbApi.UsbDeviceClass.MassStorageInterface)

                        devices.Add(device);
                }

            }
        }

    }
}
