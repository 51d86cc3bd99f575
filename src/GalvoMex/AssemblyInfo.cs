// ReSharper disable SuggestBaseTypeForParameter
namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    internal class AssemblyInfo : IAssemblyInfo
    {
        readonly Assembly _assembly;
        readonly Dictionary<string, string> _attributeValueCache;
        readonly object _attributeValueCacheLock = new object();

        public AssemblyInfo(Assembly assembly)
        {
            _attributeValueCache = new Dictionary<string, string>();

            _assembly = assembly;
        }


        string GetAssemblyCustomAttribute<TAttribute>(string property) where TAttribute : Attribute
        {
            var value = string.Empty;

            var attributes = _assembly.GetCustomAttributes(typeof(TAttribute), false);

            if ((attributes != null) && (attributes.Length != 0))
            {
                foreach (var info in attributes[0].GetType().GetProperties())
                {
                    if (info.PropertyType == typeof(string))
                    {
                        value = (string)info.GetValue(attributes[0], null);
                        break;
                    }
                }
            }

            return value;
        }


        string GetAssemblyVersion(string property)
        {
            return _assembly.GetName().Version.ToString();
        }


        string GetAssemblyLocation(string dummy)
        {
            return _assembly.Location;
        }


        string GetAssemblyDirectory(string dummy)
        {
            return Path.GetDirectoryName(_assembly.Location);
        }


        string GetAssemblyFileName(string dummy)
        {
            return Path.GetFileName(_assembly.Location);
        }


        string GetInfo(string propertyKey, Func<string, string> getPropertyMethod)
        {
            try
            {
                string value;
                bool squareLocked;

                bool found;
                lock (_attributeValueCacheLock)
                {
                    found = _attributeValueCache.TryGetValue(propertyKey, out value);
                }

                if (found == false)
                {
                    squareLocked = false;

                    if (_assembly != null)
                    {
                        value = getPropertyMethod(propertyKey);
                    }
                    else
                    {
                        value = string.Empty;
                    }
                    value = value ?? string.Empty;

                    try
                    {
                        Monitor.Enter(_attributeValueCacheLock, ref squareLocked);

                        if (_attributeValueCache.ContainsKey(propertyKey) == false)
                        {
                            _attributeValueCache.Add(propertyKey, value);
                        }
                    }
                    finally
                    {
                        if (squareLocked) Monitor.Exit(_attributeValueCacheLock);
                    }

                }
                return value;
            }
            catch
            {
                return string.Empty;
            } // try/catch
        }


        public string Title
        {
            get
            {
                return GetInfo("AssemblyTitle", GetAssemblyCustomAttribute<AssemblyTitleAttribute>);
            }
        }


        public string Copyright
        {
            get
            {
                return GetInfo("AssemblyCopyright", GetAssemblyCustomAttribute<AssemblyCopyrightAttribute>);
            }
        }


        public string FileVersion
        {
            get
            {
                return GetInfo("AssemblyFileVersion", GetAssemblyCustomAttribute<AssemblyFileVersionAttribute>);
            }
        }


        public string Product
        {
            get
            {
                return GetInfo("AssemblyProduct", GetAssemblyCustomAttribute<AssemblyProductAttribute>);
            }
        }


        public string Company
        {
            get
            {
                return GetInfo("AssemblyCompany", GetAssemblyCustomAttribute<AssemblyCompanyAttribute>);
            }
        }


        public string Description
        {
            get
            {
                return GetInfo("AssemblyDescription", GetAssemblyCustomAttribute<AssemblyDescriptionAttribute>);
            }
        }


        public string Trademark
        {
            get
            {
                return GetInfo("AssemblyTrademark", GetAssemblyCustomAttribute<AssemblyTrademarkAttribute>);
            }
        }


        public string InformationalVersion
        {
            get
            {
                return GetInfo("AssemblyInformationalVersion", GetAssemblyCustomAttribute<AssemblyInformationalVersionAttribute>);
            }
        }


        public string Version
        {
            get
            {
                return GetInfo("AssemblyVersion", GetAssemblyVersion);
            }
        }


        public string Location
        {
            get
            {
                return GetInfo("AssemblyLocation", GetAssemblyLocation);
            }
        }


        public string Directory
        {
            get
            {
                return GetInfo("AssemblyDirectory", GetAssemblyDirectory);
            }
        }

        public string FileName
        {
            get
            {
                return GetInfo("AssemblyFileName", GetAssemblyFileName);
            }
        }
    }


    public static class AssemblyInfoFactory
    {
        static AssemblyInfo _ForEntryAssembly;


        public static IAssemblyInfo ForEntryAssembly()
        {
            if (_ForEntryAssembly == null)
            {
                var entryAssembly = Assembly.GetEntryAssembly();

                if (entryAssembly != null)
                {
                    _ForEntryAssembly = new AssemblyInfo(entryAssembly);
                }
            }

            return _ForEntryAssembly ?? ForExecutingAssembly();
        }


        public static IAssemblyInfo ForExecutingAssembly()
        {
            return new AssemblyInfo(Assembly.GetExecutingAssembly());
        }


        public static IAssemblyInfo ForCallingAssembly()
        {
            return new AssemblyInfo(Assembly.GetCallingAssembly());
        }


        public static IAssemblyInfo ForAssembly(Assembly assembly)
        {
            return new AssemblyInfo(assembly);
        }
    }


    [ExcludeFromCodeCoverage]
    [Obsolete("Use AssemblyInfoFactory to create instances instead.")]
    public static class EntryAssemblyInfo
    {
        public static IAssemblyInfo Instance
        {
            get
            {
                return _Instance;
            }
        }

        static readonly IAssemblyInfo _Instance =
            new AssemblyInfo(Assembly.GetEntryAssembly());
    }

}
