using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public partial class LaunchWindow
    {
        /// <summary>
        /// Parses the window restrictions: for each day from Sunday to Saturday 6 hexadecimal numbers of 2 digits
        /// (48 half hours from midnight, the highest bit of a number first; a set bit means open). Characters other than
        /// hexadecimal digits are ignored. Returns null when the text does not hold 7 days.
        /// </summary>
        private static Dictionary<DayOfWeek, BitArray> ParseAdvanced(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            List<byte> numbers = new List<byte>();
            string digits = string.Empty;
            foreach (char c in value)
            {
                if (!Uri.IsHexDigit(c))
                {
                    continue;
                }

                digits += c;
                if (digits.Length == 2)
                {
                    numbers.Add(byte.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    digits = string.Empty;
                }
            }

            int numbersPerDay = BITS_PER_DAY / BITS_PER_HEX_NR;
            if (numbers.Count != 7 * numbersPerDay)
            {
                return null;
            }

            Dictionary<DayOfWeek, BitArray> restrictions = new Dictionary<DayOfWeek, BitArray>();
            for (int day = 0; day < 7; day++)
            {
                BitArray bits = new BitArray(BITS_PER_DAY);
                for (int bit = 0; bit < BITS_PER_DAY; bit++)
                {
                    byte number = numbers[day * numbersPerDay + bit / BITS_PER_HEX_NR];
                    bits[bit] = (number & (0x80 >> (bit % BITS_PER_HEX_NR))) != 0;
                }

                restrictions[(DayOfWeek)day] = bits;
            }

            return restrictions;
        }

        /// <summary>
        /// Gets whether the window is open at a time and how long it stays so (up to one week).
        /// </summary>
        private static void GetAvailability(Dictionary<DayOfWeek, BitArray> restrictions, DateTime time, out bool isAvailable, out TimeSpan timeLeftUntilChange)
        {
            isAvailable = restrictions[time.DayOfWeek][IndexForTime(time)];

            DateTime slotStart = time.Date.AddMinutes(IndexForTime(time) * 30);
            DateTime next = slotStart.AddMinutes(30);
            DateTime end = time.AddDays(7);

            while (next < end && restrictions[next.DayOfWeek][IndexForTime(next)] == isAvailable)
            {
                next = next.AddMinutes(30);
            }

            timeLeftUntilChange = (next < end ? next : end) - time;
        }
    }
}
