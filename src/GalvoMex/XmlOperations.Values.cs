namespace GalvoMex
{
    using System;
    using System.Xml;

    public static partial class XmlOperations
    {
        /// <summary>
        /// Sets the encoding of the document's XML declaration, adding a declaration when the document has none.
        /// </summary>
        public static void SetEncoding(XmlDocument document, XmlEncodingType encodingType)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            var encoding = XmlEncodingTypeToString(encodingType);

            if (document.FirstChild is XmlDeclaration declaration)
                declaration.Encoding = encoding;
            else
                document.InsertBefore(document.CreateXmlDeclaration("1.0", encoding, null), document.FirstChild);
        }

        /// <summary>
        /// Gets the text of the node selected by <paramref name="name"/>, or <paramref name="defaultValue"/> if there is none;
        /// with <paramref name="trim"/> surrounding white space is removed.
        /// </summary>
        public static string GetStringNodeValue(this XmlNode parentNode, string name, string defaultValue, bool trim)
        {
            var value = GetNodeValue(parentNode, name, defaultValue);

            return trim && value != null ? value.Trim() : value;
        }

        public static bool GetBoolNodeValue(this XmlNode parentNode, string name)
        {
            return GetBoolNodeValue(parentNode, name, false);
        }

        public static bool GetBoolNodeValue(this XmlNode parentNode, string name, bool defaultValue, bool trim)
        {
            return GetStringNodeValue(parentNode, name, string.Empty, trim).ToBool(defaultValue);
        }

        public static bool GetBoolAttributeValue(this XmlNode parentNode, string name)
        {
            return GetBoolAttributeValue(parentNode, name, false);
        }

        /// <summary>
        /// Reads a date written by the DateTime setters (<see cref="DateTimeExtensionMethods.ToSortableString"/>), else one of the compact forms of ToDate.
        /// </summary>
        private static DateTime ToDateTime(string value, DateTime defaultValue)
        {
            return DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss:FFF", null, System.Globalization.DateTimeStyles.None, out var dateTime)
                ? dateTime
                : value.ToDate(defaultValue);
        }
    }
}
