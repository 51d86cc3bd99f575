using Microsoft.Win32;
using ELROVAN.OperatingSystem.USBSupport;
using System;
using System.Runtime.InteropServices;

namespace ELROVAN.OperatingSystem.USBSupport.USB
{
	internal static class DeviceFactory
	{
		internal static Device BuildDevice(Device parent, int portCount, string devicePath)
		{
			UsbApi.USB_NODE_CONNECTION_INFORMATION_EX connInfo;
			string connectionName = null; 
			
			IntPtr handleHubDevice = IntPtr.Zero;
			IntPtr mem = IntPtr.Zero;
			bool isConnected = false;

			try
			{
				//Possibilities on Windows (hub, device, not connected).
				handleHubDevice
					             = UsbApi.CreateFile(devicePath, UsbApi.GENERIC_WRITE, UsbApi.FILE_SHARE_WRITE, 
					                        IntPtr.Zero, UsbApi.OPEN_EXISTING, 0, IntPtr.Zero);

				if (handleHubDevice != UsbApi.INVALID_HANDLE_VALUE) //It may also be not connected.
				{
					//Here we need enough memory to capture a UsbApi.USB_NODE_CONNECTION_INFORMATION_EX structure.
					int nBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(UsbApi.USB_NODE_CONNECTION_INFORMATION_EX));

					mem = Marshal.AllocHGlobal(nBytes);
					connInfo = new UsbApi.USB_NODE_CONNECTION_INFORMATION_EX();

					//Now we need to set the connection info index to the port we need to look at.
					connInfo.ConnectionIndex = portCount;

					//UsbApi.IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX will tell us if a hub is being connected.
					Marshal.StructureToPtr(connInfo, mem, true);

					//And to fill it out we need to call DeviceIoControl.
					if (UsbApi.DeviceIoControl(handleHubDevice, UsbApi.IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, mem,
											  nBytes, mem, nBytes, out nBytes, IntPtr.Zero))
					{
						//Now we just need to marshal the pointer we sent to DeviceIoControl back into usable data.
						connInfo = (UsbApi.USB_NODE_CONNECTION_INFORMATION_EX)Marshal.PtrToStructure(mem, 
                            typeof(UsbApi.USB_NODE_CONNECTION_INFORMATION_EX));
						isConnected = connInfo.ConnectionStatus == UsbApi.USB_CONNECTION_STATUS.DeviceConnected;
					}

					if (isConnected)
					{
						if (connInfo.DeviceDescriptor.bDeviceClass == UsbApi.UsbDeviceClass.HubDevice)
						{
							nBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(UsbApi.USB_NODE_CONNECTION_NAME));

							//Allocate some memory for the next query.
							Marshal.FreeHGlobal(mem);
							mem = IntPtr.Zero;
							mem = Marshal.AllocHGlobal(nBytes);
							Marshal.StructureToPtr(connInfo, mem, true);

							//We need to update the class instance variables now that we know the node has been connected.
							if (
								UsbApi.DeviceIoControl(handleHubDevice, UsbApi.IOCTL_USB_GET_NODE_CONNECTION_NAME, mem, nBytes, 
								                       mem, nBytes, out nBytes, IntPtr.Zero))
							{
								var nodeConn = (UsbApi.USB_NODE_CONNECTION_NAME)Marshal.PtrToStructure(mem, 
                                    typeof(UsbApi.USB_NODE_CONNECTION_NAME));
								connectionName = "\\\\.\\" + nodeConn.NodeName;

								return new UsbHub(parent, connInfo.DeviceDescriptor, connectionName) { NodeConnectionInfo = connInfo };
							}

							return null;
						}

						return new UsbDevice(parent, connInfo.DeviceDescriptor, portCount, devicePath) { NodeConnectionInfo = connInfo };
					}

					return new UsbDevice(parent, null, portCount) { NodeConnectionInfo = connInfo };
				}
			}
			finally
			{
				//Make sure we clean house
				if (mem != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(mem);
				}

				if (handleHubDevice != IntPtr.Zero)
				{
					UsbApi.CloseHandle(handleHubDevice);
				}
			}

			return null;
		}
	}
}
