using System;
using System.Xml;
using GalvoMex.Interfaces;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    /// <summary>
    ///     Defines a <see cref="Variable{T}" />
    /// </summary>
    public class Variable<T> : AbstractVariable<T>, IVariable where T : VariableValue, new()
    {
        /// <summary>
        ///     Variable Set
        /// </summary>
        public IVariable Parent { get; private set; }

        /// <summary>
        ///     Variable Name
        /// </summary>
        public string Name { get { return this.Parent.Name; } set { } }

        /// <summary>
        ///     Variable Description
        /// </summary>
        public string Description { get { return this.Parent.Description; } set { } }

        /// <summary>
        ///     Variable Category
        /// </summary>
        public VariableCategory Category { get { return this.Parent.Category; } set { } }

        /// <summary>
        ///     Variable Type
        /// </summary>
        public VariableType Type { get { return this.Parent.Type; } set { } }

        /// <summary>
        ///     Is this Variable top level
        /// </summary>
        public bool IsTopLevel
        {
            get { return false; }
        }

        /// <summary>
        ///     Default Constructor
        /// </summary>
        public Variable(XmlNode xml, IVariable parent)
            : base(xml)
        {
            this.Parent = parent;
        }
    }
}
