/*
 * Reads a shell link file through the shell's own COM link object and exposes its target,
 * arguments, working folder and icon location. The constructor creates the COM object, casts it to
 * the link interface and loads the file read-only through IPersistFile. Each property getter then
 * fills a fresh fixed-size buffer through one interface call and returns the text. All properties
 * share the one loaded object, so they must be read before Dispose, which releases it and clears
 * the reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace ELROVAN.OperatingSystem.FileSystem.Links
{
    /// <summary>
    /// Reads a shell link (.lnk) through the shell's IShellLink object.
    /// </summary>
    public class ShellLink : IDisposable
    {
        /// <summary>
        /// Buffer capacity in characters for path-like values; it is passed as the cch argument, so
        /// the shell writes at most this many characters.
        /// </summary>
        private const int MAX_PATH = 260;
        /// <summary>
        /// Mode passed to IPersistFile.Load; read access is enough because nothing is saved back.
        /// </summary>
        private const int STGM_READ = 0;
        /// <summary>
        /// The loaded link, shared by every property; null after Dispose.
        /// </summary>
        private IShellLinkW _link;

        /// <summary>
        /// Load raises a COMException when the file cannot be read as a link, because interop turns
        /// a failed HRESULT into an exception.
        /// </summary>
        public ShellLink(string linkFile)
        {
            // Creating the ComImport class makes the COM object from its class GUID, and the cast
            // asks that object for the IShellLinkW interface.
            _link = (IShellLinkW)new CShellLink();
            ((IPersistFile)_link).Load(linkFile, STGM_READ);
        }

        /// <summary>
        /// Gets or sets the target path (set changes the loaded link only; it is not saved).
        /// </summary>
        public string Target
        {
            get
            {
                var buffer = new StringBuilder(MAX_PATH);
                // IntPtr.Zero means no find-data structure is wanted back, and 0 passes no path
                // flags.
                _link.GetPath(buffer, buffer.Capacity, IntPtr.Zero, 0);
                return buffer.ToString();
            }

            set
            {
                _link.SetPath(value);
            }
        }

        public string Arguments
        {
            get
            {
                var buffer = new StringBuilder(1024);
                _link.GetArguments(buffer, buffer.Capacity);
                return buffer.ToString();
            }
        }

        public string WorkingDirectory
        {
            get
            {
                var buffer = new StringBuilder(MAX_PATH);
                _link.GetWorkingDirectory(buffer, buffer.Capacity);
                return buffer.ToString();
            }
        }

        public string IconPath
        {
            get
            {
                var buffer = new StringBuilder(MAX_PATH);
                // The icon index is discarded here. Environment variables are expanded because
                // icon locations are often stored as %SystemRoot%-style paths, which File.Exists
                // would not resolve.
                _link.GetIconLocation(buffer, buffer.Capacity, out _);
                return Environment.ExpandEnvironmentVariables(buffer.ToString());
            }
        }

        /// <summary>
        /// Calls GetIconLocation again and keeps only the index; the path buffer is thrown away.
        /// </summary>
        public int IconIndex
        {
            get
            {
                var buffer = new StringBuilder(MAX_PATH);
                _link.GetIconLocation(buffer, buffer.Capacity, out var index);
                return index;
            }
        }

        /// <summary>
        /// Safe to call twice, because the second call finds the reference already cleared.
        /// </summary>
        public void Dispose()
        {
            if (_link != null)
            {
                Marshal.ReleaseComObject(_link);
                _link = null;
            }
        }

        /// <summary>
        /// Empty on purpose: the GUID only selects the COM class to create, and every call goes
        /// through the interface.
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        /// <summary>
        /// Calls bind by position in the native method table, so these members must stay in exactly
        /// this order and count; moving or dropping one would make later calls reach the wrong
        /// native method.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }
}
