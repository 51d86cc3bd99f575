/*
 * Runs one action chosen by the runtime type of an object, or by a System.Type passed as the
 * object itself. Case and Default build CaseInfo entries that wrap typed callbacks in an
 * Action<object>. Do searches them in three passes: an exact type match, then the first target
 * assignable from the source type, then the first default entry. At most one action runs per call,
 * and a null source reaches only a default entry, and only when the flag asks for it.
 */
using System;

namespace GalvoMex
{
    public static class TypeSwitch
    {
        public static void Do(object source, params CaseInfo[] cases)
        {
            // On this overload a null source is never sent to a default case; it only traces a
            // warning.
            Do(source, false, cases);
        }

        /// <summary>
        /// Performs a type switch using the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to switch on.</param>
        /// <param name="cases">The cases information.</param>
        public static void Do(System.Type source, bool defaultIfSourceNull, params CaseInfo[] cases)
        {
            // Casting to object routes to the general overload, where a Type source is matched as
            // the type it names rather than by its own runtime type.
            Do((object)source, defaultIfSourceNull, cases);
        }

        /// <summary>
        /// Performs a type switch using the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to switch on.</param>
        /// <param name="defaultIfSourceNull">if <c>true</c> runs the 'default' case if the source is null.</param>
        /// <param name="cases">The cases information.</param>
        /// <remarks>Returns the first result if it determines a target is an interface just as it does a class.</remarks>
        public static void Do(object source, bool defaultIfSourceNull, params CaseInfo[] cases)
        {
            // A null array only traces a warning; an empty array falls through every loop and runs
            // nothing.
            if (cases == null)
            {
                ELROVANDiagnostics.TraceWarning("TypeSwitch.Do was called without any case info.");
                return;
            }

            if (source == null)
            {
                if (!defaultIfSourceNull)
                {
                    ELROVANDiagnostics.TraceWarning("TypeSwitch.Do was called with a null source without defaultIfNull set to true.");
                    return;
                }

                // Only the first default entry in array order runs, and it receives null; with no
                // default entry nothing happens.
                foreach (var caseInfo in cases)
                {
                    if (caseInfo.IsDefault)
                    {
                        caseInfo.Action(null);
                        return;
                    }
                }

                return;
            }

            var sourceType = source as System.Type ?? source.GetType();
            var result = false;
            // Exact matches win before assignability whatever their order: for a string source
            // with cases Case<object> then Case<string>, the string case runs. IsDefault is tested
            // first because default entries carry no Target.
            foreach (var caseInfo in cases)
            {
                if (!caseInfo.IsDefault && caseInfo.Target == sourceType)
                {
                    caseInfo.Action(source);
                    result = true;
                    break;
                }
            }

            if (!result)
            {
                foreach (var caseInfo in cases)
                {
                    // The second pass takes the first entry in array order whose target is a base
                    // class or an implemented interface of the source type.
                    if (!caseInfo.IsDefault && caseInfo.Target.IsAssignableFrom(sourceType))
                    {
                        caseInfo.Action(source);
                        result = true;
                        break;
                    }
                }
            }

            if (result)
                return;

            // Reached only when no typed case matched; the default action receives the original
            // source object.
            foreach (var caseInfo in cases)
            {
                if (caseInfo.IsDefault)
                {
                    caseInfo.Action(source);
                    return;
                }
            }
        }

        public static CaseInfo Case<T>(Action action)
        {
            return new CaseInfo
            {
                Action = x => action(),
                Target = typeof(T)
            };
        }

        public static CaseInfo Case<T>(Action<T> action)
        {
            // The wrapper casts the object that Do passes back to T before calling the typed
            // callback.
            return new CaseInfo
            {
                Action = x => action((T)x),
                Target = typeof(T)
            };
        }

        public static CaseInfo Default(Action action)
        {
            return new CaseInfo
            {
                Action = x => action(),
                IsDefault = true,
            };
        }

        public static CaseInfo Default<T>(Action<T> action)
        {
            return new CaseInfo
            {
                Action = x => action((T)x),
                IsDefault = true,
            };
        }

        /// <summary>
        /// Holds one case: a target type for a typed case, or IsDefault with no target; Action
        /// receives the object being switched on.
        /// </summary>
        public class CaseInfo
        {
            public bool IsDefault
            {
                get;
                set;
            }

            public System.Type Target
            {
                get;
                set;
            }

            public Action<object> Action
            {
                get;
                set;
            }
        }
    }
}
