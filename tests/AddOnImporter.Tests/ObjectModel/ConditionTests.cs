/*
 * Tests that conditions evaluate their expressions and that team rules match agents. Each test
 * builds the condition or rule as XML text with the two string helpers, parses it into a document
 * and hands the root element to the object model. Local expressions read process environment
 * variables and a temporary file set up per case. The task condition is read through a module
 * whose tasks XML holds parameters, a previous task status and the condition. Team rules are
 * applied to an agent whose addresses and operating system are filled in by hand.
 */
using System;
using System.IO;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.OperatingSystem.Networking;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.ObjectModel
{
    public class ConditionTests
    {
        /// <summary>
        /// Builds one expression element; every argument is inserted as raw text, so callers must
        /// pass XML-escaped values (hence "&amp;lt;=" in the data rather than "&lt;=").
        /// </summary>
        private static string Expression(string type, string operand, string op, string value) =>
            $"<Expression><Type>{type}</Type><Operand>{operand}</Operand><Operator>{op}</Operator><Value>{value}</Value></Expression>";

        /// <summary>
        /// Wraps the expressions in an enabled condition whose When element is True; the actions
        /// text goes in after it verbatim and may be empty.
        /// </summary>
        private static string Condition(Guid guid, string op, string actions, params string[] expressions) =>
            $"<Condition Guid=\"{guid}\"><Enabled>true</Enabled><ConditionOperator>{op}</ConditionOperator><Expressions>" +
            string.Concat(expressions) + $"</Expressions><When>True</When>{actions}</Condition>";

        // Each kind of expression that the local machine answers, evaluated by a condition.
        [Theory]
        [InlineData("EnvironmentVariable", "AM_OM_VALUE", "EQ", "abc", true)]
        [InlineData("EnvironmentVariable", "AM_OM_VALUE", "NOTLIKE", "A*", false)]
        [InlineData("FileExists", "%AM_OM_FILE%", "Matches", "True", true)]
        [InlineData("FileExists", "%AM_OM_DIR%/none", "Matches", "True", false)]
        [InlineData("FolderExists", "%AM_OM_DIR%", "DoesntMatch", "True", false)]
        [InlineData("DateTime", "", ">", "2000-01-01 00:00", true)]
        [InlineData("DateTime", "", "&lt;=", "2000-01-01 00:00", false)]
        [InlineData("BitVersion", "", "Matches", "64", true)]
        public void LocalExpressionsEvaluate(string type, string operand, string op, string value, bool expected)
        {
            // GetTempFileName creates a real empty file, so the FileExists case with %AM_OM_FILE%
            // has something to find and its folder serves the FolderExists case.
            var file = Path.GetTempFileName();
            // The value is "Abc" while the EQ case compares against "abc" and expects true, so the
            // test relies on a case-insensitive comparison; NOTLIKE "A*" expects false because
            // "Abc" fits that pattern.
            Environment.SetEnvironmentVariable("AM_OM_VALUE", "Abc");
            Environment.SetEnvironmentVariable("AM_OM_FILE", file);
            Environment.SetEnvironmentVariable("AM_OM_DIR", Path.GetDirectoryName(file));
            // The operands use %NAME% syntax, so these cases also depend on the condition
            // expanding environment variables before it checks the file system.
            try
            {
                // The operator "And" makes no difference with a single expression; the result is
                // that expression's own result. Evaluate gets null as its argument, and the
                // BitVersion case expects true only where the evaluation reports 64 bits.
                var condition = new Condition(XmlOperations.CreateDocument(Condition(Guid.NewGuid(), "And", "", Expression(type, operand, op, value)), XmlEncodingType.UTF_16).DocumentElement);
                Assert.Single(condition.Expressions);
                Assert.Equal(expected, condition.Evaluate(null));
            }
            finally
            {
                // Deleting in finally removes the temporary file even when an assertion fails; the
                // environment variables stay set for the rest of the process.
                File.Delete(file);
            }
        }

        // A task's condition in a module: the parameter and the status of the previous task decide,
        // the action taken sets a parameter of the module.
        [Theory]
        [InlineData("yes", ConditionActionType.Skip, "skipped")]
        [InlineData("no", ConditionActionType.Fail, "")]
        public void TaskConditionEvaluatesAndTakesItsAction(string answer, ConditionActionType action, string result)
        {
            // first is the Guid of the module task that carries the condition element; second is
            // the Guid of the following task and also of the condition.
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // The true branch is given an action code plus a request to write "skipped" into the
            // module parameter "result"; the false branch only gets an action code. The theory
            // expects Skip with the parameter written for a true condition and Fail with nothing
            // written for a false one.
            var actions = "<ConditionActionTrue>2</ConditionActionTrue><SetParameterTrue>true</SetParameterTrue><SetParameterNameTrue>result</SetParameterNameTrue>" +
                          "<SetParameterValueTrue>skipped</SetParameterValueTrue><ConditionActionFalse>1</ConditionActionFalse>";
            // The condition sits inside the first Task element but carries the second task's Guid,
            // and the assertions expect it on Tasks[1], not Tasks[0]. The first task's status of 5
            // is what the PreviousTaskStatus expression is expected to see.
            var tasks = "<Tasks>" +
                $"<Task Module=\"true\" status=\"5\"><Parameters>{TaskSystemTests.Param("answer", answer)}{TaskSystemTests.Param("result", "")}</Parameters><Conditions>" +
                Condition(second, "And", actions, Expression("Parameter", "answer", "Matches", "YES"), Expression("PreviousTaskStatus", "", "Matches", "5")) +
                $"</Conditions><Property><Enabled>true</Enabled><Type>RunCommand</Type><Guid>{first}</Guid></Property></Task>" +
                $"<Task><Property><Enabled>true</Enabled><Type>RunCommand</Type><Guid>{second}</Guid></Property></Task></Tasks>";
            // Module parses the tasks document itself; Tasks and Parameters below come from that
            // parse.
            var module = new Module(new ModuleData { Guid = Guid.NewGuid(), Name = "m", Tasks = XmlOperations.CreateDocument(tasks, XmlEncodingType.UTF_16) });

            Assert.False(module.Tasks[0].IsConditional);
            var condition = module.Tasks[1].Condition;
            // With "yes" the Parameter expression (compared with "YES") and the status check are
            // both true, so "And" holds. With "no" the first expression fails, the false branch
            // applies and parameterSet stays false.
            Assert.Equal(action, condition.EvaluateAndTakeAction(out bool parameterSet));
            Assert.Equal(result != "", parameterSet);
            // "result" starts empty; only the true branch overwrites it, so the expected value is
            // "skipped" or "".
            Assert.Equal(result, module.Parameters.Single(p => p.Name == "result").Values.Value1);
        }

        // Team rules match an agent by its addresses (any of them) and operating system.
        [Theory]
        [InlineData("And", "IP", "LIKE", "10.1.*.*", true)]
        [InlineData("And", "IP", "LIKE", "0.1.2.3", false)]
        [InlineData("And", "IP", "SUBNET", "192.168.5.0#IPv4#255.255.255.0", false)]
        [InlineData("Or", "IP", "SUBNET", "192.168.6.0#IPv4#255.255.255.0", true)]
        [InlineData("And", "MacAddress", "==", "aa-bb-cc-00-11-22;00-11-22-33-44-55", true)]
        [InlineData("And", "MacAddress", "!=", "00-11-22-33-44-55;00-11-22-33-44-66", false)]
        public void TeamRulesMatchAgents(string ruleOperator, string type, string op, string value, bool expected)
        {
            var entity = new AgentFullEntity { Name = "pc1" };
            entity.ExtendedInfo.OS = "LINUXUBUNTU";
            var network = "<NetworkInfo><Adapter MACAddress=\"00-11-22-33-44-55\"><IP Address=\"10.1.2.3\" SubnetMask=\"255.0.0.0\"/></Adapter>" +
                          "<Adapter MACAddress=\"00-11-22-33-44-66\"><IP Address=\"192.168.6.7\" SubnetMask=\"255.255.255.0\"/></Adapter></NetworkInfo>";
            entity.NetworkInfo.FromXml(XmlOperations.CreateDocument(network, XmlEncodingType.UTF_16).DocumentElement);
            // A LinuxOS expression is paired with the case's expression so that it never decides
            // the result. With "And" it is "Matches LINUXUBUNTU" (true) and with "Or" it is
            // "DoesntMatch" (false), so either way the outcome is that of the first expression.
            var rules = $"<rules><condition>{ruleOperator}</condition><expressions>" + Expression(type, "", op, value) +
                        Expression("LinuxOS", "", ruleOperator == "And" ? "Matches" : "DoesntMatch", "LINUXUBUNTU") + "</expressions></rules>";

            var teamRules = new TeamRules(Guid.NewGuid(), XmlOperations.CreateDocument(rules, XmlEncodingType.UTF_16).DocumentElement);

            Assert.Equal(expected, teamRules.Apply(new FullAgent(entity)));
        }
    }
}
