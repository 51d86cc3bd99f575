/*
 * Builds XmlDocument instances from strings, files and streams, and adds XmlNode extension methods
 * that read, create, overwrite and remove child elements and attributes as typed values. Parsing
 * from a string or a file goes through TryCreateDocument. When the parser throws an XmlException,
 * the reported line and position go to a repair loop that escapes the offending character and
 * parses again, until the text loads or the error stops moving. Every typed getter reads through
 * GetNodeValue or GetAttributeValue and falls back to a caller-supplied default when the item is
 * missing or unparsable. The Create methods add a new element or attribute without looking for an
 * existing one, while the Set methods reuse one that is already there. Most helpers pass
 * exceptions to ExceptionHandler and return null, false or the default instead of throwing.
 */
namespace GalvoMex
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;

    public static partial class XmlOperations
    {
        #region Public Methods

        /// <summary>
        /// Shorthand for the string overload with whitespace not preserved; a malformed string
        /// still goes through the same repair path.
        /// </summary>
        public static Result TryCreateDocument(string xml, out XmlDocument document)
        {
            return TryCreateDocument(xml, false, out document);
        }

        /// <summary>
        /// Parses xml into a new document. The text is first tried as given; on an XmlException the
        /// parser's line and position go to TryFixAndCreateDocument, and its Result is what this
        /// method returns. Any other exception leaves document null and returns a FailedResult
        /// carrying that exception.
        /// </summary>
        public static Result TryCreateDocument(string xml, bool preserveWhitespace, out XmlDocument document)
        {
            try
            {
                // Only builds the empty document with its whitespace setting; the text itself is
                // loaded below.
                Result result = TryCreateDocument(preserveWhitespace, out document);

                // XmlReader.IsName is false for any text containing markup, spaces or other
                // characters not allowed in a name, so only a bare name is wrapped; a null or
                // empty string is passed to LoadXml unchanged and fails there.
                if (result)
                {
                    // a name alone is the root element of an empty document (CreateDocument("Tasks", ...))
                    document.LoadXml(!string.IsNullOrEmpty(xml) && XmlReader.IsName(xml) ? "<" + xml + " />" : xml);
                    // Set only after LoadXml returns, so a parse exception never leaves an OK
                    // result behind.
                    result = Result.OKResult;
                }

                return result;
            }
            catch (XmlException xmlException)
            {
                // The repair starts again from the original string, not from the partly loaded
                // document. It rejects zero or negative positions before touching the text.
                return TryFixAndCreateDocument(xml, preserveWhitespace, xmlException.LineNumber, xmlException.LinePosition, out document);
            }
            catch (Exception exception)
            {
                // The document built before the failure is dropped, so on this path a failure
                // always comes with a null document.
                document = null;

                return new FailedResult(exception);
            }
        }

        public static Result TryCreateDocument(string xml, XmlEncodingType encodingType, out XmlDocument document)
        {
            return TryCreateDocument(xml, encodingType, false, out document);
        }

        /// <summary>
        /// Same parse and repair as the string overload; SetEncoding is applied only when the
        /// document loaded, and on failure the encoding step is skipped.
        /// </summary>
        public static Result TryCreateDocument(string xml, XmlEncodingType encodingType, bool preserveWhitespace, out XmlDocument document)
        {
            Result result = TryCreateDocument(xml, preserveWhitespace, out document);

            if (result)
                SetEncoding(document, encodingType);

            return result;
        }

        /// <summary>
        /// Discards the Result: a string that could neither be loaded nor repaired comes back as
        /// null. Callers that need the reason should use TryCreateDocument.
        /// </summary>
        public static XmlDocument CreateDocument(string xml)
        {
            TryCreateDocument(xml, out XmlDocument document);

            return document;
        }

        public static XmlDocument CreateDocument(string xml, XmlEncodingType encodingType)
        {
            TryCreateDocument(xml, encodingType, out XmlDocument document);
            return document;
        }

        public static XmlDocument CreateDocument(string xml, bool preserveWhitespace)
        {
            TryCreateDocument(xml, preserveWhitespace, out XmlDocument document);
            return document;
        }

        public static XmlDocument CreateDocument(string xml, XmlEncodingType encodingType, bool preserveWhitespace)
        {
            TryCreateDocument(xml, encodingType, preserveWhitespace, out XmlDocument document);
            return document;
        }

        public static Result TryLoadFromFile(string filePath, out XmlDocument document)
        {
            return TryLoadFromFile(filePath, false, out document);
        }

        /// <summary>
        /// Loads filePath into a new document. A missing file is reported as a FailedResult rather
        /// than an exception. A parse error makes the method read the file again line by line and
        /// run the same repair loop used for strings.
        /// </summary>
        public static Result TryLoadFromFile(string filePath, bool preserveWhitespace, out XmlDocument document)
        {
            document = null;

            Result result;

            try
            {
                // Checking up front gives a message naming the path instead of the exception that
                // Load would raise for a missing file.
                if (FileOperations.FileExists(filePath))
                {
                    XmlDocument tempDocument;

                    // The document stays in tempDocument until Load returns, so the out parameter
                    // is null on every failure that ends in this method.
                    result = TryCreateDocument(preserveWhitespace, out tempDocument);

                    if (result)
                    {
                        tempDocument.Load(filePath);
                        document = tempDocument;
                        result = Result.OKResult;
                    }
                }
                else
                    result = new FailedResult(StringResources.FileDoesNotExist(filePath));
            }
            catch (XmlException xmlException)
            {
                // The repair reads the file from disk again; nothing from the partly loaded
                // document is reused.
                return TryFixAndCreateDocumentFromFile(filePath, preserveWhitespace, xmlException.LineNumber, xmlException.LinePosition, out document);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
            }

            return result;
        }

        public static XmlDocument CreateDocumentFromFile(string filePath)
        {
            return CreateDocumentFromFile(filePath, false);
        }

        /// <summary>
        /// Discards the Result; a missing, unreadable or unrepairable file gives null.
        /// </summary>
        public static XmlDocument CreateDocumentFromFile(string filePath, bool preserveWhitespace)
        {
            TryLoadFromFile(filePath, preserveWhitespace, out XmlDocument document);
            return document;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the parser's position and splits the string into lines for the line-array
        /// overload. Both values are 1-based; zero or negative ones return a FailedResult wrapping
        /// an ArgumentException, and no parsing is attempted.
        /// </summary>
        private static Result TryFixAndCreateDocument(string xml, bool preserveWhitespace, int lineNumber, int linePosition, out XmlDocument document)
        {
            document = null;

            if (lineNumber <= 0)
                return new FailedResult(new ArgumentException("The line number must be positive. Failed to attempt to fix the xml.", nameof(lineNumber)));
            
            if (linePosition <= 0)
                return new FailedResult(new ArgumentException("The line position must be positive. Failed to attempt to fix the xml.", nameof(linePosition)));
            
            try
            {
                // The two-character CRLF separator comes first in the array so that a Windows line
                // break counts as one split. Split twice, it would insert an empty line and shift
                // every later index away from the parser's line numbers.
                return TryFixAndCreateDocument(xml.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None), preserveWhitespace, lineNumber, linePosition, out document);
            }
            catch (Exception exception)
            {
                return new FailedResult(exception);
            }
        }

        /// <summary>
        /// File counterpart of the string repair: same position checks, then File.ReadAllLines
        /// supplies the lines. Because the existence check runs again here, a file removed since
        /// the failed load gives the same not-found message as TryLoadFromFile.
        /// </summary>
        private static Result TryFixAndCreateDocumentFromFile(string filePath, bool preserveWhitespace, int lineNumber, int linePosition, out XmlDocument document)
        {
            document = null;

            if (lineNumber <= 0)
                return new FailedResult(new ArgumentException("The line number must be positive. Failed to attempt to fix the xml.", nameof(lineNumber)));
            
            if (linePosition <= 0)
                return new FailedResult(new ArgumentException("The line position must be positive. Failed to attempt to fix the xml.", nameof(linePosition)));
            
            try
            {
                if (FileOperations.FileExists(filePath))
                    return TryFixAndCreateDocument(File.ReadAllLines(filePath), preserveWhitespace, lineNumber, linePosition, out document);
                else
                    return new FailedResult(StringResources.FileDoesNotExist(filePath));
            }
            catch (Exception exception)
            {
                return new FailedResult(exception);
            }
        }

        private static Result TryFixAndCreateDocument(string[] xmlLines, bool preserveWhitespace, int lineNumber, int linePosition, out XmlDocument document)
        {
            Result result = default;
            string replacementString = default;
            XmlDocument fixedDocument;

            document = null;

            try
            {
                bool repeat;

                do
                {
                    repeat = false;

                    try
                    {
                        // Checked again on every pass because later positions come from fresh
                        // XmlExceptions, which the callers never validated.
                        if (lineNumber <= 0)
                            return new FailedResult("The line number must be positive.");

                        if (linePosition <= 0)
                            return new FailedResult("The line position must be positive.");

                        // These two bounds checks turn a position beyond the text into a
                        // FailedResult instead of an index exception.
                        if (xmlLines.Length >= lineNumber)
                        {
                            if (xmlLines[lineNumber - 1].Length >= linePosition)
                            {
                                // The parser's positions are 1-based, so one is subtracted to get
                                // the string index.
                                char invalidCharacter = xmlLines[lineNumber - 1][linePosition - 1];

                                // A text node's OuterXml is the character as it would be written
                                // in element content, so markup characters are escaped: '<'
                                // becomes '&lt;' and '&' becomes '&amp;'. A character with no
                                // escape comes back unchanged; the retry then fails where it did
                                // before and the loop ends.
                                replacementString = new XmlDocument().CreateTextNode(invalidCharacter.ToString(CultureInfo.InvariantCulture)).OuterXml;

                                ELROVANDiagnostics.TraceWarning("Replacing character '{0}' with '{1}' to fix the xml.", invalidCharacter, replacementString);

                                // Replaces exactly one character: the text before the index, the
                                // escaped form, then everything after the index. The line grows by
                                // the length the escape adds, and later positions already account
                                // for that because they are reported on the changed text.
                                xmlLines[lineNumber - 1] = string.Format("{0}{1}{2}", xmlLines[lineNumber - 1].Substring(0, linePosition - 1), replacementString, xmlLines[lineNumber - 1].Substring(linePosition));

                                result = TryCreateDocument(preserveWhitespace, out fixedDocument);

                                if (result)
                                {
                                    // Lines are joined again with Environment.NewLine, so the
                                    // repaired document's line endings follow the platform, not
                                    // the source. Line numbering is kept, which the next pass
                                    // relies on.
                                    fixedDocument.LoadXml(string.Join(Environment.NewLine, xmlLines));
                                    document = fixedDocument;
                                    result = Result.OKResult;
                                }
                            }
                            else
                                result = new FailedResult("The line position is invalid.");
                        }
                        else
                            result = new FailedResult("The line number was not found.");
                    }
                    catch (XmlException xmlException)
                    {
                        result = new FailedResult(xmlException);

                        // No progress: escaping did not move the error, and another pass would
                        // retry the same character forever. The FailedResult built from this
                        // exception is what the caller receives.
                        if (xmlException.LinePosition == linePosition && xmlException.LineNumber == lineNumber)
                            break;

                        // Otherwise the new error location becomes the next character to escape.
                        // Earlier replacements stay in the lines, so each pass builds on the ones
                        // before it.
                        lineNumber = xmlException.LineNumber;
                        linePosition = xmlException.LinePosition;
                        repeat = true;
                    }
                }
                while (repeat);
            }
            catch (Exception exception)
            {
                // Any exception other than XmlException, raised anywhere in the loop, ends the
                // repair with a FailedResult carrying it.
                result = new FailedResult(exception);
            }

            return result;
        }

        public static XmlDocument CreateDocumentFromStream(Stream inStream)
        {
            return CreateDocumentFromStream(inStream, false);
        }

        /// <summary>
        /// Loads from the stream's current position with no repair attempt; any exception, parse
        /// errors included, gives null. Nothing here closes or rewinds the stream.
        /// </summary>
        public static XmlDocument CreateDocumentFromStream(Stream inStream, bool preserveWhitespace)
        {
            XmlDocument document;

            try
            {
                if (TryCreateDocument(preserveWhitespace, out document))
                    document.Load(inStream);
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }

        /// <summary>
        /// Loads without the repair loop, so a malformed string throws to the caller, and applies
        /// SetEncoding only after a successful load.
        /// </summary>
        public static void LoadXml(this XmlDocument document, string xml, XmlEncodingType encodingType)
        {
            document.LoadXml(xml);
            SetEncoding(document, encodingType);
        }

        /// <summary>
        /// A failed Save is traced with the path and the exception message and returned as a
        /// FailedResult instead of being thrown.
        /// </summary>
        public static Result TrySave(this XmlDocument document, string path)
        {
            try
            {
                document.Save(path);
                return Result.OKResult;
            }
            catch (Exception exception)
            {
                ELROVANDiagnostics.TraceError("Failed to save the document to path: {0}. {1}", path, exception.Message);
                return new FailedResult(exception);
            }
        }

        /// <summary>
        /// Maps the listed XmlEncodingType values to their encoding names, for example ISO_8859_1
        /// to 'ISO-8859-1'; Shift_JIS keeps its underscore. A value without a case falls out of the
        /// switch and throws ArgumentOutOfRangeException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static string XmlEncodingTypeToString(XmlEncodingType encodingType)
        {
            switch (encodingType)
            {
                case XmlEncodingType.UTF_8:
                    return "UTF-8";

                case XmlEncodingType.UTF_16:
                    return "UTF-16";

                case XmlEncodingType.ISO_10646_UCS_2:
                    return "ISO-10646-UCS-2";

                case XmlEncodingType.ISO_10646_UCS_4:
                    return "ISO-10646-UCS-4";

                case XmlEncodingType.ISO_8859_1:
                    return "ISO-8859-1";

                case XmlEncodingType.ISO_8859_2:
                    return "ISO-8859-2";

                case XmlEncodingType.ISO_8859_3:
                    return "ISO-8859-3";

                case XmlEncodingType.ISO_8859_4:
                    return "ISO-8859-4";

                case XmlEncodingType.ISO_8859_5:
                    return "ISO-8859-5";

                case XmlEncodingType.ISO_8859_6:
                    return "ISO-8859-6";

                case XmlEncodingType.ISO_8859_7:
                    return "ISO-8859-7";

                case XmlEncodingType.ISO_8859_8:
                    return "ISO-8859-8";

                case XmlEncodingType.ISO_8859_9:
                    return "ISO-8859-9";

                case XmlEncodingType.ISO_2022_JP:
                    return "ISO-2022-JP";

                case XmlEncodingType.Shift_JIS:
                    return "Shift_JIS";

                case XmlEncodingType.EUC_JP:
                    return "EUC-JP";
            }

            throw new ArgumentOutOfRangeException("encodingType");
        }

        /// <summary>
        /// Evaluates xpath relative to parentNode and returns the InnerText of the first match,
        /// which joins all the text below it. A null parent, no match, or an invalid expression
        /// (passed to ExceptionHandler) returns defaultValue. An element that exists but is empty
        /// returns an empty string, not the default.
        /// </summary>
        public static string GetNodeValue(this XmlNode parentNode, string xpath, string defaultValue)
        {
            string value = defaultValue;

            try
            {
                if (parentNode != null)
                {
                    XmlNode subNode = parentNode.SelectSingleNode(xpath);

                    if (subNode != null)
                        value = subNode.InnerText;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Defaults to string.Empty, so the typed getters built on this overload never receive null
        /// and can trim or parse the result directly.
        /// </summary>
        public static string GetNodeValue(this XmlNode parentNode, string name)
        {
            return GetNodeValue(parentNode, name, string.Empty);
        }

        /// <summary>
        /// Appends a new child even when one with the same name exists. The value is set as
        /// InnerText, so it is stored as escaped text, not parsed as markup.
        /// </summary>
        public static XmlNode CreateNode(this XmlNode parentNode, string name, string value)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name);

                if (node != null)
                    node.InnerText = value;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        /// <summary>
        /// Creates the element in the parent's document and appends it as the last child. A parent
        /// without an OwnerDocument, which includes an XmlDocument itself, gets no child and null
        /// comes back. An invalid element name ends in ExceptionHandler, also with null.
        /// </summary>
        public static XmlNode CreateNode(this XmlNode parentNode, string name)
        {
            XmlNode node = null;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.OwnerDocument != null)
                    {
                        node = parentNode.OwnerDocument.CreateElement(name);
                        parentNode.AppendChild(node);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        /// <summary>
        /// Overwrites the text of the element at path name, creating each missing step first, and
        /// returns that element. Example: SetNodeValue(root, "a/b", "1") on an empty root adds
        /// &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;/a&gt;; a second call with "2" finds both and only
        /// replaces the text.
        /// </summary>
        public static XmlNode SetNodeValue(this XmlNode parentNode, string name, string value)
        {
            XmlNode node = null;

            try
            {
                if (parentNode != null)
                {
                    node = CreateNodeIfNotExists(parentNode, name);

                    if (node != null)
                        node.InnerText = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        /// <summary>
        /// Walks name one '/' segment at a time. Each segment is looked up with SelectSingleNode
        /// under the current node and created with CreateNode if absent. Each segment is therefore
        /// both an XPath step and an element name, so it has to be a plain name: a predicate would
        /// be looked up but could not be created. Only the first match at each step is followed.
        /// </summary>
        private static XmlNode CreateNodeIfNotExists(XmlNode parentNode, string name)
        {
            XmlNode resultNode = null;
            XmlNode currentNode = parentNode;
            string[] subNames = name.Split('/');
            string subName;

            if (currentNode != null)
            {
                for (int i = 0; i < subNames.Length; i++)
                {
                    subName = subNames[i];

                    XmlNode subNode = currentNode.SelectSingleNode(subName);

                    if (subNode == null)
                        subNode = CreateNode(currentNode, subName);

                    currentNode = subNode;
                }

                resultNode = currentNode;
            }

            return resultNode;
        }

        /// <summary>
        /// Removes only the first node matched by the XPath. Returns true whenever the parent is
        /// non-null and nothing throws, even if nothing matched, so true does not mean something
        /// was removed. RemoveChild accepts only a direct child: a path matching a deeper node
        /// throws, the exception is handled, and false is returned.
        /// </summary>
        public static bool RemoveNode(this XmlNode parentNode, string name)
        {
            bool result = false;

            try
            {
                if (parentNode != null)
                {
                    XmlNode subNode = parentNode.SelectSingleNode(name);

                    if (subNode != null)
                        parentNode.RemoveChild(subNode);

                    result = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        public static string GetAttributeValue(this XmlNode parentNode, string name)
        {
            return GetAttributeValue(parentNode, name, string.Empty);
        }

        /// <summary>
        /// Looks the attribute up directly by name, not by XPath. Nodes whose Attributes is null,
        /// such as text or document nodes, return defaultValue. An attribute that is present but
        /// empty returns an empty string.
        /// </summary>
        public static string GetAttributeValue(this XmlNode parentNode, string name, string defaultValue)
        {
            string value = defaultValue;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.Attributes != null)
                    {
                        if (parentNode.Attributes.GetNamedItem(name) is XmlAttribute attribute)
                            value = attribute.InnerText;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Sets the text through InnerText and appends the attribute to the collection;
        /// XmlAttributeCollection.Append replaces an existing attribute with the same name. A
        /// parent without an OwnerDocument, such as a document, throws inside the try and null is
        /// returned.
        /// </summary>
        public static XmlAttribute CreateAttribute(this XmlNode parentNode, string name, string value)
        {
            XmlAttribute attribute = null;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.OwnerDocument.CreateAttribute(name);
                    attribute.InnerText = value;
                    parentNode.Attributes.Append(attribute);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Creates the attribute with an empty value; as with the three-argument form, a same-named
        /// attribute is replaced.
        /// </summary>
        public static XmlAttribute CreateAttribute(this XmlNode parentNode, string name)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, string.Empty);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Updates an existing attribute in place, so it keeps its position, or calls
        /// CreateAttribute when it is absent. The assignment inside the condition both looks the
        /// attribute up and stores it, so the same variable is returned from either branch.
        /// </summary>
        public static XmlAttribute SetAttributeValue(this XmlNode parentNode, string name, string value)
        {
            XmlAttribute attribute = null;

            try
            {
                if (parentNode != null)
                {
                    if ((attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute) == null)
                        attribute = CreateAttribute(parentNode, name, value);
                    else
                        attribute.InnerText = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Like RemoveNode, returns true for any non-null parent that does not throw, whether or
        /// not the attribute existed.
        /// </summary>
        public static bool RemoveAttribute(this XmlNode parentNode, string name)
        {
            bool result = false;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.Attributes.GetNamedItem(name) is XmlAttribute attribute)
                        parentNode.Attributes.Remove(attribute);

                    result = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        public static int GetIntAttributeValue(this XmlNode parentNode, string name)
        {
            return GetIntAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// int.TryParse uses the current culture and sets value to 0 on failure, so the default has
        /// to be restored afterwards. Example: an attribute holding "abc" with default 7 fails to
        /// parse, value becomes 0, then 7 is returned. A missing attribute reads as "" and ends the
        /// same way.
        /// </summary>
        public static int GetIntAttributeValue(this XmlNode parentNode, string name, int defaultValue)
        {
            int value = defaultValue;

            try
            {
                if (!int.TryParse(GetAttributeValue(parentNode, name), out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Writes the number in invariant culture, so the text does not depend on the machine's
        /// number settings.
        /// </summary>
        public static XmlAttribute CreateIntAttribute(this XmlNode parentNode, string name, int value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetIntAttributeValue(this XmlNode parentNode, string name, int value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static long GetLongAttributeValue(this XmlNode parentNode, string name)
        {
            return GetLongAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Same pattern as the int getter: TryParse sets value to 0 when it fails, so the default
        /// is put back, and parsing uses the current culture.
        /// </summary>
        public static long GetLongAttributeValue(this XmlNode parentNode, string name, long defaultValue)
        {
            long value = defaultValue;

            try
            {
                if (!long.TryParse(GetAttributeValue(parentNode, name), out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlAttribute CreateLongAttribute(this XmlNode parentNode, string name, long value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetLongAttributeValue(this XmlNode parentNode, string name, long value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static double GetDoubleAttributeValue(this XmlNode parentNode, string name)
        {
            return GetDoubleAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Unlike the integer getters, this parses with NumberStyles.Any and the invariant number
        /// format, so '2.5' reads as 2.5 on any machine culture. A comma-decimal string such as
        /// '2,5' is not read as two and a half.
        /// </summary>
        public static double GetDoubleAttributeValue(this XmlNode parentNode, string name, double defaultValue)
        {
            double value = defaultValue;

            try
            {
                if (!double.TryParse(GetAttributeValue(parentNode, name), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// The 'R' format asks for a string that parses back to the same double, and the invariant
        /// format keeps '.' as the decimal point, matching the invariant parse in
        /// GetDoubleAttributeValue.
        /// </summary>
        public static XmlAttribute CreateDoubleAttribute(this XmlNode parentNode, string name, double value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToString("R", CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetDoubleAttributeValue(this XmlNode parentNode, string name, double value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToString("R", CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Enums are stored as their integer value, so only text that int.TryParse accepts is
        /// converted, through ToAnEnum with defaultValue and strict. A member name in the attribute
        /// leaves defaultValue. The enum check runs before the try, so a non-enum T throws
        /// ArgumentException to the caller instead of being handled.
        /// </summary>
        public static T GetEnumAttributeValue<T>(this XmlNode parentNode, string name, T defaultValue, bool strict = false) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            T value = defaultValue;

            try
            {
                string stringValue = GetAttributeValue(parentNode, name);

                if (!string.IsNullOrEmpty(stringValue))
                {
                    if (int.TryParse(stringValue, out int intValue))
                        value = intValue.ToAnEnum(defaultValue, strict);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Writes Convert.ToInt32 of the value, which is the underlying number and not the member
        /// name, the form GetEnumAttributeValue parses.
        /// </summary>
        public static XmlAttribute CreateEnumAttribute<T>(this XmlNode parentNode, string name, T value) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            XmlAttribute attribute = null;

            try
            {
                attribute = CreateIntAttribute(parentNode, name, Convert.ToInt32(value));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetEnumAttributeValue<T>(this XmlNode parentNode, string name, T value) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            XmlAttribute attribute = null;

            try
            {
                attribute = SetIntAttributeValue(parentNode, name, Convert.ToInt32(value));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// There is no try in this method: Convert.ToInt32 of a value outside the int range throws
        /// to the caller, while CreateIntNode handles its own exceptions.
        /// </summary>
        public static XmlNode CreateEnumNode<T>(this XmlNode parentNode, string name, T value) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            return CreateIntNode(parentNode, name, Convert.ToInt32(value));
        }

        /// <summary>
        /// Same as CreateEnumNode, except that it goes through SetIntNodeValue, so an existing
        /// element at the path is reused.
        /// </summary>
        public static XmlNode SetEnumNodeValue<T>(this XmlNode parentNode, string name, T value) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            return SetIntNodeValue(parentNode, name, Convert.ToInt32(value));
        }

        /// <summary>
        /// Node counterpart of GetEnumAttributeValue: the element text has to be an integer, and
        /// any other text keeps defaultValue.
        /// </summary>
        public static T GetEnumNodeValue<T>(this XmlNode parentNode, string name, T defaultValue, bool strict = false) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(StringResources.MustBeEnum);

            T value = defaultValue;

            try
            {
                string intValueString = GetNodeValue(parentNode, name);

                if (!string.IsNullOrEmpty(intValueString))
                {
                    if (int.TryParse(intValueString, out int intValue))
                        value = intValue.ToAnEnum(defaultValue, strict);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Reads the enum from its text through ToEnum rather than from an integer. Unlike the
        /// other enum helpers it does not check that T is an enum, so that case is left to ToEnum,
        /// and whatever it throws is handled here and gives defaultValue.
        /// </summary>
        public static T GetEnumNodeValueFromStringNode<T>(this XmlNode parentNode, string name, T defaultValue, bool strict = false) where T : struct
        {
            T value = defaultValue;

            try
            {
                value = GetNodeValue(parentNode, name).ToEnum(true, defaultValue, strict);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static int GetIntNodeValue(this XmlNode parentNode, string name)
        {
            return GetIntNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Same TryParse pattern as GetIntAttributeValue, applied to the element's text.
        /// </summary>
        public static int GetIntNodeValue(this XmlNode parentNode, string name, int defaultValue)
        {
            int value = defaultValue;

            try
            {
                if (!int.TryParse(GetNodeValue(parentNode, name), out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlNode CreateIntNode(this XmlNode parentNode, string name, int value)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static long GetLongNodeValue(this XmlNode parentNode, string name)
        {
            return GetLongNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Current-culture parse; a failed parse restores defaultValue after TryParse has set value
        /// to 0.
        /// </summary>
        public static long GetLongNodeValue(this XmlNode parentNode, string name, long defaultValue)
        {
            long value = defaultValue;

            try
            {
                if (!long.TryParse(GetNodeValue(parentNode, name), out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlNode CreateLongNode(this XmlNode parentNode, string name, long value)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static double GetDoubleNodeValue(this XmlNode parentNode, string name)
        {
            return GetDoubleNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Same invariant, NumberStyles.Any parsing as GetDoubleAttributeValue. The node text is
        /// not trimmed here, but NumberStyles.Any already allows white space before and after the
        /// number.
        /// </summary>
        public static double GetDoubleNodeValue(this XmlNode parentNode, string name, double defaultValue)
        {
            double value = defaultValue;

            try
            {
                if (!double.TryParse(GetNodeValue(parentNode, name), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out value))
                    value = defaultValue;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// The Set variants go through SetNodeValue, so name may be a '/'-separated path whose
        /// missing steps are created; the Create variants always add a new child.
        /// </summary>
        public static XmlNode SetIntNodeValue(this XmlNode parentNode, string name, int value)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode SetLongNodeValue(this XmlNode parentNode, string name, long value)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode CreateDoubleNode(this XmlNode parentNode, string name, double value)
        {
            XmlNode node = null;

            try
            {
                // Round-trip 'R' format with the invariant decimal point, matching the parse in
                // GetDoubleNodeValue.
                node = CreateNode(parentNode, name, value.ToString("R", CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode SetDoubleNodeValue(this XmlNode parentNode, string name, double value)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToString("R", CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        /// <summary>
        /// Defaults to Guid.Empty; parsing and the fallback to the default are done by ToGuid.
        /// </summary>
        public static Guid GetGuidNodeValue(this XmlNode parentNode, string name)
        {
            return GetGuidNodeValue(parentNode, name, Guid.Empty);
        }

        public static Guid GetGuidNodeValue(this XmlNode parentNode, string name, Guid defaultValue)
        {
            Guid value = defaultValue;

            try
            {
                value = GetNodeValue(parentNode, name).ToGuid(defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Formats the Guid with ToELROVANString before appending a new child.
        /// </summary>
        public static XmlNode CreateGuidNode(this XmlNode parentNode, string name, Guid value)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode SetGuidNodeValue(this XmlNode parentNode, string name, Guid value)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static Guid GetGuidAttributeValue(this XmlNode parentNode, string name)
        {
            return GetGuidAttributeValue(parentNode, name, Guid.Empty);
        }

        /// <summary>
        /// Attribute counterpart of GetGuidNodeValue; a missing attribute gives an empty string,
        /// which goes to ToGuid with defaultValue.
        /// </summary>
        public static Guid GetGuidAttributeValue(this XmlNode parentNode, string name, Guid defaultValue)
        {
            Guid value = defaultValue;

            try
            {
                value = GetAttributeValue(parentNode, name).ToGuid(defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlAttribute CreateGuidAttribute(this XmlNode parentNode, string name, Guid value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetGuidAttributeValue(this XmlNode parentNode, string name, Guid value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static bool GetBoolNodeValue(this XmlNode parentNode, string name, bool defaultValue)
        {
            return GetBoolNodeValue(parentNode, name, defaultValue, out _);
        }

        /// <summary>
        /// Besides the value, it returns through booleanStringRepresentation the form that ToBool
        /// reports, which a caller can pass to SetBoolNodeValue to write the value back in that
        /// form. It is preset to YesNo, and it keeps that value if ToBool throws before writing it.
        /// </summary>
        public static bool GetBoolNodeValue(this XmlNode parentNode, string name, bool defaultValue, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            bool value = defaultValue;

            booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

            try
            {
                value = GetNodeValue(parentNode, name).ToBool(defaultValue, out booleanStringRepresentation);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlNode CreateBoolNode(this XmlNode parentNode, string name, bool value)
        {
            return CreateBoolNode(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }

        /// <summary>
        /// Creates a new child whose text is produced by ToBoolString for the chosen
        /// representation; the overload without one uses YesNo.
        /// </summary>
        public static XmlNode CreateBoolNode(this XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode SetBoolNodeValue(this XmlNode parentNode, string name, bool value)
        {
            return SetBoolNodeValue(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }

        public static XmlNode SetBoolNodeValue(this XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static bool GetBoolAttributeValue(this XmlNode parentNode, string name, bool defaultValue)
        {
            return GetBoolAttributeValue(parentNode, name, defaultValue, out _);
        }

        /// <summary>
        /// Attribute counterpart of GetBoolNodeValue; here the representation starts as the enum's
        /// default value instead of an explicit YesNo preset.
        /// </summary>
        public static bool GetBoolAttributeValue(this XmlNode parentNode, string name, bool defaultValue, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            bool value = defaultValue;

            booleanStringRepresentation = default(ExtensionMethods.BooleanStringRepresentation);

            try
            {
                value = GetAttributeValue(parentNode, name).ToBool(defaultValue, out booleanStringRepresentation);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlAttribute CreateBoolAttribute(this XmlNode parentNode, string name, bool value)
        {
            return CreateBoolAttribute(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }

        public static XmlAttribute CreateBoolAttribute(this XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetBoolAttributeValue(this XmlNode parentNode, string name, bool value)
        {
            return SetBoolAttributeValue(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }

        public static XmlAttribute SetBoolAttributeValue(this XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Missing or unreadable values default to DateTime.MinValue.
        /// </summary>
        public static DateTime GetDateTimeNodeValue(this XmlNode parentNode, string name)
        {
            return GetDateTimeNodeValue(parentNode, name, DateTime.MinValue);
        }

        /// <summary>
        /// Trim never meets null because GetNodeValue falls back to an empty string. The trimmed
        /// text and defaultValue go to ToDateTime, which decides which formats are accepted.
        /// </summary>
        public static DateTime GetDateTimeNodeValue(this XmlNode parentNode, string name, DateTime defaultValue)
        {
            DateTime value = defaultValue;

            try
            {
                value = ToDateTime(GetNodeValue(parentNode, name).Trim(), defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        /// <summary>
        /// Writes the value as ToSortableString formats it; this method does no time-zone
        /// conversion.
        /// </summary>
        public static XmlNode CreateDateTimeNode(this XmlNode parentNode, string name, DateTime value)
        {
            XmlNode node = null;

            try
            {
                node = CreateNode(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static XmlNode SetDateTimeNodeValue(this XmlNode parentNode, string name, DateTime value)
        {
            XmlNode node = null;

            try
            {
                node = SetNodeValue(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }

        public static DateTime GetDateTimeAttributeValue(this XmlNode parentNode, string name)
        {
            return GetDateTimeAttributeValue(parentNode, name, DateTime.MinValue);
        }

        /// <summary>
        /// Same trim-then-ToDateTime path as the node version; a missing attribute reads as an
        /// empty string.
        /// </summary>
        public static DateTime GetDateTimeAttributeValue(this XmlNode parentNode, string name, DateTime defaultValue)
        {
            DateTime value = defaultValue;

            try
            {
                value = ToDateTime(GetAttributeValue(parentNode, name).Trim(), defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }

        public static XmlAttribute CreateDateTimeAttribute(this XmlNode parentNode, string name, DateTime value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = CreateAttribute(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        public static XmlAttribute SetDateTimeAttributeValue(this XmlNode parentNode, string name, DateTime value)
        {
            XmlAttribute attribute = null;

            try
            {
                attribute = SetAttributeValue(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }

        /// <summary>
        /// Any XPath is accepted, so this can also test for attributes with '@' or for nested
        /// paths. An invalid expression is handled and reported as false.
        /// </summary>
        public static bool NodeExist(this XmlNode parentNode, string xpath)
        {
            bool exist = false;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.SelectSingleNode(xpath) != null)
                        exist = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return exist;
        }

        /// <summary>
        /// Looks up by name only. A node whose Attributes is null, such as a document, throws
        /// inside the try and is reported as false after ExceptionHandler receives the exception.
        /// </summary>
        public static bool AttributeExist(this XmlNode parentNode, string name)
        {
            bool exist = false;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.Attributes.GetNamedItem(name) is XmlAttribute)
                        exist = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return exist;
        }

        /// <summary>
        /// Renames an element by building a replacement, because XmlNode names are read-only, and
        /// updates the caller's reference through ref. Example: &lt;old
        /// a="1"&gt;&lt;x/&gt;&lt;/old&gt; becomes &lt;new a="1"&gt;&lt;x/&gt;&lt;/new&gt; at the
        /// same position, and node then refers to the new element; the old element is left detached
        /// and without children. If the name is already newName, true is returned with no change.
        /// </summary>
        public static bool RenameNode(ref XmlNode node, string newName)
        {
            bool result = false;

            try
            {
                // A null node returns false without reaching ExceptionHandler.
                if (node == null)
                    return false;

                if (node.Name == newName)
                    return true;

                // Created in the node's own document; a node without an OwnerDocument throws here
                // and the method returns false.
                XmlNode newNode = node.OwnerDocument.CreateElement(newName);

                // The replacement happens only when there is a parent, so a detached node can
                // still be renamed; the ref variable is then the only link to the result.
                if (node.ParentNode != null)
                    node.ParentNode.ReplaceChild(newNode, node);

                // ToList takes a snapshot first, because AppendChild removes each child from the
                // old node and would otherwise change the live ChildNodes list during the loop.
                foreach (XmlNode childNode in node.ChildNodes.Cast<XmlNode>().ToList())
                    newNode.AppendChild(childNode);

                // Attributes are cloned, not moved, because an attribute still owned by the old
                // element cannot be added to another element. The old collection is only read, so
                // it does not change while it is being iterated.
                foreach (XmlAttribute attribute in node.Attributes)
                    newNode.Attributes.SetNamedItem(attribute.CloneNode(true));

                node = newNode;

                result = true;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Adds a new child element named name and deep-imports sourceNode into it. It returns the
        /// imported copy, not the wrapper element. Example: with name 'Copy' and a source
        /// &lt;Item/&gt; from another document, parentNode ends up with
        /// &lt;Copy&gt;&lt;Item/&gt;&lt;/Copy&gt;.
        /// </summary>
        public static XmlNode ImportXmlNode(this XmlNode parentNode, string name, XmlNode sourceNode)
        {
            XmlNode resultNode = null;

            try
            {
                if (parentNode != null)
                {
                    if (parentNode.OwnerDocument != null)
                    {
                        XmlNode createdNode = CreateNode(parentNode, name);

                        if (createdNode != null)
                            resultNode = ImportXmlNode(createdNode, sourceNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return resultNode;
        }

        /// <summary>
        /// ImportNode with deep set to true copies sourceNode and its whole subtree into destNode's
        /// document, leaving the source untouched, and the copy is appended last. This overload has
        /// no exception handling, so import failures reach the caller. A destNode without an
        /// OwnerDocument, such as a document, returns null.
        /// </summary>
        public static XmlNode ImportXmlNode(XmlNode destNode, XmlNode sourceNode)
        {
            XmlNode resultNode = null;

            if (destNode != null)
            {
                if (destNode.OwnerDocument != null)
                {
                    XmlNode importedXmlNode;

                    importedXmlNode = destNode.OwnerDocument.ImportNode(sourceNode, true);
                    destNode.AppendChild(importedXmlNode);
                    resultNode = importedXmlNode;
                }
            }

            return resultNode;
        }

        /// <summary>
        /// Every document in this class is constructed here. PreserveWhitespace is set before any
        /// Load or LoadXml call because it decides whether whitespace-only text is kept during
        /// parsing, and setting it after loading would not bring back whitespace that was already
        /// dropped.
        /// </summary>
        private static Result TryCreateDocument(bool preserveWhitespace, out XmlDocument document)
        {
            document = null;

            try
            {
                document = new XmlDocument()
                {
                    PreserveWhitespace = preserveWhitespace
                };

                return Result.OKResult;
            }
            catch (Exception exception)
            {
                return new FailedResult(exception);
            }
        }

        #endregion
    }
}
