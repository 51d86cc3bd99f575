using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.ZLib;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using Xunit;

namespace AddOnImporter.Tests.Tools
{
    /// <summary>Tasklets and .tsk files made with the project's own entity, encoder and export.</summary>
    internal static class TestTasklets
    {
        /// <summary>A tasklet as the designer makes one: its settings compressed, encrypted, encoded and signed.</summary>
        public static Tasklet New(string name, X509Certificate2 signer)
        {
            var entity = new TaskletEntity { Identifier = Guid.NewGuid(), Name = name, Description = "Test tasklet", Enabled = true, Flags = TaskFlags.Tasklet };
            entity.ActionInfo.Subject = "Service";
            entity.ActionInfo.Verb = name;
            entity.ActionInfo.Category = "Tests";
            entity.Version.Version = 3;
            entity.Settings = XmlOperations.CreateDocument("<TaskletContent/>");
            byte[] taskData = Encoding.Unicode.GetBytes("<TaskSettings><Service>spooler</Service></TaskSettings>").Compress().EncryptAes();
            Assert.True(TaskletEncoder.EncodeContent(taskData, signer, out byte[] content));
            entity.EncodedContent = content;
            return Tasklet.FromEntity(entity);
        }

        /// <summary>The certificate with its private key, as the program finds it in the store.</summary>
        public static X509Certificate2 Signer(TestCertificate certificate)
        {
            Assert.True(GalvoMex.Security.X509CertificateHelper.Instance.TryGetCertificateWithPrivateKey(null, certificate.Certificate.Thumbprint, out X509Certificate2 withKey));
            return withKey;
        }

        /// <summary>Writes tasklets exported with <see cref="Tasklet.Export"/> to a .tsk file as TaskletImporter reads one: an encoded list of tasks.</summary>
        public static void WriteTskFile(string path, X509Certificate2 certificate, params XmlDocument[] exported)
        {
            string tasks = string.Concat(exported.Select(doc => "<Task><![CDATA[" + Convert.ToBase64String(Encoding.Unicode.GetBytes(doc.OuterXml)) + "]]></Task>"));
            Assert.True(TaskletEncoder.EncodeContent(Encoding.ASCII.GetBytes("<Tasklets><Tasks>" + tasks + "</Tasks></Tasklets>"), certificate, out byte[] fileContent));
            File.WriteAllBytes(path, fileContent);
        }
    }
}
