/*
 * Defines a test-only table "Widgets" in two versions, plus a "Gadgets" table without a primary
 * key, and builds them on a fresh database. WidgetManager keeps the database level in a
 * one-element array that several manager instances share. A level written by the creating manager
 * is therefore the level the upgrading manager reads. Creating at level 1 builds the table, key
 * and index. A check that requires level 2 then applies the WidgetsV2 revisions: it adds columns,
 * widens Name, drops the old index and adds a new one. The attribute type passed as the manager's
 * type parameter separates the two versions of the same table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema;
using ELROVAN.DataAccess.DbSchema.Actions;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.DataAccessCore
{
    /// <summary>
    /// Tables created and upgraded from typed definitions (ELROVAN.DataAccess.DbSchema) on MariaDB. The product has
    /// no concrete schema of this kind: the table "Widgets" in two versions (levels 1 and 2) is the test's own.
    /// </summary>
    public class DbSchemaTests
    {
        /// <summary>
        /// Each version gets its own attribute type even though both tag the table "Widgets". The
        /// managers below are parameterised on these types.
        /// </summary>
        public sealed class WidgetsV1Attribute : DbTableAttribute { public WidgetsV1Attribute(string tableName) : base(tableName) { } }

        public sealed class WidgetsV2Attribute : DbTableAttribute { public WidgetsV2Attribute(string tableName) : base(tableName) { } }

        [WidgetsV1("Widgets")]
        public class WidgetsV1 : DbTableDefinition
        {
            /// <summary>
            /// The test reads back Name's default "unnamed" and Enabled's default true after
            /// inserting only Id.
            /// </summary>
            public override IEnumerable<DbColumnDefinition> Columns => new DbColumnDefinition[]
            {
                new DbUniqueIdentifierColumnDefinition("Id", false, false),
                new DbNationalVarCharColumnDefinition("Name", 20, false, "unnamed"),
                new DbBitColumnDefinition("Enabled", false, true),
                new DbDateTimeColumnDefinition("Created", true),
                new DbImageColumnDefinition("Picture", true),
            };

            public override DbPrimaryKeyDefinition PrimaryKey => new DbPrimaryKeyDefinition("PK_Widgets", true, "Id");

            /// <summary>
            /// This index exists after level 1, and the level-2 revisions drop it.
            /// </summary>
            public override IEnumerable<DbIndexDefinition> Indexes => new[] { new DbIndexDefinition("Widgets", "IX_Widgets_Name", false, "Name") };

            public override IEnumerable<DbTableRevision> GetTableRevisions => Enumerable.Empty<DbTableRevision>();
        }

        [WidgetsV2("Widgets")]
        public class WidgetsV2 : WidgetsV1
        {
            /// <summary>
            /// These are static fields so that the same column instance appears both in Columns and
            /// in the revision list.
            /// </summary>
            private static readonly DbColumnDefinition Size = new DbIntColumnDefinition("Size", false, 0);
            private static readonly DbColumnDefinition Notes = new DbNationalVarCharMaxColumnDefinition("Notes", true);
            /// <summary>
            /// Redefines Name with room for 200 characters instead of 20.
            /// </summary>
            private static readonly DbColumnDefinition LongName = new DbNationalVarCharColumnDefinition("Name", 200, false);

            /// <summary>
            /// Takes the V1 columns, removes the old Name and appends the widened Name, Size and
            /// Notes.
            /// </summary>
            public override IEnumerable<DbColumnDefinition> Columns => base.Columns.Where(c => c.Name != "Name").Concat(new[] { LongName, Size, Notes });

            /// <summary>
            /// Adds a descending index on Size, tagged with level 2.
            /// </summary>
            public override IEnumerable<DbIndexDefinition> Indexes => base.Indexes.Concat(new[]
            {
                new DbIndexDefinition(2, "Widgets", "IX_Widgets_Size", false, new DbIndexColumnDefinition("Size", DbSortOrder.Descending))
            });

            /// <summary>
            /// Every revision carries level 2, and the test expects all of them to have taken
            /// effect after the check at level 2.
            /// </summary>
            public override IEnumerable<DbTableRevision> GetTableRevisions => new DbTableRevision[]
            {
                new DbTableAddColumn(2, "Widgets", Size),
                new DbTableAddColumn(2, "Widgets", Notes),
                new DbTableChangeColumnType(2, "Widgets", LongName),
                new DbTableDropIndex(2, "Widgets", "IX_Widgets_Name"),
            };
        }

        public sealed class GadgetsAttribute : DbTableAttribute { public GadgetsAttribute(string tableName) : base(tableName) { } }

        [Gadgets("Gadgets")]
        public class GadgetsWithoutPrimaryKey : DbTableDefinition
        {
            public override IEnumerable<DbColumnDefinition> Columns => new DbColumnDefinition[]
            {
                new DbIntColumnDefinition("Size", false, 0),
            };

            /// <summary>
            /// A null key: the Gadgets test checks that the table is still created.
            /// </summary>
            public override DbPrimaryKeyDefinition PrimaryKey => null;

            public override IEnumerable<DbIndexDefinition> Indexes => Enumerable.Empty<DbIndexDefinition>();

            public override IEnumerable<DbTableRevision> GetTableRevisions => Enumerable.Empty<DbTableRevision>();
        }

        /// <summary>A schema manager of the test whose database level is kept in memory.</summary>
        private sealed class WidgetManager<T> : DbTableManager<T> where T : DbTableAttribute
        {
            /// <summary>
            /// A one-element array shared by reference, so every manager built with it sees the
            /// same level, much like a stored value.
            /// </summary>
            private readonly int[] _level;
            private readonly int _required;

            public WidgetManager(int[] level, int required)
            {
                _level = level;
                _required = required;
            }

            protected override int RequiredDatabaseLevel => _required;

            /// <summary>
            /// Reports the in-memory level and always succeeds.
            /// </summary>
            protected override Result TryGetCurrentDatabaseLevel(IDbClient dbClient, out int currentDatabaseLevel)
            {
                currentDatabaseLevel = _level[0];
                return Result.OKResult;
            }

            protected override Result TrySaveDatabaseLevel(IDbClient dbClient, int databaseLevel)
            {
                _level[0] = databaseLevel;
                return Result.OKResult;
            }
        }

        [Fact]
        public void TablesAreCreatedFromTheirDefinitionsAndUpgradedByRevision()
        {
            using (var db = new TestDatabase(withSchema: false))
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Level 0 is the starting value for the creating run below.
                    var level = new[] { 0 };
                    var progress = new List<int>();
                    // Creating with required level 1 must leave the level at 1 and report 100 as
                    // its final progress.
                    Result result = new WidgetManager<WidgetsV1Attribute>(level, 1).TryCreate(client, (percent, info) => progress.Add(percent));
                    Assert.True(result, result.Error);
                    Assert.Equal(1, level[0]);
                    Assert.Equal(100, progress.Last());
                    Assert.True(client.TryIndexExists("Widgets", "IX_Widgets_Name", out bool nameIndex) && nameIndex);

                    Guid id = Guid.NewGuid();
                    // Only Id is given, so Name and Enabled come from their column defaults.
                    SqlDialectTests.Execute(client, "INSERT INTO Widgets (Id) VALUES ('" + id + "')");
                    var row = Assert.Single(SqlDialectTests.Rows(client, "SELECT Name, Enabled FROM Widgets"));
                    Assert.Equal(new object[] { "unnamed", true }, row);

                    // Requiring level 2 on a level-1 database makes TryCheck upgrade it, and the
                    // level is then saved as 2.
                    result = new WidgetManager<WidgetsV2Attribute>(level, 2).TryCheck(client);
                    Assert.True(result, result.Error);
                    Assert.Equal(2, level[0]);
                    Assert.True(client.TryColumnExists("Widgets", "Notes", out bool notes) && notes);
                    Assert.True(client.TryIndexExists("Widgets", "IX_Widgets_Size", out bool sizeIndex) && sizeIndex);
                    Assert.True(client.TryIndexExists("Widgets", "IX_Widgets_Name", out nameIndex) && !nameIndex);
                    // A 200-character value fits only after the type change widened Name from 20.
                    SqlDialectTests.Execute(client, "UPDATE Widgets SET Name = '" + new string('n', 200) + "'");
                    row = Assert.Single(SqlDialectTests.Rows(client, "SELECT Id, Size, LENGTH(Name) FROM Widgets"));
                    // Size was added as NOT NULL with default 0, so the existing row reads 0.
                    // Convert.ToString evens out the reader's value types for the comparison.
                    Assert.Equal(new[] { id.ToString(), "0", "200" }, row.Select(Convert.ToString));

                    // a database already at the level: nothing to do
                    Assert.True(new WidgetManager<WidgetsV2Attribute>(level, 2).TryCheck(client));
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }

        [Fact]
        public void TableWithoutPrimaryKeyIsCreatedFromItsDefinition()
        {
            using (var db = new TestDatabase(withSchema: false))
            {
                Assert.True(ClientPool.TryGetClient(out IDbClient client));
                try
                {
                    // Calls the table definition directly, without a manager or any level
                    // bookkeeping.
                    Result result = new GadgetsWithoutPrimaryKey().TryCreateTable(client);
                    Assert.True(result, result.Error);
                    Assert.True(client.TryTableExists("Gadgets", out bool exists) && exists);
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }
            }
        }
    }
}
