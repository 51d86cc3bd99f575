using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalvoMex.Reflection
{
    /// <summary>
    /// Discovery of classes marked with <see cref="ELROVANAttribute"/>s.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Returns the attributes of type <typeparamref name="T"/> found on the concrete classes derived from <paramref name="baseType"/>
        /// (in its assembly and the loaded assemblies referencing it), each with <see cref="ELROVANAttribute.TechnicalClassType"/> set to its class.
        /// </summary>
        public static List<T> GetELROVANAttributes<T>(Type baseType) where T : ELROVANAttribute
        {
            if (baseType == null)
                throw new ArgumentNullException(nameof(baseType));

            var baseAssembly = baseType.Assembly;
            var baseAssemblyName = baseAssembly.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == baseAssembly || a.GetReferencedAssemblies().Any(r => r.Name == baseAssemblyName));

            var attributes = new List<T>();
            foreach (var type in assemblies.SelectMany(GetLoadableTypes))
            {
                if (!type.IsClass || type.IsAbstract || !baseType.IsAssignableFrom(type))
                    continue;

                foreach (T attribute in type.GetCustomAttributes(typeof(T), false))
                {
                    attribute.TechnicalClassType = type;
                    attributes.Add(attribute);
                }
            }

            return attributes;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                ELROVANDiagnostics.TraceWarning("Not all types of {0} could be loaded: {1}", assembly.FullName, ex.Message);
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
