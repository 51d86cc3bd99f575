namespace GalvoMex.IO.Windows
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Singleton provide interface for file operation on the windows platform
    /// </summary>
    internal partial class LongFileWindows : Singleton<LongFileWindows>, ILongFile
    {
        #region Constructor/Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LongFileWindows"/> class.
        /// </summary>
        private LongFileWindows()
        {
        }
        #endregion

        #region ILongFile Members

        /// <summary>
        /// Appends the specified string to the file.
        /// </summary>
        /// <param name="path">The file to append to.</param>
        /// <param name="contents">The characters to append to the file.</param>
        public void AppendAllText(string path, string contents)
        {
            this.AppendAllText(path, contents, Encoding.UTF8);
        }

        /// <summary>
        /// Appends the specified string to the file, creating the file if 
        /// it does not already exist.
        /// </summary>
        /// <param name="path">The file to append to.</param>
        /// <param name="contents">The characters to append to the file.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public void AppendAllText(string path, string contents, Encoding encoding)
        {
            using (FileStream stream = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Write, FileShare.Read, FileMode.Append),
                FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(stream, encoding))
                {
                    writer.Write(contents);
                    writer.Close();
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Create a file for appending.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>A StreamWriter for appending characters to an existing file.</returns>
        public StreamWriter AppendText(string path)
        {
            return new StreamWriter(
                new FileStream(LongHelper.CreateFile(path, FileAccess.Write, FileShare.Read, FileMode.Append), FileAccess.ReadWrite),
                System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Copy a file, and optionally overwrite file with the same name in destination.
        /// </summary>
        /// <param name="source">The file to be copied.</param>
        /// <param name="destination">The destination directory.</param>
        /// <param name="overwrite">Overwrite the file with the same name in destination or not.</param>
        public void Copy(string source, string destination, bool overwrite)
        {
            bool overwriteParam = !overwrite;
            if (!Interop.CopyFile(LongHelper.GetLongWin32Path(source), // the file to be copied.
                LongHelper.GetLongWin32Path(destination),// the destination directory.
                overwriteParam))
            {
                LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(source));
            }
        }

        /// <summary>
        /// Create a file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>A FileStream that provides read/write access to the file specified in path.</returns>
        public FileStream Create(string path)
        {
            return new FileStream(
                LongHelper.CreateFile(path, FileAccess.ReadWrite, FileShare.None, FileMode.Create),
                FileAccess.ReadWrite);    
        }

        /// <summary>
        /// Create a file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="buffersize">The number of bytes buffered for reads and writes to the file.</param>
        /// <returns>A FileStream that provides read/write access to the file specified in path, 
        /// with the specified buffer size.</returns>
        public FileStream Create(string path, int buffersize)
        {
            return new FileStream(LongHelper.CreateFile(path, FileAccess.ReadWrite, FileShare.None, FileMode.Create),
                FileAccess.ReadWrite, buffersize);
        }

        /// <summary>
        /// Create a file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="buffersize">The number of bytes buffered for reads and writes to the file.</param>
        /// <param name="options">One of the FileOptions values that describes how to create or overwrite the file.</param>
        /// <returns>A new file with the specified buffer size and file options.</returns>
        public FileStream Create(string path, int buffersize, FileOptions options)
        {
            return new FileStream(LongHelper.CreateFile(path, FileAccess.ReadWrite, FileShare.None, FileMode.Create, (uint)options),
                FileAccess.ReadWrite, buffersize);
        }

        /// <summary>
        /// Create or open a file for writing UTF-8 encoded text.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>A StreamWriter that writes to the specified file using UTF-8 encoding.</returns>
        public StreamWriter CreateText(string path)
        {
            return new StreamWriter(new FileStream(LongHelper.CreateFile(path, FileAccess.Write, FileShare.Read, FileMode.Create), FileAccess.Write), Encoding.UTF8);
        }

        /// <summary>
        /// Copies an existing file to a new file.
        /// </summary>
        /// <param name="source">The file to copy.</param>
        /// <param name="destination">The name of the destination file. This cannot be a directory.</param>
        /// <param name="failonexist">If true and the destination exists, the copy fails; otherwise the destination is overwritten.</param>
        private void CopyFile(string source, string destination, bool failonexist)
        {
            if (Interop.CopyFile(LongHelper.GetLongWin32Path(source),
                               LongHelper.GetLongWin32Path(destination),
                               failonexist) == false)
            {
                LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(source));
            }
        }

        /// <summary>
        /// Decrypts a file that was encrypted by the current account using the Encrypt method.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        public void Decrypt(string path)
        {
            LongHelper.DecryptFile(path);
        }

        /// <summary>
        /// Delete the specified file.
        /// </summary>
        /// <param name="path">The file to be deleted.</param>
        /// <returns>true on successful deletion, else false.</returns>
        public bool Delete(string path)
        {
            return this.DeleteFile(path);
        }

        /// <summary>
        /// Encrypts a file so that only the account used to encrypt the file can decrypt it.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        public void Encrypt(string path)
        {
            this.EncryptFile(path);
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="path">The file to check.</param>
        /// <returns>true if the caller has the required permissions and path contains the name of an existing file; otherwise, false.</returns>
        public bool Exists(string path)
        {
            return LongHelper.PathExists(LongHelper.GetLongWin32Path(path));
        }

        /// <summary>
        /// Throws if the fileInfo is not a valid file info.
        /// </summary>
        /// <param name="fileInfo">The file information</param>
        /// <exception cref="System.IO.FileNotFoundException">If the file does not exist.</exception>
        void ThrowIfFileNotFound(LongFileInfo fileInfo)
        {
            if (fileInfo.Attributes == 0)
            {
                throw new FileNotFoundException(string.Format(PathResources.FileNotFound, fileInfo.FullName), fileInfo.FullName);
            }
        }

        /// <summary>
        /// Gets the attributes of the file on the path.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The attributes of the file on the path.</returns>
        public FileAttributes GetAttributes(string path)
        {
            LongFileInfo info = new LongFileInfo(path);
            this.ThrowIfFileNotFound(info);
            return info.Attributes;
        }

        /// <summary>
        /// Gets the creation date and time of a file.
        /// </summary>
        /// <param name="path">The file for which to obtain creation date and time information.</param>
        /// <returns>A DateTime structure set to the creation date and time for the specified file. This value 
        /// is expressed in local time.</returns>
        public DateTime GetCreationTime(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.CreationTime;
        }

        /// <summary>
        /// Gets the creation date and time, in Coordinated Universal Time (UTC) format, of a file.
        /// </summary>
        /// <param name="path">The file for which to obtain creation date and time information.</param>
        /// <returns>A DateTime structure set to the creation date and time for the specified file. This value 
        /// is expressed in UTC time.</returns>
        public DateTime GetCreationTimeUtc(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.CreationTimeUtc;
        }

        /// <summary>
        /// Gets the date and time, in local time, that an application last accessed a file.
        /// </summary>
        /// <param name="path">The file for which to obtain access date and time information.</param>
        /// <returns>A DateTime structure set to the last access date and time for the specified file. 
        /// This value is expressed in local time.</returns>
        public DateTime GetLastAccessTime(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.LastAccessTime;
        }

        /// <summary>
        /// Gets the date and time, in Coordinated Universal Time (UTC) format, that an application 
        /// last accessed a file.
        /// </summary>
        /// <param name="path">The file for which to obtain access date and time information.</param>
        /// <returns>A DateTime structure set to the last access date and time for the specified file. 
        /// The value is expressed in UTC time.</returns>
        public DateTime GetLastAccessTimeUtc(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.LastAccessTimeUtc;
        }

        /// <summary>
        /// Gets the date and time that the specified file or directory was last written to.
        /// </summary>
        /// <param name="path">The file or directory for which to obtain write date and time information.</param>
        /// <returns>A DateTime structure set to the date and time that the specified file or directory was last written to. 
        /// This value is expressed in local time.</returns>
        public DateTime GetLastWriteTime(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.LastWriteTime;
        }

        /// <summary>
        /// Gets the date and time, in coordinated universal time (UTC), that the specified file was last written to.
        /// </summary>
        /// <param name="path">The file for which to obtain write date and time information.</param>
        /// <returns>A DateTime structure set to the date and time the file was last written to. 
        /// This value is expressed as UTC time.</returns>
        public DateTime GetLastWriteTimeUtc(string path)
        {
            LongFileInfo info = new LongFileInfo(path);

            return info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Deletes the specified file. An exception is not thrown if the specified file does not exist.
        /// </summary>
        /// <param name="path">The name of the file to be deleted.</param>
        /// <returns>If the delete operation succeed, return true. Otherwise, return false.</returns>
        private bool DeleteFile(string path)
        {
            bool rtn = false;
            string newPath = LongHelper.GetLongWin32Path(path);

            // if the specified file exists, delete it.
            if (Interop.DeleteFile(newPath))
            {
                rtn = true;
            }
            else
            {
                bool success = Interop.SetFileAttributes(newPath, Interop.FileAttributes.Normal);

                if (!success && !LongHelper.PathExists(newPath))
                {
                    return true;
                }

                rtn = Interop.DeleteFile(newPath);
                if (!rtn)
                {
                    LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(path));
                }
            }

            return rtn;
        }

        /// <summary>
        /// Encrypts a file so that only the account used to encrypt the file can decrypt it.
        /// </summary>
        /// <param name="path">A Path to a file to encrypt.</param>
        /// <returns>True if succeed; else false.</returns>
        public bool EncryptFile(string path)
        {
            bool rtn = Interop.EncryptFile(path);
            if (!rtn)
            {
                LongHelper.ThrowExceptionForHR(LongPath.GetNormalPath(path));
            }

            return rtn;
        }

        /// <summary>
        /// Moves a specified file to a new location,
        /// </summary>
        /// <param name="source">The name of the file to move.</param>
        /// <param name="destination">The new path for the file.</param>
        /// <returns>If the move operation succeed, return true.</returns>
        public bool Move(string source, string destination)
        {
            string sourceLongPath = LongHelper.GetLongWin32Path(source);
            string destLongPath = LongHelper.GetLongWin32Path(destination);

            // When the source and destination has the same driver letter
            if (LongPath.GetPathRoot(sourceLongPath).ToLower().Equals(LongPath.GetPathRoot(destLongPath).ToLower()))
            {
                bool moved = Interop.MoveFile(sourceLongPath, destLongPath);
                if (!moved)
                {
                    LongHelper.ThrowExceptionForHR(LongHelper.GetNormalPath(destination));
                }

                return moved;
            }

            // When source and destination has different driver letter
            // the way to move file should be:
            //      copy, then delete.
            this.CopyFile(sourceLongPath, destLongPath, false);
            this.DeleteFile(sourceLongPath);

            return true;
        }

        /// <summary>
        /// Initializes a new instance of the FileStream class with the specified path, creation mode, read/write permission, and sharing permission.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A FileMode constant that determines how to open or create the file.</param>
        /// <returns>A FileStream object.</returns>
        public FileStream Open(string path, FileMode mode)
        {
            FileStream fs = new FileStream(LongHelper.CreateFile(path, FileAccess.ReadWrite, FileShare.Read, mode), FileAccess.ReadWrite);
            return fs;
        }

        /// <summary>
        /// Initializes a new instance of the FileStream class with the specified path, creation mode, read/write or write permission, and sharing permission.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A FileMode constant that determines how to open or create the file.</param>
        /// <param name="access">A FileAccess constant that determines how the file can be accessed by the FileStream object. This also determines the values returned by the CanRead and CanWrite properties of the FileStream object.</param>
        /// <returns>A FileStream object.</returns>
        public FileStream Open(string path, FileMode mode, FileAccess access)
        {
            FileStream fs = new FileStream(LongHelper.CreateFile(path, access, FileShare.Read, mode), access);
            return fs;
        }

        /// <summary>
        /// Initializes a new instance of the FileStream class with the specified path, creation mode, read/write or write permission, and a sharing permission.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A FileMode constant that determines how to open or create the file.</param>
        /// <param name="access">A FileAccess constant that determines how the file can be accessed by the FileStream object. This also determines the values returned by the CanRead and CanWrite properties of the FileStream object.</param>
        /// <param name="share">A FileShare constant that determines how the file will be shared by processes.</param>
        /// <returns>A FileStream object.</returns>
        public FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            FileStream fs = new FileStream(LongHelper.CreateFile(path, access, share, mode), access);
            return fs;
        }

        /// <summary>
        /// Opens an existing file for reading.
        /// </summary>
        /// <param name="path">The file to be opened for reading.</param>
        /// <returns>A read-only System.IO.FileStream object stream that contains the contents of the specified file.</returns>
        public FileStream OpenRead(string path)
        {
            FileStream fs = new FileStream(LongHelper.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open), System.IO.FileAccess.Read);
            return fs;
        }

        /// <summary>
        /// Opens an existing UTF-8 encoded text file for reading.
        /// </summary>
        /// <param name="path">The file to be opened for reading.</param>
        /// <returns>A StreamReader on the specified path.</returns>
        public StreamReader OpenText(string path)
        {
            return new StreamReader(new FileStream(LongHelper.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open), System.IO.FileAccess.Read),
                System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Opens a file in write-only mode.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <returns>A System.IO.FileStream object stream on the specified path.</returns>
        public FileStream OpenWrite(string path)
        {
            return new FileStream(LongHelper.CreateFile(path, FileAccess.Write, FileShare.None, FileMode.OpenOrCreate), System.IO.FileAccess.Write);
        }

        /// <summary>
        /// Opens a text file, reads all lines of the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <returns>A string array containing all lines of the file.</returns>
        public string[] ReadAllLines(string path)
        {
            return this.ReadAllLines(path, Encoding.UTF8);
        }

        /// <summary>
        /// Opens a text file, reads all lines of the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <param name="encoding">The encoding applied to the contents of the file.</param>
        /// <returns>A string array containing all lines of the file, or null if the file is empty.</returns>
        public string[] ReadAllLines(string path, Encoding encoding)
        {
            using (FileStream file = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open),
                FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(file, encoding))
                {
                    var list = new List<string>();
                    if (reader.EndOfStream)
                    {
                        return null;
                    }

                    while (!reader.EndOfStream)
                    {
                        list.Add(reader.ReadLine());
                    }                    
                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the lines of a file.
        /// </summary>
        /// <param name="path">The file to read.</param>
        /// <returns>All lines of the file.</returns>
        public IEnumerable<string> ReadLines(string path)
        {
            using (FileStream fs = new FileStream(LongHelper.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open), FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        yield return sr.ReadLine();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a text file, reads all the text in the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <returns>A string containing all text in the file.</returns>
        public string ReadAllText(string path)
        {
            return this.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// Opens a text file, reads all the text in the file with the specified encoding, and then closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <param name="encoding">The encoding applied to the contents of the file.</param>
        /// <returns>A string containing all text in the file.</returns>
        public string ReadAllText(string path, Encoding encoding)
        {
            using (FileStream file = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open),
                FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(file, encoding ?? Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Sets the specified file atttributes of the file on the specified path.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="fileattributes">The file attributes.</param>
        public void SetAttributes(string path, FileAttributes fileattributes)
        {
            LongFileInfo info = new LongFileInfo(path);
            info.Attributes = fileattributes;
        }

        /// <summary>
        /// Sets the date and time the file was created.
        /// </summary>
        /// <param name="path">The file for which to set the creation date and time information.</param>
        /// <param name="time">A DateTime containing the value to set for the creation date and time of path. This value is expressed in local time.</param>
        public void SetCreationTime(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.CreationTime = time;
        }

        /// <summary>
        /// Sets the date and time, in Coordinated Universal Time (UTC) format, that the file was created.
        /// </summary>
        /// <param name="path">The file for which to set the creation date and time information.</param>
        /// <param name="time">A DateTime containing the value to set for the creation date and time of path. This value is expressed in UTC time.</param>
        public void SetCreationTimeUtc(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.CreationTimeUtc = time;
        }

        /// <summary>
        /// Sets the date and time that the specified file was last accessed.
        /// </summary>
        /// <param name="path">The file for which to set the access date and time information.</param>
        /// <param name="time">An object that contains the value to set for the access date and time of the file. This value is expressed in local time.</param>
        public void SetLastAccessTime(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.LastAccessTime = time;
        }

        /// <summary>
        /// Sets the date and time, in Coordinated Universal Time (UTC) format, that the specified file was last accessed.
        /// </summary>
        /// <param name="path">The file for which to set the access date and time information.</param>
        /// <param name="time">An object that contains the value to set for the access date and time of the file. This value is expressed in UTC time.</param>
        public void SetLastAccessTimeUtc(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.LastAccessTimeUtc = time;
        }

        /// <summary>
        /// Sets the date and time that the specified file was last written to.
        /// </summary>
        /// <param name="path">The file for which to set the date and time information.</param>
        /// <param name="time">An object that contains the value to set for the date and time information of path. This value is expressed in local time.</param>
        public void SetLastWriteTime(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.LastWriteTime = time;
        }

        /// <summary>
        /// Sets the date and time, in Coordinated Universal Time (UTC) format, that the specified file was last written to.
        /// </summary>
        /// <param name="path">The file for which to set the date and time information.</param>
        /// <param name="time">An object that contains the value to set for the date and time information of path. This value is expressed in UTC time.</param>
        public void SetLastWriteTimeUtc(string path, DateTime time)
        {
            LongFileInfo info = new LongFileInfo(path);

            info.LastWriteTimeUtc = time;
        }

        /// <summary>
        /// Creates a new file, writes the specified byte array to the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="bytes">The bytes to write to the file.</param>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            using (FileStream stream = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Write, FileShare.None, FileMode.Create),
                System.IO.FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(bytes);
                }
            }
        }

        /// <summary>
        /// Creates a new file with the specified name, writes the specified 
        /// string array to the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to overwrite.</param>
        /// <param name="contents">The string array to write to the file.</param>
        public void WriteAllLines(string path, string[] contents)
        {
            this.WriteAllLines(path, contents, Encoding.UTF8);
        }

        /// <summary>
        /// Creates a new file, write the specified string to the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The string to write to the file.</param>
        public void WriteAllText(string path, string contents)
        {
            this.WriteAllText(path, contents, Encoding.UTF8);
        }

        /// <summary>
        /// Creates a new file with the specified encoding, writes the specified 
        /// string to the file, and then closes the file.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The string to write to the file.</param>
        /// <param name="encoding">An System.Text.Encoding object that represents the character encoding applied to the string.</param>
        public void WriteAllText(string path, string contents, Encoding encoding)
        {
            using (FileStream file = new FileStream(
                LongHelper.CreateFile(path, FileAccess.Write, FileShare.None, FileMode.Create),
                FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(file, encoding))
                {
                    writer.Write(contents);
                }
            }
        }
        #endregion
    }
}
