/*
 * Plain data holder describing a USB mass storage device, with its vendor and product identifiers
 * exposed both as integers and as hex strings.
 */
using System;
using Microsoft.Win32;


namespace ELROVAN.OperatingSystem.USBSupport
{
    public class MassStorageDevice
    {
        public string InstanceID { get; set; }
        public string Vendor { get; set; }
        public string Product { get; set; }
        public string SerialNumber { get; set; }
        public int VendorID { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Formats as at least four uppercase hex digits, so VendorID 1234 becomes "04D2".
        /// </summary>
        public string VendorIDHex { get { return VendorID.ToString("X4"); } }
        public int ProductID { get; set; }
        public string ProductIDHex { get { return ProductID.ToString("X4"); } }
    }
}
