namespace GalvoMex.Expressions
{
    /// <summary>
    /// A member of a RuleEvaluator.ExpressionTree (postfix order): an <see cref="ICheck"/> or an <see cref="ICombine"/>.
    /// </summary>
    public interface IExpression
    {
    }

    /// <summary>
    /// An expression that evaluates to a boolean.
    /// </summary>
    public interface ICheck : IExpression
    {
        bool Check();
    }

    /// <summary>
    /// An operator that combines the two preceding results.
    /// </summary>
    public interface ICombine
    {
        bool Combine(bool value1, bool value2);
    }

    /// <summary>
    /// Outcome of RuleEvaluator.Evaluate.
    /// </summary>
    public enum EvaluationResult
    {
        False,
        True,
        InvalidExpression
    }
}
