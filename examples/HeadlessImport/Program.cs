using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AddOnImporter;

namespace HeadlessImportExample
{
    /// <summary>
    /// A host's headless import: HeadlessImport.exe PACKAGE SERVER DATABASE USER PASSWORD imports the connector's
    /// tasklets into that MySQL (MariaDB) database through the installer's AlternativeEntryPoint.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var import = new AlternativeEntryPoint
            {
                PackagePath = args[0],
                DbServer = args[1],
                DbName = args[2],
                DbUsername = args[3],
                DbPassword = Protect(args[4]),
                DbType = (int)ELROVAN.DataAccess.DbType.MYSQL
            };
            import.StartImportTasklets();
            string shown = string.Empty;
            while (import.ProgressStatus == 1) // busy; 2 is done, 3 failed
            {
                if (import.ProgressMessage != shown)
                    Console.WriteLine("{0}% {1}", import.ProgressPercentage, shown = import.ProgressMessage);
                Thread.Sleep(100);
            }
            Console.WriteLine("{0}: {1}", import.ProgressStatus == 2 ? "Done" : "Failed", import.ProgressMessage);
            return import.ProgressStatus == 2 ? 0 : 1;
        }

        /// <summary>The password as the entry point reads it: DPAPI (current user), entropy the reversed SHA-256 of the salt.</summary>
        private static string Protect(string password)
        {
            byte[] entropy = new SHA256CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes("PASSWORD_SALT_PLACEHOLDER"));
            Array.Reverse(entropy);
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(password), entropy, DataProtectionScope.CurrentUser));
        }
    }
}
