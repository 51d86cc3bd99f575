/*
 * Holds a task element's condition state (its XML node, expression list, trigger setting and two
 * actions) and turns a condition result into an action. CalculateAction picks ActionTrue when the
 * result matches When and Action otherwise, returning any parameter name and value that action
 * sets. SetParameter then writes that value into the owning parent's parameter list.
 * VerifyParameterUsage marks a parameter as used if any expression or either action refers to it.
 * Each method uses a do/while(false) block as a scope that break can leave early.
 */
using Expressions = ELROVAN.AutomationManager.ObjectModel.Expressions;
using Parameters = ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using System.Xml;
using System;
using System.Collections.Generic;
using GalvoMex;
using ELROVAN.AutomationManager.ObjectModel.Execution;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public abstract class ExpressionContainerBase
    {
        #region Properties

        public System.Xml.XmlNode Xml
        {
            get;
            set;
        }

        public bool Enabled
        {
            get;
            set;
        }

        public ParentAssociation Owner
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the node's "Guid" attribute; yields Guid.Empty while no XML node is attached.
        /// </summary>
        public Guid Guid
        {
            get { return Xml != null ? XmlOperations.GetGuidAttributeValue(Xml, "Guid") : Guid.Empty; }
        }

        public List<Expressions.Expression> Expressions
        {
            get;
            set;
        }

        protected Conditions.ConditionOperator Operator
        {
            get;
            set;
        }

        protected Conditions.ConditionWhen When
        {
            get;
            set;
        }

        public Conditions.ConditionAction ActionTrue
        {
            get;
            set;
        }

        public Conditions.ConditionAction Action
        {
            get;
            set;
        }

        /// <summary>
        /// IsUsed is only ever ORed, never cleared, so an earlier true result survives;
        /// Expressions, ActionTrue and Action must all be non-null once the early exit is passed.
        /// </summary>
        public void VerifyParameterUsage(Parameters.IParameter parameter)
        {
            bool isParameterAlreadyUsed = parameter.IsUsed;
            do
            {
                if (isParameterAlreadyUsed)		// stop when the parameter is already known to be used
                    break;

                foreach (Expressions.Expression expression in this.Expressions)
                {
                    parameter.IsUsed |= expression.IsParameterUsed(parameter);
                }

                // An expression already uses the parameter, so the action checks are skipped.
                if (parameter.IsUsed)
                    break;

                parameter.IsUsed |= this.ActionTrue.IsParameterUsed(parameter);

                parameter.IsUsed |= this.Action.IsParameterUsed(parameter);
            }
            while (false);
        }

        /// <summary>
        /// Defaults to TakeNoAction with empty name and value, and an empty name is what
        /// SetParameter treats as nothing to set.
        /// </summary>
        public void CalculateAction(bool conditionResult, out Conditions.ConditionActionType action, out string parameterName, out string parameterValue)
        {
            action = Conditions.ConditionActionType.TakeNoAction;
            parameterName = string.Empty;
            parameterValue = string.Empty;

            do
            {
                // For example, a false result with When set to False selects ActionTrue, while a
                // true result with When set to False falls through to Action; any other When value
                // also falls through to Action.
                if ((conditionResult && this.When == Conditions.ConditionWhen.True) || (!conditionResult && this.When == Conditions.ConditionWhen.False))      // use alternative action?
                {
                    action = this.ActionTrue.Action;

                    if (this.ActionTrue.SetParameter)
                    {
                        parameterName = this.ActionTrue.SetParameterName;
                        parameterValue = this.ActionTrue.SetParameterValue;
                    }
                    break;
                }

                action = this.Action.Action;

                if (this.Action.SetParameter)
                {
                    parameterName = this.Action.SetParameterName;
                    parameterValue = this.Action.SetParameterValue;
                }
            }
            while (false);

            ELROVANDiagnostics.Trace(String.Format("  Condition action found: {0}", action));
        }

        /// <summary>
        /// parameterSet stays false for an empty name or an unknown parameter; a found parameter
        /// has its whole Values replaced by a new ParameterValues built from the single string.
        /// </summary>
        public void SetParameter(string parameterName, string parameterValue, out bool parameterSet)
        {
            parameterSet = false;
            do
            {
                if (string.IsNullOrEmpty(parameterName))
                {
                    break;
                }

                // Names are compared by their upper-cased forms, so "count" matches a parameter
                // named "COUNT".
                Parameters.IParameter parameter = this.Owner.Parent.Parameters.Find(p => p.Name.ToUpper().Equals(parameterName.ToUpper()));

                if (parameter == null)      // failed to find parameter
                {
                    ELROVANDiagnostics.Trace(String.Format("  Condition error: Failed to find parameter '{0} to be set.'", parameterName));
                    break;
                }

                ELROVANDiagnostics.Trace(String.Format("  Condition SetParameter : {0}/{1}", parameterName, parameterValue));

                parameter.Values = new Parameters.ParameterValues(parameterValue);
                parameterSet = true;
            }
            while (false);

            // Runs after the block in every case, including both early exits, so the full
            // parameter list is traced even when nothing was set.
            ELROVANDiagnostics.Trace(String.Format("  List of all variables : {0}", this.Owner.Parent.Parameters.ToString()));
        }
        #endregion
    }
}
