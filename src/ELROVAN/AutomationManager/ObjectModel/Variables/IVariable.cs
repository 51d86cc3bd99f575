using System;

namespace ELROVAN.AutomationManager.ObjectModel.Variables
{
    /// <summary>Type of the value of a variable.</summary>
    public enum VariableType
    {
        Text = 0,
        PassWord = 1,
        Credentials = 2
    }

    /// <summary>
    /// A variable: a top-level definition, or its value for a team or agent.
    /// </summary>
    public interface IVariable
    {
        string Name { get; set; }
        string Description { get; set; }
        VariableCategory Category { get; set; }
        VariableType Type { get; set; }
        Guid Guid { get; }
        VariableValue Value { get; set; }
        bool IsTopLevel { get; }
    }
}
