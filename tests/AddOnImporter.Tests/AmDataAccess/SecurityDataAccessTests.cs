/*
 * Seeds roles, management logins and trusts into one AmDb test database with raw SQL, then checks
 * what the security and trust data-access classes make of them, one table at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.DataAccess.Trusts;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Entities.Trusts;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    public class SecurityDataAccessTests
    {
        [Fact]
        public void RolesLoginsAndTrustsAreRead()
        {
            using (var db = new AmDb())
            {
                // the roles of a login: rows named "login<TAB><TAB>", valued "roleId<TAB>..."
                Guid admins = Guid.NewGuid(), operators = Guid.NewGuid();
                // SQL string escapes turn the doubled backslash into one backslash and \t into a
                // tab. The upper-case lookup below still finds the first row, but not the row with
                // x after the tabs or the other login's row, which leaves one role id taken from
                // the text before the tab.
                db.Execute($"INSERT INTO PersistedSetting VALUES ('corp\\\\admin\\t\\t', '{admins}\\tAdmins'), ('corp\\\\admin\\t\\tx', '{operators}\\tOps'), ('other\\t\\t', '{operators}\\tOps')");
                AmDb.Ok(RolesDataAccess.TryGetSecurityRoleIds(db.Client, @"CORP\admin", out List<Guid> roles));
                Assert.Equal(admins, Assert.Single(roles));

                // Windows logins: known and enabled, known and disabled (no flag), unknown
                db.Execute("INSERT INTO managementaccess (login, password, type, flagfield) VALUES ('corp.admin', '', 0, 1), ('corp.guest', '', 0, 0)");
                // Each login yields the pair (authenticated, authorized): flag 1 gives both, flag
                // 0 gives only the first, and a login with no row gives neither.
                Assert.Equal(new[] { (true, true), (true, false), (false, false) }, new[] { "corp.admin", "corp.guest", "corp.nobody" }.Select(login =>
                {
                    var request = new AuthenticationEntity { AuthenticationType = AuthorizationEntity.AuthenticationTypes.Windows, WindowsUser = new WindowsAccount(login, WindowsAccountType.Domain) };
                    AmDb.Ok(LoginsDataAccess.TryGetAccountAccess(db.Client, request, new PasswordAge(null), out LoginsDataAccess access));
                    return (access.IsAuthenticated, access.IsAuthorized);
                }));
                db.Execute("INSERT INTO managementaccess (login, password, type, flagfield) VALUES ('user', 'hash', -1, 2)");   // locked
                AmDb.Ok(LoginsDataAccess.TryCheckHasEnabledLogins(db.Client, out bool enabledLogins));
                // With the Windows logins and the locked row in the table, this check reports
                // false; the roles check below also reports false despite the PersistedSetting
                // rows.
                Assert.False(enabledLogins);
                AmDb.Ok(LoginsDataAccess.TryCheckHasSecurityRoles(db.Client, out bool securityRoles));
                Assert.False(securityRoles);

                // trusts
                Guid agent = Guid.NewGuid(), team = Guid.NewGuid();
                // The two trusts run in opposite directions: agent trusts team with flag 1, and
                // team trusts agent with flag 0. The agent's row reads as trusted, and the count
                // includes both rows.
                db.Execute($"INSERT INTO tblTrusts VALUES ('{Guid.NewGuid()}', '{agent}', 1, '{team}', 3, 1), ('{Guid.NewGuid()}', '{team}', 3, '{agent}', 1, 0)");
                AmDb.Ok(TrustDataAccess.TryLoad(db.Client, out List<TrustEntity> trusts));
                TrustEntity trust = trusts.Single(t => t.Truster == agent);
                Assert.Equal(new object[] { TrustType.Agent, team, TrustType.Team, true }, new object[] { trust.TrusterType, trust.Trustee, trust.TrusteeType, trust.IsTrusted });
                AmDb.Ok(TrustDataAccess.TryGetTrustsRecordCount(db.Client, out int count));
                Assert.Equal(2, count);
            }
        }
    }
}
