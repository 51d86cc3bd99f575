using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Updater.TaskletUploader;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <summary>
    /// A test database from the shipped schema with a pooled client of the product; the DB level (dbinfo) is set and
    /// read back through the installer's own gate (TaskletUpdaterHelper.IsDBLevelOKForAddOns).
    /// </summary>
    internal sealed class AmDb : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();
        private IDbClient _client;

        public IDbClient Client { get { return _client; } }

        public AmDb(int dbLevel = 64)
        {
            Assert.True(ClientPool.TryGetClient(out _client));
            Execute("INSERT INTO dbinfo (dblevel) VALUES (" + dbLevel + ")");
            new TaskletUpdaterHelper().IsDBLevelOKForAddOns(_client);
        }

        /// <summary>Asserts a result of the data access succeeded, with its error as the message.</summary>
        public static void Ok(Result result)
        {
            Assert.True(result, result == null ? "null result" : result.Error);
        }

        /// <summary>A SQL literal of the text's UTF-16 bytes, as the product stores its XML blobs.</summary>
        public static string Utf16(string text)
        {
            return "0x" + BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(text)).Replace("-", "");
        }

        public void Execute(string sql)
        {
            using (IDbCommand command = _client.GetCommand())
            {
                command.CommandText = sql;
                Result result = _client.TryExecute(command);
                Assert.True(result, sql + ": " + result.Error);
            }
        }

        public List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (IDbCommand command = _client.GetCommand())
            {
                command.CommandText = sql;
                Result result = _client.TryExecuteReader(command, out IDataReader reader);
                Assert.True(result, sql + ": " + result.Error);
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                _client.CloseReader(ref reader);
            }
            return rows;
        }

        public object Scalar(string sql)
        {
            List<object[]> rows = Rows(sql);
            return rows.Count == 0 ? null : rows[0][0];
        }

        public void Dispose()
        {
            ClientPool.ReturnClient(ref _client);
            _database.Dispose();
        }
    }
}
