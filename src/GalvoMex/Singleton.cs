using System;
using System.Reflection;

namespace GalvoMex
{
    public abstract class Singleton<T> where T : class
    {
        /// <summary>
        /// Gets instance of T. Thread safe.
        /// </summary>
        public static T Instance
        {
            get { return _Lazy.Value; }
        }

        /// <summary>
        /// Gets a boolean indicating if the instance has been created.
        /// </summary>
        public static bool IsInstanceCreated
        {
            get { return _Lazy.IsValueCreated; }
        }

        /// <summary>
        /// Gets the instance of the singleton. Thread safe.
        /// </summary>
        /// <returns></returns>
        public static T GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Resets the singleton instance allowing a new instance of the singleton to be returned.
        /// </summary>
        public static void Reset()
        {
            if (_Lazy.IsValueCreated)
            {
                _Lazy = new Lazy<T>(ObjectFactory);
            }
        }

        /// <summary>
        /// Creates the lazy object instance.
        /// </summary>
        /// <returns></returns>
        private static T ObjectFactory()
        {
            try
            {
                var type = typeof(T);
                var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                    Type.EmptyTypes, null);
                if (constructor == null)
                {
                    throw new InvalidOperationException(string.Format(
                        "No non-public parameterless constructor was found for the type '{0}'.", type));
                }

                return (T)constructor.Invoke(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, string.Format("Unable to create instance of {0}.", typeof(T).FullName));
                throw;
            }
        }

        /// <summary>
        /// Underlying lazy object instance. Thread safe.
        /// </summary>
        static Lazy<T> _Lazy = new Lazy<T>(ObjectFactory);
    }
}
