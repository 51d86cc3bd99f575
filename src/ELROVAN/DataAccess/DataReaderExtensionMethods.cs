using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using GalvoMex;

namespace ELROVAN.DataAccess
{
    public static class DataReaderExtensionMethods
    {
        private static readonly DateTime _nullDate = new DateTime(1899, 12, 30, 0, 0, 0, 0);
        const Int32 DEFAULT_BLOCKSIZE = 1048576;	// 1MB
        public static Boolean IsDBNull(this IDataReader reader, String colName) { return reader[colName] == DBNull.Value; }

        #region GetString
        public static String GetString(this IDataReader reader, String colName) { return GetString(reader[colName], String.Empty); }
        public static String GetString(this IDataReader reader, String colName, String defaultValue) { return GetString(reader[colName], defaultValue); }
        private static String GetString(Object rawValue, String defaultValue) { return rawValue == DBNull.Value ? defaultValue : rawValue.ToString().Trim(); }
        #endregion

        #region GetGuid
        public static Guid GetGuid(this IDataReader reader, String colName) { return GetGuid(reader[colName], Guid.Empty); }
        public static Guid GetGuid(this IDataReader reader, String colName, Guid defaultValue) { return GetGuid(reader[colName], defaultValue); }
        private static Guid GetGuid(Object rawValue, Guid defaultValue) { return rawValue == DBNull.Value ? defaultValue : rawValue.ToString().ToGuid(defaultValue); }
        #endregion

