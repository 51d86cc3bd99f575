namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions
{
    /// <summary>How the expressions of a condition are combined.</summary>
    public enum ConditionOperator
    {
        And,
        Or
    }

    /// <summary>The condition outcome that selects the "true" action.</summary>
    public enum ConditionWhen
    {
        True,
        False
    }

    /// <summary>Action taken after a condition is evaluated.</summary>
    public enum ConditionActionType
    {
        TakeNoAction = 0,
        Fail = 1,
        Skip = 2,
        SkipAll = 3,
        ExecuteButSkipRemaining = 4
    }
}
