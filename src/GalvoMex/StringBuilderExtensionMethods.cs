using System;
using System.Text;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="StringBuilder"/>-based extension methods.
    /// </summary>
    public static class StringBuilderExtensionMethods
    {
        /// <summary>
        /// Appends the string returned by processing a composite format string, which contains zero or more format items, and a new line character to this instance. Each format item is replaced by the string representatation of a single argument.
        /// </summary>
        /// <param name="instance">An instance of <see cref="StringBuilder"/> to append to.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="arg0">An object to format. </param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">format is null -or- args is null. </exception>
        /// <exception cref="FormatException">format is invalid -or- The index of a format item is less than zero, or greater than or equal to the length of the args array. </exception>
        public static StringBuilder AppendLineFormat(this StringBuilder instance, string format, string arg0)
        {
            return instance.AppendFormat(format, arg0).AppendLine();
        }

        /// <summary>
        /// Appends the string returned by processing a composite format string, which contains zero or more format items, and a new line character to this instance. Each format item is replaced by the string representatation of a single argument.
        /// </summary>
        /// <param name="instance">An instance of <see cref="StringBuilder"/> to append to.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="arg0">An object to format. </param>
        /// <param name="arg1">An object to format. </param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">format is null -or- args is null. </exception>
        /// <exception cref="FormatException">format is invalid -or- The index of a format item is less than zero, or greater than or equal to the length of the args array. </exception>
        public static StringBuilder AppendLineFormat(this StringBuilder instance, string format, string arg0, string arg1)
        {
            return instance.AppendFormat(format, arg0, arg1).AppendLine();
        }

        /// <summary>
        /// Appends the string returned by processing a composite format string, which contains zero or more format items, and a new line character to this instance. Each format item is replaced by the string representatation of a single argument.
        /// </summary>
        /// <param name="instance">An instance of <see cref="StringBuilder"/> to append to.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="arg0">An object to format. </param>
        /// <param name="arg1">An object to format. </param>
        /// <param name="arg2">An object to format. </param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">format is null -or- args is null. </exception>
        /// <exception cref="FormatException">format is invalid -or- The index of a format item is less than zero, or greater than or equal to the length of the args array. </exception>
        public static StringBuilder AppendLineFormat(this StringBuilder instance, string format, string arg0, string arg1, string arg2)
        {
            return instance.AppendFormat(format, arg0, arg1, arg2).AppendLine();
        }

        /// <summary>
        /// Appends the string returned by processing a composite format string, which contains zero or more format items, and a new line character to this instance. Each format item is replaced by the string representatation of a single argument.
        /// </summary>
        /// <param name="instance">An instance of <see cref="StringBuilder"/> to append to.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An array of objects to format.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">format is null -or- args is null. </exception>
        /// <exception cref="FormatException">format is invalid -or- The index of a format item is less than zero, or greater than or equal to the length of the args array. </exception>
        public static StringBuilder AppendLineFormat(this StringBuilder instance, string format, params object[] args)
        {
            return instance.AppendFormat(format, args).AppendLine();
        }

        /// <summary>
        /// Appends the string returned by processing a composite format string, which contains zero or more format items, and a new line character to this instance. Each format item is replaced by the string representation of a corresponding argument in a parameter array using a specified format provider.
        /// </summary>
        /// <param name="instance">An instance of <see cref="StringBuilder"/> to append to.</param>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An array of objects to format.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">format is null -or- args is null. </exception>
        /// <exception cref="FormatException">format is invalid -or- The index of a format item is less than zero, or greater than or equal to the length of the args array. </exception>
        public static StringBuilder AppendLineFormat(this StringBuilder instance, IFormatProvider provider, string format, params object[] args)
        {
            return instance.AppendFormat(provider, format, args).AppendLine();
        }
    }
}
