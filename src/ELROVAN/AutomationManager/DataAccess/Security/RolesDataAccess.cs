/*
 * Looks up security roles stored in the prefixed PersistedSetting table, where each row's Name is
 * a tab-delimited key and its Value holds the data. TryGetSecurityRoleIds builds a key from the
 * lowercased identity followed by two tabs. It then collects a role id from the start of each
 * matching Value, skipping values that ExtractRoleId cannot split. TryGetSecurityRole reads one
 * Value as UTF-16 XML and wraps its root element in a SecurityRoleEntity. Both methods report
 * through Result objects, pass exceptions to ExceptionHandler, and close the reader in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using ELROVAN.AutomationManager.Entities.Security;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using DbType = ELROVAN.DataAccess.DbType;

namespace ELROVAN.AutomationManager.DataAccess.Security
{
    public static class RolesDataAccess
    {
        /// <summary>
        /// Separator used both to build the Name keys and to split a role id off the front of a
        /// Value.
        /// </summary>
        private const char TAB = '\t';

        public static Result TryGetSecurityRoleIds(IDbClient dbClient, string identity, out List<Guid> securityRoleIds)
        {
            string identityValue;
            Result result;
            IDataReader reader = null;
            List<Guid> securityRoleIdsToReturn = null;
            // The out list stays null unless the query succeeds.
            securityRoleIds = securityRoleIdsToReturn;

            try
            {
                string commandText = "SELECT\r\n                    setting.Value\r\n                FROM\r\n                    $PREFIX$PersistedSetting AS setting\r\n                WHERE\r\n                    setting.Name = @name";

                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.CommandType = CommandType.Text;

                    // Argument {1} is the identity and {0} the tab, so identity "Admin" becomes
                    // "admin" followed by two tab characters.
                    identityValue = string.Format("{1}{0}{0}",
                        TAB, identity.ToLowerInvariant());

                    if (dbClient.Type == DbType.MYSQL)
                    {
                        // For MySQL, each doubled backslash in the key is collapsed to one before
                        // binding, so "a\\\\b" is sent as "a\\b"; other database types get the key
                        // unchanged.
                        identityValue = identityValue.Replace("\\\\", "\\");
                    }

                    cmd.AddParameterWithValue("name", identityValue);

                    result = dbClient.TryExecuteReader(cmd, out reader, true);

                    if (result)
                    {
                        securityRoleIds = new List<Guid>();

                        while (reader.Read())
                        {
                            Guid? securityRoleId = ExtractRoleId(reader.GetString("Value"));

                            // Rows whose Value has no tab, or starts with one, are skipped, so the
                            // count can be lower than the number of rows read.
                            if (securityRoleId == null)
                            {
                                continue;
                            }

                            securityRoleIds.Add(securityRoleId.Value);
                        }

                        reader.Close();

                        result = new DataOKResult(securityRoleIds.Count);
                    }
                }
            }
            catch (Exception e)
            {
                // If reading throws part-way, securityRoleIds may already hold a partly filled
                // list.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public static Result TryGetSecurityRole(IDbClient dbClient, Guid roleId, out SecurityRoleEntity securityRole)
        {
            Result result;
            IDataReader reader = null;
            SecurityRoleEntity securityRoleToReturn = null;
            securityRole = securityRoleToReturn;

            try
            {
                string commandText = "SELECT\r\n                    role.Value\r\n                FROM\r\n                    $PREFIX$PersistedSetting AS role\r\n                WHERE\r\n                    role.Name = @name";

                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.CommandType = CommandType.Text;
                    // The key bound to @name here is two tab characters with nothing before them.
                    var name = string.Format("{0}{0}", TAB);

                    cmd.AddParameterWithValue("name", name);
                    cmd.AddParameterWithValue("roleId", roleId);

                    result = dbClient.TryExecuteReader(cmd, out reader, true);

                    if (result)
                    {
                        // Only the first row is used. With no row, securityRole stays null and
                        // result keeps the value from TryExecuteReader.
                        if (reader.Read())
                        {
                            // When the text does not yield a document, the result becomes
                            // DataOKResult(0) and securityRole stays null.
                            var securityRoleXml = XmlOperations.CreateDocument(reader.GetString("Value"), XmlEncodingType.UTF_16);

                            if (securityRoleXml != null)
                            {
                                securityRole = new SecurityRoleEntity(roleId, securityRoleXml.DocumentElement);
                                result = new DataOKResult(1);
                            }
                            else
                            {
                                result = new DataOKResult(0);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Returns the id written before the first tab of a stored Value, or null when there is no
        /// text before a tab.
        /// </summary>
        private static Guid? ExtractRoleId(string roleValue)
        {
            var roleIdPosition =
                roleValue.IndexOf(TAB.ToString(CultureInfo.InvariantCulture), 0, StringComparison.Ordinal);

            // IndexOf gives -1 when there is no tab and 0 when the value starts with one; both
            // return null. For "X\tY" the position is 1, so "X" is converted.
            if (roleIdPosition <= 0)
            {
                return null;
            }

            // Everything after the first tab is ignored. The text before it is converted with
            // ToGuid.
            return roleValue.Substring(0, roleIdPosition).ToGuid();
        }
    }
}
