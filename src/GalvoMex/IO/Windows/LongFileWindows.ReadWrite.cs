namespace GalvoMex.IO.Windows
{
    using System.IO;
    using System.Text;

    internal partial class LongFileWindows
    {
        /// <summary>
        /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <returns>A byte array containing the contents of the file.</returns>
        public byte[] ReadAllBytes(string path)
        {
            using (FileStream stream = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Read, FileShare.Read, FileMode.Open),
                FileAccess.Read))
            {
                byte[] bytes = new byte[stream.Length];
                int offset = 0;
                int read;
                while (offset < bytes.Length && (read = stream.Read(bytes, offset, bytes.Length - offset)) > 0)
                {
                    offset += read;
                }

                return bytes;
            }
        }

        /// <summary>
        /// Creates a new file with the specified encoding, writes the specified string array to the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The string array to write to the file.</param>
        /// <param name="encoding">The character encoding applied to the strings.</param>
        public void WriteAllLines(string path, string[] contents, Encoding encoding)
        {
            using (FileStream file = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Write, FileShare.None, FileMode.Create),
                FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(file, encoding))
                {
                    foreach (string line in contents)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
    }
}
