using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalvoMex.Diagnostics.Tracing;

namespace GalvoMex
{
    /// <summary>
    ///     A set of helper to verify life time of disposables, intended for debugging release only.
    /// </summary>
    public static class DisposableHelper
    {
        private const string CONDITIONAL_SYMBOL = "DEBUG";

        /// <summary>
        ///     Locking object.
        /// </summary>
        private static readonly object _DisposablesLock = new object();

        /// <summary>
        ///     Set of disposables.
        /// </summary>
        private static readonly Dictionary<IDisposable, object> _Disposables
            = new Dictionary<IDisposable, object>(new ObjectReferenceEqualityComparer<IDisposable>());

        /// <summary>
        ///     Initializer.
        /// </summary>
        static DisposableHelper()
        {
            Install();
        }

        /// <summary>
        ///     Install ourself on <see cref="AppDomain" /> events.
        /// </summary>
        private static void Install()
        {
            AppDomain.CurrentDomain.DomainUnload += OnExit;
            AppDomain.CurrentDomain.ProcessExit += OnExit;
        }

        /// <summary>
        ///     What to do when value debugger is being closed, nothrow guaranteer for this method is your responsibility, against
        ///     <see cref="AppDomain" />.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private static void OnExit(object sender, EventArgs e)
        {
            lock (_DisposablesLock)
            {
                if (_Disposables.Count == 0)
                    return;
                if (!Debugger.IsAttached)
                    return;
                if (_Disposables.Count == 1 && _Disposables.Keys.First() is DebugTraceLogger)
                    return;
                Debugger.Break();
                foreach (IDisposable _Item in _Disposables.Keys)
                {
                }
            }
        }

        /// <summary>
        ///     Register an IDisposable object.
        /// </summary>
        /// <param name="disposable">Object to be registered.</param>
        [Conditional("DEBUG")]
        public static void Register(IDisposable disposable)
        {
            lock (_DisposablesLock)
            {
                _Disposables[disposable] = null;
            }
        }

        /// <summary>
        ///     Removes an IDisposable object from the list.
        /// </summary>
        /// <param name="disposable">Object to be removed.</param>
        [Conditional("DEBUG")]
        public static void Unregister(IDisposable disposable)
        {
            lock (_DisposablesLock)
            {
                _Disposables.Remove(disposable);
            }
        }

        /// <summary>
        ///     Reference equality comparer for objects.
        /// </summary>
        private sealed class ObjectReferenceEqualityComparer<T> : IEqualityComparer<T>
        {
            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                if (obj == null)
                {
                    throw new ArgumentNullException(nameof(obj));
                }

                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
