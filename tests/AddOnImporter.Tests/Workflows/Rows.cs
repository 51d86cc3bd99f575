/*
 * Helpers that write test rows and read values back through the pooled database client. Each call
 * takes a client from ClientPool, runs one parameterised command and returns the client in a
 * finally block, so a failing assert does not keep it out of the pool. Parameters are passed as
 * flat name/value pairs. The factory methods insert an agent, a module or a runbook under a new
 * Guid and return that id, storing the module and runbook XML as UTF-16 bytes.
 */
using System;
using System.Text;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.DataAccess;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>
    /// Rows the product reads but has no code to write (repository items made in the console), written with
    /// the product's own database client; and counts read back.
    /// </summary>
    internal static class Rows
    {
        public static void Execute(string sql, params object[] nameValues)
        {
            Assert.True(ClientPool.TryGetClient(out IDbClient client));
            try
            {
                using (var command = client.GetCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < nameValues.Length; i += 2)
                        command.AddParameterWithValue((string)nameValues[i], nameValues[i + 1]);
                    // The message carries the SQL text as well as the error, which shows the
                    // failing statement when a test breaks.
                    Result result = client.TryExecute(command);
                    Assert.True(result, sql + ": " + result.Error);
                }
            }
            finally { ClientPool.ReturnClient(ref client); }
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            Assert.True(ClientPool.TryGetClient(out IDbClient client));
            try
            {
                using (var command = client.GetCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < nameValues.Length; i += 2)
                        command.AddParameterWithValue((string)nameValues[i], nameValues[i + 1]);
                    // The using block closes inside the try, so the command is disposed before the
                    // finally returns the client.
                    return command.ExecuteScalar();
                }
            }
            finally { ClientPool.ReturnClient(ref client); }
        }

        /// <summary>
        /// Only values are parameters; table and where are joined into the SQL text, which lets
        /// callers pass a join as the table. The default "1=1" counts every row.
        /// </summary>
        public static int Count(string table, string where = "1=1", params object[] nameValues)
            => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + where, nameValues));

        /// <summary>A registered agent.</summary>
        public static Guid Agent(string name)
        {
            Guid id = Guid.NewGuid();
            // Id and AgentId get the same Guid; ScheduleGuid is left unset, and the scheduling
            // tests rely on that.
            Execute("INSERT INTO Agent (Id, AgentId, Name) VALUES (@id, @id, @name)", "@id", id, "@name", name);
            return id;
        }

        /// <summary>A module of one enabled command task.</summary>
        public static Guid Module(string name, bool limitInvoke = false)
        {
            Guid id = Guid.NewGuid();
            // The module holds one enabled Command task with its own new Guid; limitInvoke becomes
            // LimitInvoke yes or no, and with yes a manual TryInvokeProject schedules nothing.
            string tasks = "<Tasks><Task Module=\"yes\"><Property><Enabled>yes</Enabled><Type>Command</Type><Guid>" + Guid.NewGuid() +
                           "</Guid><Description>echo</Description></Property><LimitInvoke>" + (limitInvoke ? "yes" : "no") + "</LimitInvoke></Task></Tasks>";
            Execute("INSERT INTO tblModules (GUID, strName, strDescription, ysnEnabled, imgTasks) VALUES (@id, @name, '', 1, @tasks)",
                "@id", id, "@name", name, "@tasks", Encoding.Unicode.GetBytes(tasks));
            return id;
        }

        /// <summary>A runbook of one job per module, each running its module on the agents the runbook is invoked on.</summary>
        public static Guid Runbook(string name, params Guid[] modules)
        {
            Guid id = Guid.NewGuid();
            // Each module becomes one job named by its position, so two modules give Step 1 and
            // Step 2, each with that module's id in JobInstanceGuid and an empty agent member
            // list.
            string properties = "<runbook><jobs>";
            for (int i = 0; i < modules.Length; i++)
                properties += "<job><guid>" + Guid.NewGuid() + "</guid><Name>Step " + (i + 1) + "</Name><Who type=\"modules\"><MemberList type=\"agent\"/></Who>" +
                              "<JobInstanceGuid>" + modules[i] + "</JobInstanceGuid></job>";
            properties += "</jobs></runbook>";
            Execute("INSERT INTO tblRunBooks (GUID, strName, strDescription, ysnEnabled, imgProperties) VALUES (@id, @name, '', 1, @properties)",
                "@id", id, "@name", name, "@properties", Encoding.Unicode.GetBytes(properties));
            return id;
        }
    }
}
