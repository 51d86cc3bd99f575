/*
 * Tests how database users are authenticated and what rights their roles grant. Login writes a
 * managementaccess row holding the hashed password and a flag field, and Role writes two
 * PersistedSetting rows that link the login to role XML. Request builds what a console sends, with
 * the password encrypted under the AES key that the constructor puts on the EncryptionKeyProvider
 * singleton. xUnit builds a new class instance for each test, so that key is set again before
 * every test.
 */
using System;
using System.Security.Principal;
using System.Text;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Workflows.Security;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>
    /// Database (Wisdom) users: logins in managementaccess, their security roles in PersistedSetting. The Windows-user
    /// path asks the operating system for the user's SIDs and groups (Netapi32) and needs a Windows host.
    /// </summary>
    public class SecurityTests
    {
        /// <summary>
        /// A role that gives read on modules, write on agents and deny on logins; the first test
        /// checks each of the three nodes.
        /// </summary>
        private const string RoleXml = "<role><rights><MODULES>read</MODULES><AGENTS>write</AGENTS><LOGINS>deny</LOGINS></rights></role>";

        private static void Login(string login, string password, long flags = 1)
        {
            // The row stores the ELROVANHash result, not the password itself.
            Assert.True(ELROVANHash.Hash(password, out string hash));
            Rows.Execute("INSERT INTO managementaccess (login, password, type, flagfield, seclastaccess) VALUES (@login, @password, 0, @flags, UTC_TIMESTAMP())",
                "@login", login, "@password", hash, "@flags", flags);
        }

        private static void Role(string login, string roleXml)
        {
            Guid roleId = Guid.NewGuid();
            // The first row's Name is the login followed by two tabs, and its Value is a new role
            // id and the login joined by a tab; the second row, named two tabs, holds the role
            // XML.
            Rows.Execute("INSERT INTO PersistedSetting (Name, Value) VALUES (@name, @value)", "@name", login + "\t\t", "@value", roleId + "\t" + login);
            Rows.Execute("INSERT INTO PersistedSetting (Name, Value) VALUES (@name, @value)", "@name", "\t\t", "@value", roleXml);
        }

        /// <summary>The password as a console sends it: encrypted with the datastore's AES key.</summary>
        private static AuthenticationEntity Request(string login, string password)
        {
            // Encrypted with the same singleton key that the constructor set, so SecurityManager
            // can decrypt it.
            Assert.True(new CryptoManager().Encrypt(password.ToSecureString(), new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey), out string encrypted));
            return new AuthenticationEntity { AuthenticationType = AuthorizationEntity.AuthenticationTypes.Wisdom, WisdomUser = login, WisdomPasswordEncrypted = encrypted };
        }

        public SecurityTests()
        {
            // 32 bytes form an AES-256 key, and the fixed seed gives the same key on every run.
            var key = new byte[32];
            new Random(9).NextBytes(key);
            Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey = key;
        }

        [Fact]
        public void DatabaseUserAuthenticatesAndGetsTheRightsOfItsRole()
        {
            using (new TestDatabase())
            {
                Login("operator", "Secret-1");
                Role("operator", RoleXml);

                // The call itself succeeds, and the password match is reported in the out flag.
                Result result = SecurityManager.TryAuthenticate(Request("operator", "Secret-1"), null, out bool authenticated);
                Assert.True(result, result.Error);
                Assert.True(authenticated);

                result = SecurityManager.TryGetAccessInfo(Request("operator", "Secret-1"), null, out AccessInfo access);
                Assert.True(result, result.Error);
                // With a role in place, access is limited to the role's rights and not full.
                Assert.False(access.FullAccess);
                Assert.Equal(AccessType.Read, access.GetNodeAccess(AccessNodeType.Modules));
                Assert.Equal(AccessType.Write, access.GetNodeAccess(AccessNodeType.Agents));
                Assert.Equal(AccessType.Deny, access.GetNodeAccess(AccessNodeType.Logins));
            }
        }

        [Theory]
        [InlineData("operator", "wrong", 1)]
        [InlineData("nobody", "Secret-1", 1)]
        [InlineData("operator", "Secret-1", 1 | 4)] // the password must be changed first
        public void WrongPasswordUnknownUserOrBlockedLoginIsNotAuthenticated(string login, string password, long flags)
        {
            using (new TestDatabase())
            {
                // The stored login is always "operator"; the cases vary the requested login, the
                // password or the flags.
                Login("operator", "Secret-1", flags);

                Result result = SecurityManager.TryAuthenticate(Request(login, password), null, out bool authenticated);
                Assert.True(result, result.Error);
                Assert.False(authenticated);

                // A request that fails authentication still succeeds as a call, but it gets no
                // access info (null).
                Assert.True(SecurityManager.TryGetAccessInfo(Request(login, password), null, out AccessInfo access));
                Assert.Null(access);
            }
        }

        [Fact]
        public void DatabaseUserWithADotInItsNameIsCheckedByItsPassword()
        {
            using (new TestDatabase())
            {
                // A login with a dot in it is still checked against its stored hash: the right
                // password passes and a wrong one fails.
                Login("j.doe", "Secret-1");

                Assert.True(SecurityManager.TryAuthenticate(Request("j.doe", "Secret-1"), null, out bool authenticated));
                Assert.True(authenticated);
                Assert.True(SecurityManager.TryAuthenticate(Request("j.doe", "wrong"), null, out authenticated));
                Assert.False(authenticated);
            }
        }

        [Fact]
        public void WithoutLoginsEveryoneHasFullAccess()
        {
            using (new TestDatabase())
            {
                // When managementaccess is empty, any request gets full access, including write on
                // Logins.
                Result result = SecurityManager.TryGetAccessInfo(Request("anyone", "x"), null, out AccessInfo access);
                Assert.True(result, result.Error);
                Assert.True(access.FullAccess);
                Assert.Equal(AccessType.Write, access.GetNodeAccess(AccessNodeType.Logins));
            }
        }

        [Fact]
        public void CustomPrincipalLoadsTheAccessOfItsIdentityOnce()
        {
            using (new TestDatabase())
            {
                Login("operator", "Secret-1");
                Role("operator", RoleXml);
                // The principal carries only the identity name, which matches the login written
                // above.
                var principal = new CustomPrincipal(new GenericIdentity("operator"), null);

                Result result = principal.TryGetAccessInfo(out IAccessInfo access);
                Assert.True(result, result.Error);
                Assert.Equal(AccessType.Read, access.GetNodeAccess(AccessNodeType.Modules));

                // The settings are deleted, yet the second call returns the very same object, so
                // the access is held by the principal after the first load.
                Rows.Execute("DELETE FROM PersistedSetting");
                Assert.True(principal.TryGetAccessInfo(out IAccessInfo again));
                Assert.Same(access, again);
                Assert.False(principal.IsInRole("anything"));
            }
        }
    }
}
