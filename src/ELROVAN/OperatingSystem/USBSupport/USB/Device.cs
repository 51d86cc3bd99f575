/*
 * Walks the USB device tree through Win32 device I/O. UsbBus lists the host controllers with
 * SetupAPI, and UsbController asks each controller for its root hub's name. UsbHub counts its
 * ports and passes each one to DeviceFactory.BuildDevice. A UsbDevice reads its strings, interface
 * descriptors and instance ID through its hub's handle. Every native call here opens and releases
 * its own handle and buffer in a finally block, so no handle is shared between members. Hubs and
 * Devices are lazy iterators that query the hardware again on each enumeration, while Controller
 * builds its whole list at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ELROVAN.OperatingSystem.USBSupport.USB
{
	/// <summary>
	/// A node of the USB tree: a hub or a device on a hub port.
	/// </summary>
	internal abstract class Device
	{
		/// <summary>
		/// These are the standard USB descriptor type codes (string 3, configuration 2, interface
		/// 4), which RequestDescriptor puts in the high byte of wValue.
		/// </summary>
		private const int USB_STRING_DESCRIPTOR_TYPE = 3;
		private const int USB_CONFIGURATION_DESCRIPTOR_TYPE = 2;
		private const int USB_INTERFACE_DESCRIPTOR_TYPE = 4;
		/// <summary>
		/// The request header is the 4-byte connection index followed by the 8-byte setup packet,
		/// at offsets 0 to 11 as RequestDescriptor writes them.
		/// </summary>
		private const int DESCRIPTOR_REQUEST_HEADER = 12;

		protected Device(Device parent, UsbApi.USB_DEVICE_DESCRIPTOR? deviceDescriptor, int adapterNumber, string devicePath)
		{
			Parent = parent;
			AdapterNumber = adapterNumber;
			DevicePath = devicePath;
			// A null descriptor marks an empty or unreadable port; DeviceDescriptor then holds a
			// zeroed struct, so its string indexes are 0.
			IsConnected = deviceDescriptor.HasValue;
			DeviceDescriptor = deviceDescriptor.GetValueOrDefault();
			// Starts empty and is filled only by ReadInterfaces, so a device whose details are
			// never read keeps an empty list.
			InterfaceDescriptor = new List<UsbApi.USB_INTERFACE_DESCRIPTOR>();
		}

		public Device Parent { get; private set; }

		/// <summary>Gets the hub port (1-based) of the device; 0 for a root hub.</summary>
		public int AdapterNumber { get; private set; }

		public string DevicePath { get; private set; }

		public bool IsConnected { get; private set; }

		public UsbApi.USB_DEVICE_DESCRIPTOR DeviceDescriptor { get; private set; }

		public UsbApi.USB_NODE_CONNECTION_INFORMATION_EX NodeConnectionInfo { get; set; }

		public List<UsbApi.USB_INTERFACE_DESCRIPTOR> InterfaceDescriptor { get; protected set; }

		public string Manufacturer { get; protected set; }

		public string Product { get; protected set; }

		public string SerialNumber { get; protected set; }

		/// <summary>Gets the device instance ID (e.g. USB\VID_0781&amp;PID_5567\...).</summary>
		public string InstanceId { get; protected set; }

		/// <summary>
		/// Gets the storage device number of a disk or volume path (e.g. \\?\X:); -1 if it has none.
		/// </summary>
		public static int GetDeviceNumber(string devicePath)
		{
			// The trailing backslash is trimmed so the path names the volume rather than its root
			// directory, e.g. \\?\X:\ becomes \\?\X:. Access 0 is enough because the query needs
			// no read or write rights.
			IntPtr handle = UsbApi.CreateFile(devicePath.TrimEnd('\\'), 0, UsbApi.FILE_SHARE_READ | UsbApi.FILE_SHARE_WRITE, IntPtr.Zero, UsbApi.OPEN_EXISTING, 0, IntPtr.Zero);
			if (handle == UsbApi.INVALID_HANDLE_VALUE)
			{
				return -1;
			}

			int size = Marshal.SizeOf(typeof(UsbApi.STORAGE_DEVICE_NUMBER));
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				int returned;
				if (UsbApi.DeviceIoControl(handle, UsbApi.IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, buffer, size, out returned, IntPtr.Zero))
				{
					return ((UsbApi.STORAGE_DEVICE_NUMBER)Marshal.PtrToStructure(buffer, typeof(UsbApi.STORAGE_DEVICE_NUMBER))).DeviceNumber;
				}

				return -1;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				// Buffer and handle are released on every path, including the successful return.
				UsbApi.CloseHandle(handle);
			}
		}

		/// <summary>
		/// Reads the strings, interfaces and instance ID of the device on <see cref="AdapterNumber"/> through its hub.
		/// </summary>
		protected void ReadDetails(string hubPath)
		{
			IntPtr hub = UsbApi.CreateFile(hubPath, UsbApi.GENERIC_WRITE, UsbApi.FILE_SHARE_WRITE, IntPtr.Zero, UsbApi.OPEN_EXISTING, 0, IntPtr.Zero);
			// If the hub cannot be opened, every detail stays null and InterfaceDescriptor stays
			// empty.
			if (hub == UsbApi.INVALID_HANDLE_VALUE)
			{
				return;
			}

			try
			{
				// A string index of 0 means the device has no such string, and ReadString returns
				// an empty string for it.
				Manufacturer = ReadString(hub, DeviceDescriptor.iManufacturer);
				Product = ReadString(hub, DeviceDescriptor.iProduct);
				SerialNumber = ReadString(hub, DeviceDescriptor.iSerialNumber);
				ReadInterfaces(hub);
				InstanceId = FindInstanceId(ReadDriverKeyName(hub));
			}
			finally
			{
				UsbApi.CloseHandle(hub);
			}
		}

		// Sends a GET_DESCRIPTOR request to the device on our port; returns the descriptor bytes.
		private byte[] RequestDescriptor(IntPtr hub, int descriptorType, int index, int languageId, int length)
		{
			// One buffer carries the request in and the answer out: the 12-byte header followed by
			// up to length descriptor bytes, e.g. 12 + 255 = 267 bytes for a string.
			int size = DESCRIPTOR_REQUEST_HEADER + length;
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				// Zeroed first so no stale memory is sent in the setup packet or read back past
				// the answer.
				for (int i = 0; i < size; i++)
				{
					Marshal.WriteByte(buffer, i, 0);
				}

				Marshal.WriteInt32(buffer, 0, AdapterNumber);
				Marshal.WriteByte(buffer, 4, 0x80);                                   // bmRequest: device to host
				Marshal.WriteByte(buffer, 5, 0x06);                                   // bRequest: GET_DESCRIPTOR
				// The type goes in the high byte and the index in the low byte, e.g. string index
				// 2 gives 0x0302.
				Marshal.WriteInt16(buffer, 6, (short)((descriptorType << 8) | index)); // wValue
				Marshal.WriteInt16(buffer, 8, (short)languageId);                     // wIndex
				Marshal.WriteInt16(buffer, 10, (short)length);                        // wLength

				int returned;
				// A returned count no larger than the header means no descriptor bytes arrived, so
				// the caller gets null.
				if (!UsbApi.DeviceIoControl(hub, UsbApi.IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, buffer, size, buffer, size, out returned, IntPtr.Zero)
					|| returned <= DESCRIPTOR_REQUEST_HEADER)
				{
					return null;
				}

				var data = new byte[returned - DESCRIPTOR_REQUEST_HEADER];
				Marshal.Copy(new IntPtr(buffer.ToInt64() + DESCRIPTOR_REQUEST_HEADER), data, 0, data.Length);
				return data;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		private string ReadString(IntPtr hub, byte index)
		{
			if (index == 0)
			{
				return string.Empty;
			}

			// 0x0409 is the English (United States) language ID, and 255 is the most a string
			// descriptor's one-byte length can describe.
			var data = RequestDescriptor(hub, USB_STRING_DESCRIPTOR_TYPE, index, 0x0409, 255);
			// Byte 0 of a descriptor is its length and byte 1 its type, so an answer of another
			// type is rejected.
			if (data == null || data.Length < 2 || data[1] != USB_STRING_DESCRIPTOR_TYPE)
			{
				return string.Empty;
			}

			// The text is UTF-16 after the 2-byte header and is bounded by both bLength and the
			// bytes received; e.g. bLength 10 gives 8 bytes, which is 4 characters.
			return Encoding.Unicode.GetString(data, 2, Math.Min(data[0], data.Length) - 2);
		}

		private void ReadInterfaces(IntPtr hub)
		{
			// Configuration 0 comes back as a chain of descriptors (configuration, interface,
			// endpoint and others), each starting with its length and type.
			var data = RequestDescriptor(hub, USB_CONFIGURATION_DESCRIPTOR_TYPE, 0, 0, 1024);
			int offset = 0;
			// A zero length byte would stop the offset from moving, so it ends the walk, as does a
			// header running past the data.
			while (data != null && offset + 2 <= data.Length && data[offset] > 0)
			{
				int length = data[offset];
				// Only interface descriptors that fit wholly in the data are kept; the others are
				// stepped over by their length.
				if (data[offset + 1] == USB_INTERFACE_DESCRIPTOR_TYPE && offset + length <= data.Length)
				{
					// The bytes are copied to unmanaged memory so that PtrToStructure can marshal
					// them into the struct.
					IntPtr item = Marshal.AllocHGlobal(length);
					try
					{
						Marshal.Copy(data, offset, item, length);
						InterfaceDescriptor.Add((UsbApi.USB_INTERFACE_DESCRIPTOR)Marshal.PtrToStructure(item, typeof(UsbApi.USB_INTERFACE_DESCRIPTOR)));
					}
					finally
					{
						Marshal.FreeHGlobal(item);
					}
				}

				offset += length;
			}
		}

		private string ReadDriverKeyName(IntPtr hub)
		{
			// This is 4 bytes of connection index and 4 bytes of actual length, followed by room
			// for 512 UTF-16 characters of the name.
			const int size = 8 + 2 * 512;
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.WriteInt32(buffer, 0, AdapterNumber);
				Marshal.WriteInt32(buffer, 4, 0);
				int returned;
				// The name is read as a null-terminated UTF-16 string from just after the 8-byte
				// header.
				return UsbApi.DeviceIoControl(hub, UsbApi.IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME, buffer, size, buffer, size, out returned, IntPtr.Zero)
					? Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + 8))
					: null;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		// Finds the present USB device whose driver key is driverKeyName and returns its instance ID.
		private static string FindInstanceId(string driverKeyName)
		{
			if (string.IsNullOrEmpty(driverKeyName))
			{
				return null;
			}

			// Lists the present devices of every class under the USB enumerator, so the driver key
			// can be matched against them.
			IntPtr devices = UsbApi.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, UsbApi.DIGCF_PRESENT | UsbApi.DIGCF_ALLCLASSES);
			if (devices == UsbApi.INVALID_HANDLE_VALUE)
			{
				return null;
			}

			try
			{
				var devInfo = new UsbApi.SP_DEVINFO_DATA { cbSize = Marshal.SizeOf(typeof(UsbApi.SP_DEVINFO_DATA)) };
				// The loop ends when SetupDiEnumDeviceInfo reports no item at that index.
				for (int index = 0; UsbApi.SetupDiEnumDeviceInfo(devices, index, ref devInfo); index++)
				{
					var driver = new StringBuilder(512);
					int type, required;
					// The buffer size is given in bytes, two per UTF-16 character, and the
					// comparison ignores case.
					if (UsbApi.SetupDiGetDeviceRegistryProperty(devices, ref devInfo, UsbApi.SPDRP_DRIVER, out type, driver, driver.Capacity * 2, out required)
						&& string.Equals(driver.ToString(), driverKeyName, StringComparison.OrdinalIgnoreCase))
					{
						var instanceId = new StringBuilder(512);
						// The first matching device decides the result; if no device matches, null
						// is returned.
						return UsbApi.SetupDiGetDeviceInstanceId(devices, ref devInfo, instanceId, instanceId.Capacity, out required) ? instanceId.ToString() : null;
					}
				}

				return null;
			}
			finally
			{
				UsbApi.SetupDiDestroyDeviceInfoList(devices);
			}
		}
	}

	/// <summary>
	/// A device (not a hub) on a hub port.
	/// </summary>
	internal class UsbDevice : Device
	{
		/// <param name="hubPath">The path of the hub the device is on; its details are read through it when given.</param>
		public UsbDevice(Device parent, UsbApi.USB_DEVICE_DESCRIPTOR? deviceDescriptor, int adapterNumber, string hubPath = null)
			: base(parent, deviceDescriptor, adapterNumber, hubPath)
		{
			// The hub path also becomes this device's DevicePath through the base constructor.
			// Without a descriptor or a hub path, the details stay unset.
			if (deviceDescriptor.HasValue && hubPath != null)
			{
				ReadDetails(hubPath);
			}
		}
	}

	/// <summary>
	/// A USB hub and the devices on its ports.
	/// </summary>
	internal class UsbHub : Device
	{
		/// <summary>
		/// A hub takes adapter number 0, so RequestDescriptor and ReadDriverKeyName are not
		/// meaningful for it.
		/// </summary>
		public UsbHub(Device parent, UsbApi.USB_DEVICE_DESCRIPTOR? deviceDescriptor, string devicePath)
			: base(parent, deviceDescriptor, 0, devicePath)
		{
		}

		/// <summary>
		/// Gets the devices on the ports (null for a port whose device could not be read).
		/// </summary>
		public IEnumerable<Device> Devices
		{
			get
			{
				// The port count is read again on each enumeration; an open or IOCTL failure gives
				// 0, and then nothing is yielded.
				int ports = GetPortCount();
				for (int port = 1; port <= ports; port++)
				{
					yield return DeviceFactory.BuildDevice(this, port, DevicePath);
				}
			}
		}

		private int GetPortCount()
		{
			IntPtr hub = UsbApi.CreateFile(DevicePath, UsbApi.GENERIC_WRITE, UsbApi.FILE_SHARE_WRITE, IntPtr.Zero, UsbApi.OPEN_EXISTING, 0, IntPtr.Zero);
			if (hub == UsbApi.INVALID_HANDLE_VALUE)
			{
				return 0;
			}

			const int size = 80; // USB_NODE_INFORMATION
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				int returned;
				// NodeType (4 bytes), then the hub descriptor: bDescriptorLength, bDescriptorType, bNumberOfPorts.
				return UsbApi.DeviceIoControl(hub, UsbApi.IOCTL_USB_GET_NODE_INFORMATION, buffer, size, buffer, size, out returned, IntPtr.Zero)
					? Marshal.ReadByte(buffer, 6)
					: 0;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				UsbApi.CloseHandle(hub);
			}
		}
	}

	/// <summary>
	/// A USB host controller and its root hub.
	/// </summary>
	internal class UsbController
	{
		public UsbController(string devicePath)
		{
			DevicePath = devicePath;
		}

		public string DevicePath { get; private set; }

		public IEnumerable<UsbHub> Hubs
		{
			get
			{
				// The controller is opened only when enumeration starts; if that fails, no hub is
				// yielded.
				IntPtr controller = UsbApi.CreateFile(DevicePath, UsbApi.GENERIC_WRITE, UsbApi.FILE_SHARE_WRITE, IntPtr.Zero, UsbApi.OPEN_EXISTING, 0, IntPtr.Zero);
				if (controller == UsbApi.INVALID_HANDLE_VALUE)
				{
					yield break;
				}

				string rootHubName = null;
				// The 4-byte ActualLength field comes before the UTF-16 hub name.
				const int size = 4 + 2 * 512; // USB_ROOT_HUB_NAME
				IntPtr buffer = Marshal.AllocHGlobal(size);
				try
				{
					int returned;
					if (UsbApi.DeviceIoControl(controller, UsbApi.IOCTL_USB_GET_ROOT_HUB_NAME, buffer, size, buffer, size, out returned, IntPtr.Zero))
					{
						rootHubName = Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + 4));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
					// Handle and buffer are released before the yield, so nothing stays open while
					// the caller holds the enumerator.
					UsbApi.CloseHandle(controller);
				}

				if (!string.IsNullOrEmpty(rootHubName))
				{
					// The IOCTL returns the name without a device prefix, so \\.\ is added to make
					// an openable path. The root hub has no parent and no descriptor, so its
					// IsConnected is false.
					yield return new UsbHub(null, null, @"\\.\" + rootHubName);
				}
			}
		}
	}

	/// <summary>
	/// The USB host controllers present.
	/// </summary>
	internal class UsbBus
	{
		public IEnumerable<UsbController> Controller
		{
			get
			{
				// All controllers are collected before returning, so the device info list can be
				// destroyed at once.
				var controllers = new List<UsbController>();
				Guid guid = new Guid(UsbApi.HostController);
				IntPtr devices = UsbApi.SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, UsbApi.DIGCF_PRESENT | UsbApi.DIGCF_DEVICEINTERFACE);
				if (devices == UsbApi.INVALID_HANDLE_VALUE)
				{
					return controllers;
				}

				try
				{
					var interfaceData = new UsbApi.SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf(typeof(UsbApi.SP_DEVICE_INTERFACE_DATA)) };
					for (int index = 0; UsbApi.SetupDiEnumDeviceInterfaces(devices, IntPtr.Zero, ref guid, index, ref interfaceData); index++)
					{
						var devInfo = new UsbApi.SP_DEVINFO_DATA { cbSize = Marshal.SizeOf(typeof(UsbApi.SP_DEVINFO_DATA)) };
						// cbSize must be the size of the fixed part of the struct: 4 plus one
						// character on 32-bit (6 for two-byte characters) and 8 on 64-bit.
						var detail = new UsbApi.SP_DEVICE_INTERFACE_DETAIL_DATA { cbSize = IntPtr.Size == 4 ? 4 + Marshal.SystemDefaultCharSize : 8 };
						int required = 0;
						// A controller whose detail cannot be read is skipped, and the enumeration
						// goes on.
						if (UsbApi.SetupDiGetDeviceInterfaceDetail(devices, ref interfaceData, ref detail, 2048, ref required, ref devInfo))
						{
							controllers.Add(new UsbController(detail.DevicePath));
						}
					}
				}
				finally
				{
					UsbApi.SetupDiDestroyDeviceInfoList(devices);
				}

				return controllers;
			}
		}
	}
}
