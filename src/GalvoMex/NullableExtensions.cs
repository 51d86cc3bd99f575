using System;

namespace GalvoMex
{
    /// <summary>
    /// A static class for performing nullable extension methods.
    /// </summary>
    public static class NullableExtensions
    {
        /// <summary>
        /// Attempts to resolve the value of the specified <see cref="Nullable"/>.
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/> of nullable to get the value of.</typeparam>
        /// <param name="nullable">Instance of <see cref="Nullable"/> for which to get the value.</param>
        /// <param name="value"><see cref="Type"/>.Value of <see cref="Nullable"/> if <see cref="Nullable.HasValue"/> is true, otherwise default(<see cref="Type"/>).</param>
        /// <returns><see langword="true"/> if the <see cref="Nullable"/> has a value, otherwise <see langword="false"/>.</returns>
        public static bool TryGetValue<T>(this Nullable<T> nullable, out T value) where T : struct
        {
            if (nullable.HasValue)
            {
                value = nullable.Value;

                return true;
            }

            value = default(T);

            return false;
        }
    }
}
