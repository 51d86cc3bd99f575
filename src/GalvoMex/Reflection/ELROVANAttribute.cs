using System;

namespace GalvoMex.Reflection
{
    /// <summary>
    /// Base of the attributes that mark classes for discovery by <see cref="ReflectionHelper.GetELROVANAttributes{T}"/>.
    /// </summary>
    public abstract class ELROVANAttribute : Attribute
    {
        /// <summary>
        /// The class the attribute was found on (set by <see cref="ReflectionHelper.GetELROVANAttributes{T}"/>).
        /// </summary>
        public Type TechnicalClassType { get; internal set; }
    }
}
