using System;
using System.Globalization;
using System.Linq;

namespace ELROVAN.OperatingSystem.Networking
{
    /// <summary>
    /// A hardware (MAC) address, written as six hex pairs separated by '-' (e.g. 00-1A-2B-3C-4D-5E).
    /// </summary>
    public class MACAddress
    {
        private readonly byte[] _bytes;

        public MACAddress(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        /// <summary>
        /// Parses a MAC address written with or without '-', ':' or ' ' separators; an unreadable text gives an invalid (empty) address.
        /// </summary>
        public MACAddress(string text)
        {
            var hex = (text ?? string.Empty).Replace("-", string.Empty).Replace(":", string.Empty).Replace(" ", string.Empty);
            _bytes = new byte[0];
            if (hex.Length == 12 && hex.All(Uri.IsHexDigit))
            {
                _bytes = Enumerable.Range(0, 6).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
            }
        }

        /// <summary>
        /// Gets whether this is a usable 6-byte address (not all zero).
        /// </summary>
        public bool IsValid()
        {
            return _bytes.Length == 6 && _bytes.Any(b => b != 0);
        }

        public override string ToString()
        {
            return string.Join("-", _bytes.Select(b => b.ToString("X2")));
        }
    }
}
