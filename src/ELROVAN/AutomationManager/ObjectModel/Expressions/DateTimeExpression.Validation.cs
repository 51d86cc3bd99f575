using System;
using System.Globalization;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public partial class DateTimeExpression
    {
        /// <summary>
        /// Compares the current local date and time with the value (a date and time, or a time of today).
        /// </summary>
        /// <param name="subject">Not used: the time of the machine that evaluates counts.</param>
        public override bool IsValid(object subject)
        {
            DateTime value;
            if (string.IsNullOrEmpty(Value) ||
                !(DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value) ||
                  DateTime.TryParse(Value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value)))
            {
                return false;
            }

            return Compare(Now, value);
        }

        /// <summary>The current local time; can be replaced by deriving classes.</summary>
        protected virtual DateTime Now => DateTime.Now;

        private bool Compare(DateTime current, DateTime value)
        {
            // compare to the minute
            current = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0);
            value = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);

            switch (Operator)
            {
                case compareexactmatchstring:
                case "=":
                case "EQ":
                case CompareOperator.EQUALS:
                    return current == value;
                case notequalstring:
                case "<>":
                case "NEQ":
                case CompareOperator.NOTEQUALS:
                    return current != value;
                case smallerthanstring:
                case "LT":
                case "LessThan":
                    return current < value;
                case biggerthanstring:
                case "GT":
                case "GreaterThan":
                    return current > value;
                case smallereqstring:
                case "LE":
                case "LessOrEqualThan":
                    return current <= value;
                case biggereqstring:
                case "GE":
                case "GreaterOrEqualThan":
                    return current >= value;
                default:
                    return false;
            }
        }
    }
}
