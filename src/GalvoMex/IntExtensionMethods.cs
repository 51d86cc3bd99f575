namespace GalvoMex
{
    using System;

    /// <summary>
    /// Defines extension methods that can be used to work with instance of System.Int32
    /// </summary>
    public static class IntExtensionMethods
    {
        /// <summary>
        /// Casts an integer as an enum.
        /// </summary>
        /// <typeparam name="T">the enum to cast to</typeparam>
        /// <returns></returns>
        public static T ToAnEnum<T>(this int original, bool strict = false) where T : struct
        {
            return original.ToAnEnum(default(T), strict);
        }

        /// <summary>
        /// Casts an integer as an enum.
        /// </summary>
        /// <typeparam name="T">the enum to cast to</typeparam>
        /// <returns></returns>
        public static T ToAnEnum<T>(this int original, T defaultValue, bool strict = false) where T : struct
        {
            var result = defaultValue;

            try
            {
                var resultTmp = (T)Enum.ToObject(typeof(T), original);
                if (strict)
                    if (!Enum.IsDefined(typeof(T), resultTmp))
                        resultTmp = defaultValue;

                result = resultTmp;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Converts a signed integer to a boolean value
        /// </summary>
        public static bool ToBool(this int original) { return original != 0; }

        /// <summary>
        /// Converts a signed integer to an unsigned integer
        /// </summary>
        /// <param name="original">The integer to convert</param>
        /// <returns>The converted unsigned integer</returns>
        public static uint ToUInt(this int original) { return BitConverter.ToUInt32(BitConverter.GetBytes(original), 0); }
    }
}
