using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ELROVAN.ZLib
{
    /// <summary>
    /// zlib (RFC 1950: deflate with zlib header and Adler-32) compression of byte arrays, texts and streams.
    /// </summary>
    public static class ZLibExtensionMethods
    {
        /// <summary>
        /// Compresses the data (best compression).
        /// </summary>
        public static byte[] Compress(this byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            using (var output = new MemoryStream())
            {
                using (var deflater = new DeflaterOutputStream(output, new Deflater(Deflater.BEST_COMPRESSION, false)) { IsStreamOwner = false })
                {
                    deflater.Write(data, 0, data.Length);
                    deflater.Finish();
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Decompresses data made by <see cref="Compress"/>.
        /// </summary>
        public static byte[] Uncompress(this byte[] compressedData)
        {
            if (compressedData == null)
                throw new ArgumentNullException(nameof(compressedData));

            using (var inflater = new InflaterInputStream(new MemoryStream(compressedData, false)))
            using (var output = new MemoryStream())
            {
                inflater.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Compresses a text (UTF-16 little endian, as the other text helpers of the product).
        /// </summary>
        public static byte[] CompressText(this string text)
        {
            return Encoding.Unicode.GetBytes(text ?? string.Empty).Compress();
        }

        /// <summary>
        /// Decompresses a text made by <see cref="CompressText"/>.
        /// </summary>
        public static string UncompressText(this byte[] compressedText)
        {
            return Encoding.Unicode.GetString(compressedText.Uncompress());
        }

        /// <summary>
        /// Decompresses a file held in the stream (from its current position) and returns its text;
        /// the encoding is taken from a byte order mark, UTF-8 otherwise. The stream is left open.
        /// </summary>
        public static string UncompressFile(this MemoryStream compressedFile)
        {
            if (compressedFile == null)
                throw new ArgumentNullException(nameof(compressedFile));

            using (var inflater = new InflaterInputStream(compressedFile) { IsStreamOwner = false })
            using (var reader = new StreamReader(inflater, Encoding.UTF8, true))
                return reader.ReadToEnd();
        }
    }
}
