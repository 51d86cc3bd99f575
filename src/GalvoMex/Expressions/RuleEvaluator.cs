/*
 * Evaluates a rule list stored in postfix order, where checks push booleans onto a stack and
 * combining operators pop two values and push one. Evaluate pulls every expression out of an
 * ExpressionTree and runs it through the stack. It can optionally stop early when the remaining
 * operators cannot change the result. An ExpressionTree that is not reusable is emptied by that
 * read, so it can be evaluated only once. Malformed input, such as too few operands, an expression
 * of the wrong type or leftover values, is reported as InvalidExpression instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalvoMex.Expressions
{
    public static class RuleEvaluator
    {
        public static EvaluationResult Evaluate(ExpressionTree rules, bool defaultResult)
        {
            return Evaluate(rules, defaultResult, false);
        }

        public static EvaluationResult Evaluate(ExpressionTree rules, bool defaultResult, bool attemptOptimization)
        {
            List<IExpression> expressions;
            int memberCount;
            bool result1;
            bool result2;
            Stack<bool> stack;
            try
            {
                if (rules == null || rules.Count == 0)
                    return defaultResult
                        ? EvaluationResult.True
                        : EvaluationResult.False;

                stack = new Stack<bool>();

                // Materialising the list reads the tree's queue exactly once, which consumes it
                // unless the tree is reusable.
                expressions = rules.Expressions.ToList();

                memberCount = 0;

                foreach (var member in expressions)
                {
                    // If the top value is true and every operator still to come is Or, nothing
                    // later can make the result false, so evaluation stops with true.
                    if (attemptOptimization && GetAllRemainingCombinesAre(expressions, memberCount, AndOr.Or))
                        if (stack.Count > 0 && stack.Peek())
                        {
                            stack.Clear();
                            stack.Push(true);
                            break;
                        }
                    // This is the And counterpart: a false top value followed only by And
                    // operators can never become true.
                    if (attemptOptimization && GetAllRemainingCombinesAre(expressions, memberCount, AndOr.And))
                        if (stack.Count > 0 && !stack.Peek())
                        {
                            stack.Clear();
                            stack.Push(false);
                            break;
                        }

                    // Share logic for combining expressions.
                    var c = member as ICombine;
                    if (c != null)
                    {
                        // The first pop is the most recent operand. For the sequence A, B, And
                        // with A true and B false, result1 is false, result2 is true, and false is
                        // pushed. Popping an empty stack throws, which ends up as
                        // InvalidExpression.
                        result1 = stack.Pop();
                        result2 = stack.Pop();
                        stack.Push(c.Combine(result1, result2));
                    }
                    else
                    {
                        // If it's not a combiner, it should be a checkable type.
                        var e = (ICheck)member;

                        result1 = e.Check();
                        stack.Push(result1);
                    }
                    memberCount++;
                }

                // A well-formed postfix sequence leaves exactly one value. Two checks with no
                // operator would leave two values and fail here.
                if (stack.Count != 1)
                    throw new Exception("Resulting stack was not empty. There is an issue with the expression.");

                result1 = stack.Pop();
            }
            catch (Exception caught)
            {
                // Every failure in the evaluation, including a bad cast or an empty pop, is turned
                // into InvalidExpression.
                ExceptionHandler.HandleException(caught);
                return EvaluationResult.InvalidExpression;
            }

            if (result1)
                return EvaluationResult.True;
            else
                return EvaluationResult.False;
        }

        /// <summary>
        /// Only Operator instances are counted, so other ICombine types are ignored. If no
        /// operators remain, both counts are zero and the method returns true.
        /// </summary>
        static bool GetAllRemainingCombinesAre(List<IExpression> expressions, int index, AndOr andOr)
        {
            return expressions.Skip(index).OfType<Operator>().Count() ==
                   expressions.Skip(index).OfType<Operator>().Count(expr => expr.Action == andOr);
        }

        /// <summary>
        /// The constructor is private, so new instances come from And or Or. A default(Operator)
        /// gets Action And, the first enum member.
        /// </summary>
        public struct Operator : IExpression, ICombine
        {
            public static Operator And { get { return new Operator(AndOr.And); } }
            public static Operator Or { get { return new Operator(AndOr.Or); } }

            public AndOr Action { get; private set; }

            Operator(AndOr what)
                : this()
            {
                Action = what;
            }

            public bool Combine(bool value1, bool value2)
            {
                switch (Action)
                {
                    case AndOr.And:
                        return value1 && value2;
                    case AndOr.Or:
                        return value1 || value2;
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Equality uses the struct's value-based Equals, which here compares only Action.
            /// </summary>
            public static bool operator ==(Operator operator1, Operator operator2)
            {
                return operator1.Equals(operator2);
            }

            public static bool operator !=(Operator operator1, Operator operator2)
            {
                return !operator1.Equals(operator2);
            }

            public override int GetHashCode()
            {
                return Action.GetHashCode();
            }

            public override string ToString()
            {
                return Action.ToString();
            }
        }

        public class ExpressionTree
        {
            private readonly Queue<IExpression> _expressions;

            public ExpressionTree()
                : this(false)
            { }

            public ExpressionTree(bool reusable)
            {
                _expressions = new Queue<IExpression>();
                Reusable = reusable;
            }

            public int Count { get { return _expressions.Count; } }

            public bool Reusable
            {
                get;
                set;
            }

            /// <summary>
            /// When the tree is reusable, each dequeued item is re-enqueued at the back. After a
            /// full pass, the queue is back in its original order.
            /// </summary>
            IExpression Dequeue()
            {
                IExpression e = _expressions.Dequeue();

                if (Reusable) _expressions.Enqueue(e); // Push it back.

                return e;
            }

            public void Add(IExpression expression)
            {
                _expressions.Enqueue(expression);
            }

            public IEnumerable<IExpression> Expressions
            {
                get
                {
                    // The count is taken up front because a reusable queue never shrinks. Without
                    // it, the loop would rotate forever.
                    var count = _expressions.Count;
                    for (var i = 0; i < count; i++)
                        yield return Dequeue();
                }
            }
        }

        /// <summary>
        /// Determines what kind of operation should be represented by this utility.
        /// </summary>
        public enum AndOr
        {
            And,
            Or
        }
    }
}
