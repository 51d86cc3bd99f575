/*
 * Tests the XmlElement extension getters and setters. These address child nodes by a slash path
 * and create missing ones on write. The tests set typed values, reparse the document and read the
 * values back. They also check defaults for malformed or missing values, loading text and files
 * that contain control characters XML 1.0 does not allow, and the null result of the generic
 * deserializer on bad input.
 */
using System;
using System.IO;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class XmlTests
    {
        [Fact]
        public void TypedNodesAndAttributesReadBackWhatWasSet()
        {
            var document = XmlOperations.CreateDocument("<Root/>");
            var root = document.DocumentElement;
            var id = Guid.NewGuid();
            // The 160 ms part means the date round trip must keep sub-second precision.
            var when = new DateTime(2024, 2, 29, 13, 14, 15, 160);

            root.SetIntNodeValue("Settings/Count", 42);
            root.SetLongNodeValue("Settings/Big", long.MaxValue);
            // 0.1 has no exact binary form, so exact equality after the text round trip shows the
            // double is written with enough digits.
            root.SetDoubleNodeValue("Ratio", 0.1);
            root.SetBoolNodeValue("Enabled", true);
            root.SetGuidNodeValue("Id", id);
            root.SetEnumNodeValue("Day", DayOfWeek.Friday);
            root.SetDateTimeNodeValue("When", when);
            root.SetAttributeValue("name", "first");
            // Setting an attribute twice replaces its value instead of adding a second attribute.
            root.SetAttributeValue("name", "second");
            root.SetGuidAttributeValue("id", id);
            root.SetDateTimeAttributeValue("at", when);
            // The OneZero representation writes false as "0", which GetBoolAttributeValue reads
            // back as false.
            root.SetBoolAttributeValue("flag", false, GalvoMex.ExtensionMethods.BooleanStringRepresentation.OneZero);

            // Reparsing OuterXml shows the values survive as text, not just in the live document.
            var copy = XmlOperations.CreateDocument(document.OuterXml).DocumentElement;
            Assert.Equal(42, copy.GetIntNodeValue("Settings/Count"));
            Assert.Equal(long.MaxValue, copy.GetLongNodeValue("Settings/Big"));
            Assert.Equal(0.1, copy.GetDoubleNodeValue("Ratio"));
            Assert.True(copy.GetBoolNodeValue("Enabled", false));
            Assert.Equal(id, copy.GetGuidNodeValue("Id"));
            Assert.Equal(DayOfWeek.Friday, copy.GetEnumNodeValue("Day", DayOfWeek.Monday));
            Assert.Equal(when, copy.GetDateTimeNodeValue("When"));
            Assert.Equal("second", copy.GetAttributeValue("name"));
            Assert.Equal(id, copy.GetGuidAttributeValue("id"));
            Assert.Equal(when, copy.GetDateTimeAttributeValue("at"));
            Assert.Equal("0", copy.GetAttributeValue("flag"));
            Assert.False(copy.GetBoolAttributeValue("flag", true));
        }

        [Fact]
        public void MissingOrMalformedValuesGiveTheDefault()
        {
            var root = XmlOperations.CreateDocument("<Root><Count>many</Count><Day>99</Day><When>soon</When></Root>").DocumentElement;

            // Text that is not a number gives the default -1 instead of throwing.
            Assert.Equal(-1, root.GetIntNodeValue("Count", -1));
            Assert.Equal(7, root.GetIntNodeValue("Absent", 7));
            // 99 names no DayOfWeek member, so strict mode returns the default.
            Assert.Equal(DayOfWeek.Monday, root.GetEnumNodeValue("Day", DayOfWeek.Monday, strict: true));
            // An unparsable date gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, root.GetDateTimeNodeValue("When"));
            Assert.Equal("dflt", root.GetAttributeValue("none", "dflt"));
            // An int default is not an enum type, and the call throws ArgumentException.
            Assert.Throws<ArgumentException>(() => root.GetEnumNodeValue("Day", 5));
        }

        [Fact]
        public void InvalidCharactersAreRepairedWhenTheDocumentIsLoaded()
        {
            Assert.True(XmlOperations.TryCreateDocument("<Root>bell\u0007 and tab\u000B</Root>", out XmlDocument document));
            Assert.Equal("bell\u0007 and tab\u000B", document.DocumentElement.InnerText);

            var file = Path.GetTempFileName();
            try
            {
                // The bad character sits on the second line of a file.
                File.WriteAllText(file, "<Root>\n<A>x\u0001y</A>\n</Root>");
                Assert.True(XmlOperations.TryLoadFromFile(file, out document));
                Assert.Equal("x\u0001y", document.DocumentElement.GetNodeValue("A"));
            }
            finally { File.Delete(file); }

            // Called after the file was deleted: the Result fails with a message containing "does
            // not exist".
            Result missing = XmlOperations.TryLoadFromFile(file, out document);
            Assert.False(missing);
            Assert.Contains("does not exist", missing.Error);
            // Structurally broken XML still fails to load.
            Assert.False(XmlOperations.TryCreateDocument("<Root>", out document));
        }

        [Fact]
        public void InvalidCharactersPastTheFirstLineAreRepairedWhateverTheLineBreaks()
        {
            // Lines are separated by bare carriage returns here, not the newlines used in the file
            // test.
            Assert.True(XmlOperations.TryCreateDocument("<Root>\r<A>x\u0001y</A>\r</Root>", out XmlDocument document));
            Assert.Equal("x\u0001y", document.DocumentElement.GetNodeValue("A"));
        }

        public class Package
        {
            public string Name { get; set; }
            public int Version { get; set; }
        }

        [Fact]
        public void GenericXmlDeserializerReadsSerializedObjectsAndNullOnBadXml()
        {
            // Element names match Package's public properties.
            var package = GenericXmlDeserializer.FromXml<Package>("<Package><Name>Connector</Name><Version>3</Version></Package>");
            Assert.Equal("Connector", package.Name);
            Assert.Equal(3, package.Version);
            // A root element with another name and text that is not XML both give null instead of
            // an exception.
            Assert.Null(GenericXmlDeserializer.FromXml<Package>("<Other/>"));
            Assert.Null(GenericXmlDeserializer.FromXml<Package>("not xml"));
        }
    }
}
