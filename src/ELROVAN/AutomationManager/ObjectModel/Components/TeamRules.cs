/*
 * Holds one team's rules parsed from XML, decides whether an agent satisfies them, and loads every
 * team's rules from the datastore. The constructor reads a combining operator and builds
 * expressions through ExpressionFactory. Apply hands those expressions to one validator per
 * distinct operand type, then combines the summed success and failure counts with that operator.
 * TryLoad either borrows a pooled database client or uses one the caller supplies, and builds one
 * TeamRules per entity that TeamDataAccess returns.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public class TeamRules
    {
        private XmlNode Xml { get; set; }
        private List<Expression> Expressions { get; set; }
        private ConditionOperator Operator { get; set; }
        public bool HasExpressions => Expressions != null && Expressions.Count > 0;

        public Guid TeamId { get; private set; }

        public TeamRules(TeamRulesEntity teamRulesEntity) : this(teamRulesEntity.TeamId, teamRulesEntity.Rules.DocumentElement)
        {
        }

        public TeamRules(Guid teamId, XmlNode rulesNode)
        {
            TeamId = teamId;
            Xml = rulesNode;
            // The operator defaults to Or when no condition node exists.
            Operator = rulesNode.NodeExist("condition") ? rulesNode.GetEnumNodeValueFromStringNode("condition", ConditionOperator.Or) : ConditionOperator.Or;

            Expressions = new List<Expression>();
            XmlNode expressionsNode = rulesNode.SelectSingleNode("expressions");

            if (expressionsNode != null)
            {
                // When an expressions node is present, the operator is read again with the same Or
                // default, this time without the NodeExist check above.
                Operator = rulesNode.GetEnumNodeValueFromStringNode("condition", ConditionOperator.Or);
                foreach (XmlNode expressionNode in expressionsNode.ChildNodes)
                {
                    // The factory receives this instance as well as the node, and expressions it
                    // returns as null are dropped.
                    Expression expression = ExpressionFactory.CreateExpression(this, expressionNode);
                    if (expression != null)
                    {
                        Expressions.Add(expression);
                    }
                }
            }
        }

        public bool Apply(Agent agent)
        {
            int successCount = 0;
            int failedCount = 0;

            List<ExpressionOperandType> validatingTypes = new List<ExpressionOperandType>();

            foreach (Expression expression in Expressions)
            {
                // Each operand type gets one validator, and that validator receives the whole
                // expression list rather than only the current expression. Later expressions of a
                // type already seen are therefore skipped here.
                if (validatingTypes.Contains(expression.Type))
                {
                    continue;
                }

                TeamRulesValidation validator = TeamRulesValidationFactory.CreateTeamRulesValidator(expression.Type);
                validator.Apply(agent, Expressions, Operator);
                successCount += validator.SuccessCount;
                failedCount += validator.FailCount;
                validatingTypes.Add(expression.Type);
            }

            // When there are no counts at all, as with an empty rule set, the agent does not
            // match.
            if (successCount == 0 && failedCount == 0)
            {
                return false;
            }

            bool result;

            ConditionOperator loopOperator = Operator;
            // Example: with 1 success and 3 failures, Or gives true while And gives false; any
            // other operator gives false.
            if (loopOperator == ConditionOperator.Or)
            {
                result = successCount != 0;
            }
            else if (loopOperator == ConditionOperator.And)
            {
                result = failedCount == 0;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public static Result TryLoad(out List<TeamRules> teamRulesList)
        {
            teamRulesList = null;
            IDbClient client = null;

            try
            {
                // Result converts to bool for this test. On failure its value is returned
                // unchanged and teamRulesList stays null.
                Result result = Datastore.ClientPool.TryGetClient(out client);
                if (result)
                {
                    result = TryLoad(client, out teamRulesList);
                }

                return result;
            }
            catch (Exception error)
            {
                ExceptionHandler.HandleException(error);
                Result result = new FailedResult(error);
                return result;
            }
            finally
            {
                // The client goes back to the pool on success, failure and exception alike.
                Datastore.ClientPool.ReturnClient(ref client);
            }
        }

        /// <summary>
        /// The caller owns dbClient, and this overload never returns it to the pool.
        /// </summary>
        public static Result TryLoad(IDbClient dbClient, out List<TeamRules> teamRulesList)
        {
            teamRulesList = null;

            try
            {
                List<TeamRulesEntity> rulesEntityList;
                Result result = TeamDataAccess.TryGetTeamRules(dbClient, out rulesEntityList);

                if (result)
                {
                    // The list is assigned before the loop. If a constructor throws, the out
                    // parameter keeps the entries built so far while a failed result is returned.
                    teamRulesList = new List<TeamRules>();

                    foreach (TeamRulesEntity entity in rulesEntityList)
                    {
                        TeamRules teamRules = new TeamRules(entity);
                        teamRulesList.Add(teamRules);
                    }
                }

                return result;
            }
            catch (Exception error)
            {
                Result result = new FailedResult(error);
                ExceptionHandler.HandleException(error);
                return result;
            }
        }
    }
}
