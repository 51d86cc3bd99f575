/*
 * Tests the round trip of a signed tasklet. The tasklet is saved to the test database, found again
 * in the loaded catalogue, exported and signed, written as a .tsk file, and read back by
 * `TaskletImporter` with its signer, entity fields and encoded data intact. A second test shows
 * that a tasklet whose publisher certificate has left the store can neither be edited nor
 * exported.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.Security;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Tools
{
    public class TaskletExportTests
    {
        [Fact]
        public void CatalogueTaskletIsExportedSignedToTskFileAndReadBack()
        {
            // A unique temp path keeps parallel runs from sharing the .tsk file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tsk");
            using (var db = new TestDatabase())
            using (var signing = new TestCertificate("Tasklet signing test"))
            {
                var original = TestTasklets.New("Restart", SigningCertificate(signing));
                IDbClient client = null;
                // The pooled client is returned in `finally`, so a failed assertion does not keep
                // it out of the pool.
                Assert.True(ClientPool.TryGetClient(out client));
                try
                {
                    Result result = new Tasklets { original }.TrySaveTasklets(client);
                    Assert.True(result, result.Error);
                    var catalogue = new Tasklets();
                    result = catalogue.TryFillTasklets(client);
                    Assert.True(result, result.Error);

                    // The catalogue is searched by the saved tasklet's identifier, and `Single`
                    // fails unless exactly one loaded tasklet matches.
                    Tasklet tasklet = catalogue.Single(t => t.Entity.Identifier == original.Entity.Identifier);
                    TestTasklets.WriteTskFile(file, SigningCertificate(signing), tasklet.Export(SigningCertificate(signing)));
                }
                finally
                {
                    ClientPool.ReturnClient(ref client);
                }

                Assert.True(TaskletImporter.Import(file, out var imported, out var fileSigner));
                Tasklet readBack = Assert.Single(imported);
                // Both the signer of the .tsk file and the certificate in the tasklet's own
                // `KeyInfo` must be the test certificate.
                Assert.Equal(signing.Certificate.Thumbprint, ((X509Certificate2)fileSigner.Certificates[0]).Thumbprint);
                Assert.Equal(signing.Certificate.Thumbprint, ((X509Certificate2)readBack.TaskletContent.KeyInfoX509.Certificates[0]).Thumbprint);
                Assert.Equal(new object[] { "Restart", "Service", 3 }, new object[] { readBack.Entity.Name, readBack.Entity.ActionInfo.Subject, readBack.Entity.Version.Version });
                Assert.Equal(original.TaskletContent.EncodedTaskData, readBack.TaskletContent.EncodedTaskData);
                // Editing is allowed here because the signing certificate is still in the store
                // inside the `using`.
                Assert.True(readBack.EditAllowed());
            }
            File.Delete(file);
        }

        [Fact]
        public void TaskletSignedByAnotherPublisherIsNeitherEditedNorExported()
        {
            XmlDocument exported;
            // The `using` ends right after the export, so the publisher's certificate and key are
            // removed from the store before the tasklet is parsed.
            using (var publisher = new TestCertificate("Another publisher"))
                exported = TestTasklets.New("Stop", SigningCertificate(publisher)).Export(SigningCertificate(publisher));

            Tasklet received = Tasklet.FromXml(exported);

            Assert.NotNull(received.TaskletContent.KeyInfoX509);
            Assert.False(received.EditAllowed());
            // `Export` without a certificate returns null for this tasklet.
            Assert.Null(received.Export());
        }

        private static X509Certificate2 SigningCertificate(TestCertificate certificate) => TestTasklets.Signer(certificate);
    }
}
