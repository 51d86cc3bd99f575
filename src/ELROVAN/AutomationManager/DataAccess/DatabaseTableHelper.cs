/*
 * Rewrites SQL written in SQL Server style (bracketed names, getdate(), WITH (NOLOCK), IDENTITY
 * columns) for the database it will run on. MapCommandText picks one chain of replacements per
 * DbType and returns the rewritten text. Only the MySQL chain uses the helpers. It first masks
 * string literals as numbered marks and folds non-dbo schemas into table names while brackets are
 * still present. It then runs its plain replacements and the regex T-SQL rewrites, and restores
 * the literals last. Masking and unmasking share only the literal list passed between them.
 */
using GalvoMex;
using ELROVAN.DataAccess;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ELROVAN.AutomationManager.DataAccess
{
    public class DatabaseTableHelper
    {
        /// <summary>
        /// String.Replace here is ordinal and case-sensitive and also matches inside longer words,
        /// so each chain depends on its order. For example, nvarchar is rewritten before varchar,
        /// and once it reads NVARCHAR (MySQL) or NVARCHAR2 (Oracle), the later lowercase varchar
        /// step no longer touches it.
        /// </summary>
        public static string MapCommandText(DbType dbType, string commandText)
        {
            // Seeded with the input so that, if a step throws, the caller gets the text back
            // unmapped.
            string result = commandText;
            try
            {
                switch (dbType)
                {
                     case DbType.MYSQL:
                        var literals = new List<string>();
                        // Masking comes first so that replacements such as '' to NULL or bit to
                        // BIT leave the data inside quotes as written.
                        commandText = MaskStringLiterals(commandText, literals);
                        // Must run while the square brackets are still there, because its patterns
                        // match [schema].[table], and the bracket removal below would leave
                        // nothing to match.
                        commandText = MapSchemaQualifiedNames(commandText);
                        commandText = commandText.Replace("INT IDENTITY(1,1)", "INT AUTO_INCREMENT");
                        commandText = commandText.Replace("(1, 1)", "");
                        commandText = commandText.Replace("getdate()", "current_timestamp");
                        commandText = commandText.Replace("Default ''", "Default NULL");
                        commandText = commandText.Replace("ON [PRIMARY]", "");
                        commandText = commandText.Replace("decimal", "DECIMAL");
                        commandText = commandText.Replace("numeric", "DECIMAL");
                        commandText = commandText.Replace("money", "DECIMAL(19,4)");
                        commandText = commandText.Replace("WITH (NOLOCK)", "");
                        commandText = commandText.Replace("nvarchar", "NVARCHAR");
                        commandText = commandText.Replace("float", "FLOAT");
                        commandText = commandText.Replace("varchar", "VARCHAR");
                        commandText = commandText.Replace("bit", "BIT");
                        commandText = commandText.Replace("$PREFIX$", "");
                        // Order, Key and Group are reserved words in MySQL, so these bracketed
                        // names are quoted with backticks before the next two steps strip every
                        // other bracket: [Order] becomes `Order`, while [Name] becomes Name.
                        commandText = Regex.Replace(commandText, @"\[(Order|Key|Group)\]", "`$1`", RegexOptions.IgnoreCase);
                        commandText = commandText.Replace("[", "");
                        commandText = commandText.Replace("]", "");
                        commandText = commandText.Replace("''", "NULL");
                        // The word boundaries and the case-sensitive match limit this to the bare
                        // type name XML; a name such as XMLData or Xml stays.
                        commandText = Regex.Replace(commandText, @"\bXML\b", "TEXT");
                        commandText = commandText.Replace("datetime", "DATETIME");
                        // Runs after the plain replacements, so it sees unbracketed names. For
                        // example, [dbo].[Users] has by now become dbo.Users, and the dbo. removal
                        // there leaves Users.
                        commandText = MapTransactSqlToMySql(commandText);
                        // StartsWith is case-sensitive, so only text beginning with lowercase
                        // create table enters this check.
                        if (commandText.StartsWith("create table"))
                        {
                            if (commandText.Contains("MSSQL_QUERY"))
                            {
                                if (!commandText.Contains("mssql_query"))
                                {
                                    if (!commandText.Contains("MSSQL_QUERYX"))
                                    {
                                        commandText = commandText.Replace("mssql_queryx", "MSSQL_QUERY");
                                    }
                                }
                            }
                        }
                        // Restores the literals last, so no mapping step above has seen their
                        // contents.
                        commandText = UnmaskStringLiterals(commandText, literals);
                        break;
                    case DbType.DB2:
                        commandText = commandText.Replace("INT IDENTITY(1,1)", "INT AUTO_INCREMENT");
                        commandText = commandText.Replace("(1, 1)", "");
                        commandText = commandText.Replace("getdate()", "");
                        commandText = commandText.Replace("Default ''", "");
                        commandText = commandText.Replace("ON [PRIMARY]", "");
                        commandText = commandText.Replace("decimal", "FLOAT");
                        commandText = commandText.Replace("numeric", "NUMERIC");
                        commandText = commandText.Replace("money", "DECIMAL(19,4)");
                        commandText = commandText.Replace("WITH (NOLOCK)", "");
                        commandText = commandText.Replace("nvarchar", "VARGRAPHIC");
                        commandText = commandText.Replace("float", "REAL");
                        commandText = commandText.Replace("varchar", "VARCHAR");
                        commandText = commandText.Replace("bit", "SMALLINT");
                        commandText = commandText.Replace("[", "");
                        commandText = commandText.Replace("]", "");
                        commandText = commandText.Replace("''", "NULL");
                        commandText = commandText.Replace("XML", "CLOB");
                        commandText = commandText.Replace("datetime", "CHAR(10)");
                        // Every CHAR(10), including one just produced from datetime, is parked as
                        // {CHAR10}, so the blanket CHAR to GRAPHIC step changes only the other
                        // character types. Example: VARCHAR(50) becomes VARGRAPHIC(50), while
                        // datetime ends as CHAR(10).
                        commandText = commandText.Replace("CHAR(10)", "{CHAR10}");
                        commandText = commandText.Replace("CHAR", "GRAPHIC");
                        commandText = commandText.Replace("{CHAR10}", "CHAR(10)");

                        if (commandText.StartsWith("create table"))
                        {
                            if (commandText.Contains("MSSQL_QUERY"))
                            {
                                if (!commandText.Contains("mssql_query"))
                                {
                                    if (!commandText.Contains("MSSQL_QUERYX"))
                                    {
                                        commandText = commandText.Replace("mssql_queryx", "MSSQL_QUERY");
                                    }
                                }
                            }
                        }
                        break;
                    case DbType.ORACLE:
                        commandText = commandText.Replace("INT IDENTITY(1,1)", "INT AUTO_INCREMENT");
                        commandText = commandText.Replace("(1, 1)", "");
                        commandText = commandText.Replace("getdate()", "");
                        commandText = commandText.Replace("Default ''", "");
                        commandText = commandText.Replace("ON [PRIMARY]", "");
                        commandText = commandText.Replace("decimal", "FLOAT");
                        commandText = commandText.Replace("numeric", "FLOAT");
                        commandText = commandText.Replace("money", "FLOAT");
                        commandText = commandText.Replace("WITH (NOLOCK)", "");
                        commandText = commandText.Replace("nvarchar", "NVARCHAR2");
                        commandText = commandText.Replace("float", "FLOAT");
                        commandText = commandText.Replace("varchar", "VARCHAR2");
                        commandText = commandText.Replace("bit", "BOOLEAN");
                        // Brackets become double quotes, so [Order] turns into the quoted
                        // identifier "Order", which Oracle treats as case-sensitive.
                        commandText = commandText.Replace("[", "\"");
                        commandText = commandText.Replace("]", "\"");
                        commandText = commandText.Replace("''", "NULL");
                        commandText = commandText.Replace("XML", "CLOB");
                        commandText = commandText.Replace("datetime", "TIMESTAMP (4)");

                        break;
                    // Any other DbType keeps the text close to its source. An identity column also
                    // becomes the primary key: Id INT IDENTITY(1,1) becomes Id INT PRIMARY KEY
                    // IDENTITY(1,1) NOT NULL, and because the output is unspaced, the (1, 1) step
                    // below does not touch it again.
                    default:
                        commandText = commandText.Replace("INT IDENTITY(1,1)", "INT PRIMARY KEY IDENTITY(1,1) NOT NULL");
                        commandText = commandText.Replace("(1, 1)", "(1,1)");
                        commandText = commandText.Replace("getdate()", "current_timestamp");
                        commandText = commandText.Replace("Default ''", "Default NULL");
                        commandText = commandText.Replace("ON [PRIMARY]", "ON PRIMARY");
                        commandText = commandText.Replace("decimal", "decimal");
                        commandText = commandText.Replace("numeric", "decimal");
                        commandText = commandText.Replace("money", "decimal");
                        commandText = commandText.Replace("WITH (NOLOCK)", "WITH(NOLOCK)");
                        commandText = commandText.Replace("nvarchar", "nvarchar");
                        commandText = commandText.Replace("float", "real");
                        commandText = commandText.Replace("varchar", "VARCHAR");
                        commandText = commandText.Replace("bit", "bit");
                        commandText = commandText.Replace("[", "");
                        commandText = commandText.Replace("]", "");
                        commandText = commandText.Replace("''", "NULL");
                        commandText = commandText.Replace("XML", "TEXT");
                        commandText = commandText.Replace("datetime", "datetime2(4)");
                        break;
                }

                result = commandText;
            }
            catch (Exception ex)
            {
                // The exception goes to the shared handler and is not rethrown here, so result,
                // which still holds the input, is returned.
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>A string literal: '...' with '' or a backslash escaping a quote.</summary>
        private static readonly Regex StringLiteral = new Regex(@"'(?:[^'\\]|\\.|'')*'", RegexOptions.Compiled);

        /// <summary>
        /// The mapping is for the SQL text: the data in its string literals (a password, a name, a default '')
        /// is kept as written. Each literal is replaced by a numbered mark until the text is mapped.
        /// </summary>
        private static string MaskStringLiterals(string commandText, List<string> literals)
        {
            return StringLiteral.Replace(commandText, literal =>
            {
                literals.Add(literal.Value);
                return "\u0001" + (literals.Count - 1) + "\u0001";
            });
        }

        private static string UnmaskStringLiterals(string commandText, List<string> literals)
        {
            // Each mark's number is parsed back into an index, so the list must be the one filled
            // by MaskStringLiterals for this same text.
            return Regex.Replace(commandText, "\u0001(\\d+)\u0001", index => literals[int.Parse(index.Groups[1].Value)]);
        }

        /// <summary>
        /// A MySQL database has no schemas: a table of a SQL Server schema other than dbo ([Audit].[Log]) is the
        /// table Schema_Table of the same database ([Audit_Log]), also inside column names ([Audit].[Log].[Id]).
        /// A bracketed name is taken as schema-qualified where it has three parts or follows FROM, JOIN, INTO,
        /// UPDATE, DELETE or TABLE; its schema is then mapped throughout the statement.
        /// </summary>
        private static string MapSchemaQualifiedNames(string commandText)
        {
            // The set ignores case, so [audit] and [Audit] count as one schema, and dbo is removed
            // in any casing.
            var schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match name in Regex.Matches(commandText, @"\[(\w+)\]\.\[\w+\]\.\[\w+\]"))
            {
                schemas.Add(name.Groups[1].Value);
            }
            // Two-part names count only after these keywords, so an alias-qualified column such as
            // [t].[Id] in a select list is not taken as a schema.
            foreach (Match name in Regex.Matches(commandText, @"\b(?:FROM|JOIN|INTO|UPDATE|DELETE|TABLE)\s+\[(\w+)\]\.\[\w+\]", RegexOptions.IgnoreCase))
            {
                schemas.Add(name.Groups[1].Value);
            }
            // A dbo name keeps its brackets here; once they are stripped, MapTransactSqlToMySql
            // drops the dbo. prefix instead.
            schemas.Remove("dbo");

            foreach (string schema in schemas)
            {
                // Example: with schema Sales, [Sales].[Orders] becomes [Sales_Orders] wherever it
                // appears. The match ignores case, but the result uses the spelling under which
                // the schema was first found.
                commandText = Regex.Replace(commandText, @"\[" + Regex.Escape(schema) + @"\]\.\[(\w+)\]", "[" + schema + "_$1]", RegexOptions.IgnoreCase);
            }
            return commandText;
        }

        /// <summary>
        /// The T-SQL of the data access layer that MySQL (MariaDB) does not understand: lock hints, schema prefixes,
        /// date and null functions, SQL Server data types, identity columns and SELECT TOP.
        /// </summary>
        private static string MapTransactSqlToMySql(string commandText)
        {
            const RegexOptions ignoreCase = RegexOptions.IgnoreCase;

            // Removes a hint list made only of these hints, such as WITH (NOLOCK, ROWLOCK); a list
            // that has any other word in it stays.
            commandText = Regex.Replace(commandText, @"\bWITH\s*\(\s*(NOLOCK|READUNCOMMITTED|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK)(\s*,\s*(NOLOCK|READUNCOMMITTED|UPDLOCK|ROWLOCK|READPAST|HOLDLOCK))*\s*\)", "", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bdbo\.", "", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bGETUTCDATE\s*\(\s*\)", "UTC_TIMESTAMP()", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bGETDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bISNULL\s*\(", "IFNULL(", ignoreCase);
            // Drops a CONVERT to a varchar type whose argument is a plain name, keeping the name:
            // CONVERT(VARCHAR(20), o.Total, 120) becomes o.Total. An expression as argument leaves
            // the call as it is.
            commandText = Regex.Replace(commandText, @"\bCONVERT\s*\(\s*N?VARCHAR\s*(?:\(\s*(?:\d+|MAX)\s*\))?\s*,\s*([\w.]+)\s*(?:,\s*\d+\s*)?\)", "$1", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bNEWID\s*\(\s*\)", "UUID()", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bUNIQUEIDENTIFIER\b", "CHAR(36)", ignoreCase);
            // Earlier steps already uppercased varchar, but the ignore-case match also takes
            // NVARCHAR(MAX) and spaced forms such as VARCHAR ( MAX ).
            commandText = Regex.Replace(commandText, @"\bN?VARCHAR\s*\(\s*MAX\s*\)", "LONGTEXT", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bVARBINARY\s*\(\s*MAX\s*\)", "LONGBLOB", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bNTEXT\b", "LONGTEXT", ignoreCase);
            commandText = Regex.Replace(commandText, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INT AUTO_INCREMENT", ignoreCase);
            // IMAGE is rewritten only in CREATE or ALTER TABLE text, so a column or alias named
            // Image in a query stays.
            if (Regex.IsMatch(commandText, @"^\s*(CREATE|ALTER)\s+TABLE\b", ignoreCase))
            {
                commandText = Regex.Replace(commandText, @"\bIMAGE\b", "LONGBLOB", ignoreCase);
            }

            // Only a TOP at the very start of the statement matches, with or without parentheses.
            Match top = Regex.Match(commandText, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+", ignoreCase);
            if (top.Success)
            {
                // Trailing spaces and semicolons are trimmed first so LIMIT lands inside the
                // statement: SELECT TOP (10) * FROM T; becomes SELECT * FROM T LIMIT 10.
                commandText = "SELECT " + commandText.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }

            return commandText;
        }
    }
}
