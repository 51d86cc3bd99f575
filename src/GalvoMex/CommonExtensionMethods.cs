/*
 * Adds generic helpers on reflection members and sequences. The attribute helpers return
 * attributes already cast to the requested type. The ForEach overloads run an action per element,
 * passing nothing extra, one shared value, or the matching element of a second sequence.
 * OfSpecificType filters to elements whose runtime type is exactly T.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace GalvoMex
{
    public static class CommonExtensionMethods
    {
        public static TAttribute GetFirstCustomAttribute<TAttribute>(this MemberInfo member, bool inherit = false)
        where TAttribute : Attribute
        {
            // Returns null when the member has no attribute of that type; ancestors are searched
            // only if inherit is true.
            return GetCustomAttributes<TAttribute>(member, inherit).FirstOrDefault();
        }

        public static IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(this MemberInfo member, bool inherit = false)
        where TAttribute : Attribute
        {
            return member.GetCustomAttributes(typeof(TAttribute), inherit)
                .Cast<TAttribute>();
        }
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // A null sequence is a no-op rather than an error, here and in the other overloads.
            if (enumerable == null)
                return;

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (T first in enumerable)
            {
                action(first);
            }
        }

        public static void ForEach<T1, T2>(this IEnumerable<T1> enumerable, Action<T1, T2> action, T2 argument)
        {
            if (enumerable == null)
                return;

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (T1 first in enumerable)
            {
                action(first, argument);
            }
        }

        public static void ForEach<T1, T2>(this IEnumerable<T1> enumerable, Action<T1, T2> action, IEnumerable<T2> arguments)
        {
            // A null enumerable returns before arguments is checked, so a null arguments list only
            // throws when there is something to iterate.
            if (enumerable == null)
                return;

            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            // Both sequences are copied into lists so they can be counted and the second indexed
            // by position. For [a, b] with [1, 2], the calls are action(a, 1) then action(b, 2);
            // differing counts throw before any call.
            var lst = new List<T1>(enumerable);
            int firstElems = lst.Count();

            var lst2 = new List<T2>(arguments);
            int secondElems = lst2.Count;

            if (firstElems != secondElems)
            {
                throw new ArgumentException(
                    string.Format("The two enumerables must have the same number ({0},{1}) of elements", firstElems, secondElems));
            }

            int i = 0;

            foreach (T1 first in lst)
            {
                action(first, lst2[i]);

                ++i;
            }
        }

        public static IEnumerable<T> OfSpecificType<T>(this IEnumerable enumerable)
        {
            if (enumerable == null)
                return Enumerable.Empty<T>();

            string type = typeof(T).FullName;

            // Comparing full type names drops derived types that OfType alone would keep: with T
            // as Base, a Derived instance is excluded. OfType also drops nulls.
            return enumerable.OfType<T>()
                .Where(d => string.Equals(d.GetType().FullName, type, StringComparison.Ordinal));
        }
    }
}
