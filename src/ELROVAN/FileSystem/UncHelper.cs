using System;
using System.Runtime.InteropServices;
using GalvoMex;
using System.IO;

namespace ELROVAN.FileSystem
{
    public static class UncHelper
    {
        const int MAX_PATH = 260;
        const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        const int REMOTE_NAME_INFO_LEVEL = 2;

        [DllImport("mpr", CharSet = CharSet.Auto)]
        static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, IntPtr lpBuffer, ref int lpBufferSize);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct UNIVERSALNAMEINFO
        {
            public IntPtr lpUniversalName;
        }

        private enum WNetGetUniversalNameError : int
        {
            RESULT_OK = 0,
            ERROR_NOT_SUPPORTED = 50,
            ERROR_MORE_DATA = 234,
            ERROR_BAD_DEVICE = 1200,
            ERROR_CONNECTION_UNAVAIL = 1201,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
            ERROR_EXTENDED_ERROR = 1208,
            ERROR_NO_NETWORK = 1222,
            ERROR_NOT_CONNECTED = 2250,
        }

        public static string NetGetUniversalName(string path)
        {
            string universalPath = "";

            int bufferSize = 0;
            IntPtr pUniversalNameInfo = IntPtr.Zero;

            try
            {
                //we need to get FileInfo type object because
                //file for which we want universal path may not yet exist
                FileSystemInfo info = new FileInfo(path);

                //we need to allocate buffer. file path will be appended
                //to structure size. so we have to compute the buffer size.
                bufferSize = MAX_PATH + info.Name.Length;

                pUniversalNameInfo = Marshal.AllocHGlobal(bufferSize);

                //get the universal path into buffer
                int result = WNetGetUniversalName(path, UNIVERSAL_NAME_INFO_LEVEL, pUniversalNameInfo, ref bufferSize);
                if (result == (int)WNetGetUniversalNameError.ERROR_MORE_DATA)
                {
                    //buffer was too small, bufferSize now holds the required size
                    Marshal.FreeHGlobal(pUniversalNameInfo);
                    pUniversalNameInfo = IntPtr.Zero;
                    pUniversalNameInfo = Marshal.AllocHGlobal(bufferSize);
                    result = WNetGetUniversalName(path, UNIVERSAL_NAME_INFO_LEVEL, pUniversalNameInfo, ref bufferSize);
                }
                if (result == (int)WNetGetUniversalNameError.RESULT_OK)
                {
                    universalPath = Marshal.PtrToStringAuto(((UNIVERSALNAMEINFO) Marshal.PtrToStructure(pUniversalNameInfo, typeof (UNIVERSALNAMEINFO))).lpUniversalName);
                }
                else
                {
                    // path is not accessible over network, should be local path
                    universalPath = path;
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError(ex.Message);
            }
            finally
            {
                if (pUniversalNameInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pUniversalNameInfo);
                }
            }
            return universalPath;
        }
    }
}