        #region GetBoolean
        public static Boolean GetBoolean(this IDataReader reader, String colName) { return GetBoolean(reader[colName], false); }
        public static Boolean GetBoolean(this IDataReader reader, String colName, Boolean defaultValue) { return GetBoolean(reader[colName], defaultValue); }
        private static Boolean GetBoolean(Object rawValue, Boolean defaultValue)
        {
            if (rawValue == DBNull.Value)
                return defaultValue;

            try
            {
                return Convert.ToBoolean(rawValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region GetInt
        public static Int32 GetInt(this IDataReader reader, String colName) { return GetInt(reader[colName], 0); }
        public static Int32 GetInt(this IDataReader reader, String colName, Int32 defaultValue) { return GetInt(reader[colName], defaultValue); }
        private static Int32 GetInt(Object rawValue, Int32 defaultValue)
        {
            if (rawValue == DBNull.Value)
                return defaultValue;

            try
            {
                return Convert.ToInt32(rawValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region GetLong
        public static Int64 GetLong(this IDataReader reader, String colName) { return GetLong(reader[colName], 0); }
        public static Int64 GetLong(this IDataReader reader, String colName, Int64 defaultValue) { return GetLong(reader[colName], defaultValue); }
        private static Int64 GetLong(Object rawValue, Int64 defaultValue)
        {
            if (rawValue == DBNull.Value)
                return defaultValue;

            try
            {
                return Convert.ToInt64(rawValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region GetDouble
        public static Double GetDouble(this IDataReader reader, String colName) { return GetDouble(reader[colName], 0.0); }
        public static Double GetDouble(this IDataReader reader, String colName, Double defaultValue) { return GetDouble(reader[colName], defaultValue); }
        private static Double GetDouble(Object rawValue, Double defaultValue)
        {
            if (rawValue == DBNull.Value)
                return defaultValue;

            try
            {
                return Convert.ToDouble(rawValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region GetDateTime
        public static DateTime GetDateTime(this IDataReader reader, String colName) { return GetDateTime(reader[colName], _nullDate); }
        public static DateTime GetDateTime(this IDataReader reader, String colName, DateTime defaultValue) { return GetDateTime(reader[colName], defaultValue); }
        private static DateTime GetDateTime(Object rawValue, DateTime defaultValue)
        {
            if (rawValue == DBNull.Value)
                return defaultValue;

            try
            {
                return Convert.ToDateTime(rawValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region GetIntAsEnum
        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Attempts to convert an <see cref="T:System.Int32"/> value into the equivalent <see cref="T:System.Enum"/> value.
        /// Throws an Exception if the provided int value is not an enumerated value (unless a <paramref name="defaultValue"/> has been provided, in which case that value is returned.
        /// Throws an Exception if the provided System.int value cannot be cast to the provided enum type.
        /// Throws an Exception if the supplied enum type is not an enum type".
        /// If value is null or is String.Empty, the supplied defaultValue will be returned.
        /// </summary>
        /// <typeparam name="T">Enum type to which the String value should be converted.</typeparam>
        /// <param name="reader">The <see cref="T:System.Data.IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <returns>An <typeparam name="T">enum</typeparam> that corresponds to the given <paramref name="colName"/>.</returns>
        public static T GetIntAsEnum<T>(this IDataReader reader, String colName) where T : struct { return GetIntAsEnum<T>(reader[colName], default(T)); }

        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Attempts to convert an <see cref="T:System.Int32"/> value into the equivalent <see cref="T:System.Enum"/> value.
        /// Throws an Exception if the provided int value is not an enumerated value (unless a <paramref name="defaultValue"/> has been provided, in which case that value is returned.
        /// Throws an Exception if the provided System.int value cannot be cast to the provided enum type.
        /// Throws an Exception if the supplied enum type is not an enum type".
        /// If value is null or is String.Empty, the supplied defaultValue will be returned.
        /// </summary>
        /// <typeparam name="T">Enum type to which the String value should be converted.</typeparam>
        /// <param name="reader">The <see cref="T:System.Data.IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="defaultValue">The <typeparamref name="T"/> enum value that should be returned if null or String.empty are passed.</param>
        /// <returns>An <typeparam name="T">enum</typeparam> that corresponds to the given <paramref name="colName"/>.</returns>
        public static T GetIntAsEnum<T>(this IDataReader reader, String colName, T defaultValue) where T : struct { return GetIntAsEnum<T>(reader[colName], defaultValue); }

        private static T GetIntAsEnum<T>(Object rawValue, T defaultValue) where T : struct { return rawValue == DBNull.Value ? defaultValue : rawValue.ToString().ToInt(Convert.ToInt32(defaultValue)).ToAnEnum<T>(defaultValue, false); }
        #endregion

        #region GetStringAsEnum<T>
        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">"Extension Methods (C# Programming Guide)".</seealso>
        /// Attempts to convert the supplied String value into the equivalent <see cref="System.Enum"/> value.
        /// The String value can be either the string name, or the integer value, of the enum to convert (ie - "red" or "1").
        /// Throws an Exception if the String value is not a valid enum (unless a STRICT value of False has been supplied) or the given value cannot be converted to <typeparamref name="T"/>
        /// Throws an Exception if the supplied <see cref="T:System.Type"/> value is not an Enumerated type.
        /// If <paramref name="value"/> is null or <see cref="String.Empty"/>, the supplied <paramref name="defaultValue"/> will be returned.
        /// </summary>
        /// <typeparam name="T"><see cref="System.Enum"/> type to which the String value should be converted.</typeparam>
        /// <param name="reader">The <see cref="T:System.Data.IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="strict">If True and the provided String value does not exist within the defined <see cref="System.Enum"/>, an <see cref="System.ArgumentException"/> is thrown. Otherwise, the provided <paramref name="defaultValue"/> is returned.</param>
        /// <returns></returns>
        public static T GetStringAsEnum<T>(this IDataReader reader, String colName, Boolean strict = false) where T : struct { return GetStringAsEnum<T>(reader[colName], default(T), strict); }

        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">"Extension Methods (C# Programming Guide)".</seealso>
        /// Attempts to convert the supplied String value into the equivalent <see cref="System.Enum"/> value.
        /// The String value can be either the string name, or the integer value, of the enum to convert (ie - "red" or "1").
        /// Throws an Exception if the String value is not a valid enum (unless a STRICT value of False has been supplied) or the given value cannot be converted to <typeparamref name="T"/>
        /// Throws an Exception if the supplied <see cref="T:System.Type"/> value is not an Enumerated type.
        /// If <paramref name="value"/> is null or <see cref="String.Empty"/>, the supplied <paramref name="defaultValue"/> will be returned.
        /// </summary>
        /// <typeparam name="T"><see cref="System.Enum"/> type to which the String value should be converted.</typeparam>
        /// <param name="reader">The <see cref="T:System.Data.IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="defaultValue">The <typeparamref name="T"/> enum value that should be returned if null or String.empty are passed.</param>
        /// <param name="strict">If True and the provided String value does not exist within the defined <see cref="System.Enum"/>, an <see cref="System.ArgumentException"/> is thrown. Otherwise, the provided <paramref name="defaultValue"/> is returned.</param>
        /// <returns></returns>
        public static T GetStringAsEnum<T>(this IDataReader reader, String colName, T defaultValue, Boolean strict = false) where T : struct { return GetStringAsEnum<T>(reader[colName], defaultValue, strict); }

        private static T GetStringAsEnum<T>(Object rawValue, T defaultValue, Boolean strict) where T : struct { return rawValue == DBNull.Value ? defaultValue : rawValue.ToString().ToEnum<T>(true, defaultValue, strict); }
        #endregion

        #region GetBytes
        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Reads a byte[] from the given column of the given <see cref="IDataReader"/> using the <see cref="DEFAULT_BLOCKSIZE"/> length.
        /// Will return null if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading a byte[] from a SQL text field (ie - varbinary) is different from reading a byte[] from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL.</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <returns>The byte[] that was read from <paramref name="reader"/>[<paramref name="colName"/>], or null if something went wrong.</returns>
        public static Byte[] GetBytes(this IDataReader reader, String colName) { return GetBytes(reader, colName, DEFAULT_BLOCKSIZE); }

        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Reads a byte[] from the given column of the given <see cref="IDataReader"/> using the provided <paramref name="blockSize"/> length.
        /// Will return null if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading a byte[] from a SQL text field (ie - varbinary) is different from reading a byte[] from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL.</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The byte[] that was read from <paramref name="reader"/>[<paramref name="colName"/>], or null if something went wrong.</returns>
        public static Byte[] GetBytes(this IDataReader reader, String colName, Int32 blockSize)
        {
            if (reader == null)
                return null;

            Int32 ordinal = reader.GetOrdinal(colName);
            if (reader.IsDBNull(ordinal))
                return null;

            if (blockSize <= 0)
                blockSize = DEFAULT_BLOCKSIZE;

            Byte[] buffer = new Byte[blockSize];
            Int64 startIndex = 0;
            MemoryStream output = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                Byte[] data;
                Int64 bytesRead = reader.GetBytes(ordinal, startIndex, buffer, 0, blockSize);
                while (bytesRead == blockSize)
                {
                    writer.Write(buffer);
                    writer.Flush();
                    startIndex += blockSize;
                    bytesRead = reader.GetBytes(ordinal, startIndex, buffer, 0, blockSize);
                }
                if (bytesRead > 0)
                    writer.Write(buffer, 0, (Int32)bytesRead);

                writer.Flush();

                data = output.ToArray();
                return data;
            }
        }
        #endregion

        #region GetXmlDocument
        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Returns the <see cref="XmlDocument"/> contained within the given column of the given <see cref="IDataReader"/>.
        /// Will return null if the given column contains a <see cref="DBNull"/> or blank value.
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <returns>The <see cref="XmlDocument"/> read from <paramref name="reader"/>[<paramref name="colName"/>].</returns>
        public static XmlDocument GetXmlDocument(this IDataReader reader, String colName)
        {
            String rawValue = GetBlob(reader, colName);
            if (!String.IsNullOrWhiteSpace(rawValue))
                try { return XmlOperations.CreateDocument(rawValue); }
                catch (XmlException) { return null; }

            return null;
        }

        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Returns the <see cref="XmlDocument"/> contained within the given column of the given <see cref="IDataReader"/>.
        /// Will return null if the given column contains a <see cref="DBNull"/> or blank value.
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="encodingType">The <see cref="XmlEncodingType"/> to apply to the returned document.</param>
        /// <returns>The <see cref="XmlDocument"/> read from <paramref name="reader"/>[<paramref name="colName"/>].</returns>
        public static XmlDocument GetXmlDocument(this IDataReader reader, String colName, XmlEncodingType encodingType)
        {
            String rawValue = GetBlob(reader, colName);
            if (!String.IsNullOrWhiteSpace(rawValue))
                try { return XmlOperations.CreateDocument(rawValue, encodingType); }
                catch (XmlException) { return null; }

            return null;
        }
        #endregion

        #region GetBlob
        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the <see cref="Encoding.Unicode"/> encoding and the <see cref="DEFAULT_BLOCKSIZE"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        public static String GetBlob(this IDataReader reader, String colName) { return GetBlob(reader, colName, Encoding.Unicode, DEFAULT_BLOCKSIZE); }

        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the provided <paramref name="encoding"/> and the <see cref="DEFAULT_BLOCKSIZE"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="encoding">The type of <see cref="Encoding"/> to use to interpret the read data.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        public static String GetBlob(this IDataReader reader, String colName, Encoding encoding) { return GetBlob(reader, colName, encoding, DEFAULT_BLOCKSIZE); }

        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the <see cref="Encoding.Unicode"/> encoding and the provided <paramref name="blockSize"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        public static String GetBlob(this IDataReader reader, String colName, Int32 blockSize) { return GetBlob(reader, colName, Encoding.Unicode, blockSize); }

        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the provided <paramref name="encoding"/> and the provided <paramref name="blockSize"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="encoding">The type of <see cref="Encoding"/> to use to interpret the read data.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        public static String GetBlob(this IDataReader reader, String colName, Encoding encoding, Int32 blockSize)
        {
            Byte[] data = ReadBlobInternal(reader, colName, blockSize);
            return data != null ? encoding.GetString(data) : String.Empty;
        }
        #endregion

        #region GetImage
        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Returns the <see cref="Byte"/> array encapsulating an image read from the given <see cref="IDataReader"/> and the provided column name.
        /// </summary>
        /// <param name="reader">The given <see cref="IDataReader"/> from which the value should be read.</param>
        /// <param name="colName">The database name of the value.</param>
        /// <returns>The byte[] that was read from <paramref name="reader"/>[<paramref name="colName"/>], or null if something went wrong.</returns>
        public static Byte[] GetImage(this IDataReader reader, String colName) { return GetImage(reader, colName, DEFAULT_BLOCKSIZE); }

        /// <summary>
        /// This is an EXTENSION METHOD. See <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx">Microsoft: "Extension Methods (C# Programming Guide)"</seealso>.
        /// Returns the <see cref="Byte"/> array encapsulating an image read from the given <see cref="IDataReader"/> and the provided column name.
        /// </summary>
        /// <param name="reader">The given <see cref="IDataReader"/> from which the value should be read.</param>
        /// <param name="colName">The database name of the value.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The byte[] that was read from <paramref name="reader"/>[<paramref name="colName"/>], or null if something went wrong.</returns>
        public static Byte[] GetImage(this IDataReader reader, String colName, Int32 blockSize) { return ReadBlobInternal(reader, colName, blockSize); }
        #endregion

        #region ReadBlob      [OBSOLETE]
        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the <see cref="Encoding.Unicode"/> encoding and the <see cref="DEFAULT_BLOCKSIZE"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        [Obsolete("Use GetBlob instead.")]
        public static String ReadBlob(this IDataReader reader, String colName) { return GetBlob(reader, colName, DEFAULT_BLOCKSIZE); }

        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the <see cref="Encoding.Unicode"/> encoding and the provided <paramref name="blockSize"/> length.
        /// Will return an empty <see cref="String"/> value if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The string that was read from <paramref name="reader"/>[<paramref name="colName"/>], or String.Empty if something went wrong.</returns>
        [Obsolete("Use GetBlob instead.")]
        public static String ReadBlob(this IDataReader reader, String colName, Int32 blockSize) { return GetBlob(reader, colName, blockSize); }
        #endregion

        /// <summary>
        /// Reads a BLOB (Binary Large OBject) from the given column of the given <see cref="IDataReader"/> using the provided <paramref name="blockSize"/> length.
        /// Will return null if the given column contains a <see cref="DBNull"/> value, or if the given <see cref="IDataReader"/> is null.
        /// Reading blobs from a SQL text field (ie - varbinary) is different from reading blobs from a SQL image/blob <see cref="System.Data.SqlDbType"/>.
        /// <remarks>From "Getting a BLOB from SQL" in CodeProject - http://www.codeproject.com/Articles/20158/Getting-a-BLOB-from-SQL</remarks>
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="colName">Column name within <paramref name="reader"/> to read from.</param>
        /// <param name="blockSize">The size of each data block to read in succession until the specified <paramref name="colName"/> column has been completely read.</param>
        /// <returns>The byte[] that was read from <paramref name="reader"/>[<paramref name="colName"/>], or null if something went wrong.</returns>
        private static Byte[] ReadBlobInternal(this IDataReader reader, String colName, Int32 blockSize)
        {
            Byte[] data = null;
            if (reader == null)
                return null;

            Int32 ordinal = reader.GetOrdinal(colName);
            if (reader.IsDBNull(ordinal))
                return null;

            if (blockSize <= 0)
                blockSize = DEFAULT_BLOCKSIZE;

            Byte[] buffer = new Byte[blockSize];
            Int64 startIndex = 0;
            MemoryStream output = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                Int64 bytesRead = reader.GetBytes(ordinal, startIndex, buffer, 0, blockSize);
                while (bytesRead == blockSize)
                {
                    writer.Write(buffer);
                    startIndex += blockSize;
                    bytesRead = reader.GetBytes(ordinal, startIndex, buffer, 0, blockSize);
                }
                if (bytesRead > 0)
                    writer.Write(buffer, 0, (Int32)bytesRead);

                writer.Flush();

                data = output.ToArray();
                return data;
            }
        }
    }
}
