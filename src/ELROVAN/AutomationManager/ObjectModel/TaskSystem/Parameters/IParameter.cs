/*
 * Describes a task-system parameter that is backed by its XML definition. It carries three sets of
 * values: default, current and resolved. NeedsInput applies its prompting rules.
 */
using System.Xml;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// A parameter of a task system container.
    /// </summary>
    public interface IParameter : ITaskSystemMember
    {
        XmlNode Xml { get; }
        ParameterValues DefaultValues { get; }
        ParameterValues Values { get; set; }
        ParameterValues ResolvedValues { get; }
        bool IsResolved { get; }
        bool IsUsed { get; set; }
        string ReferenceFormat { get; }
        ParameterType ParameterType { get; }
        /// <summary>
        /// The provider that a linked parameter exchanges values with; ValueDirection is the
        /// LinkType direction in which those values flow.
        /// </summary>
        IParameterValueProvider ValueProvider { get; set; }
        LinkType ValueDirection { get; set; }

        bool IsLinked();
        bool IsOutput();
        bool NeedsInput(ParameterAction action);
        void Resolve();
        void Unresolve();
        void PersistValues();
    }
}
