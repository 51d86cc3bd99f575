/*
 * Produces .ico file bytes from Windows icons. The source is an icon taken from a file with
 * ExtractIconEx, the shell's icon for a file or extension via SHGetFileInfo, or a filtered copy of
 * existing .ico bytes. Icon handles become PNG images, one per requested size, each prefixed by a
 * 16-byte directory entry. WriteIcon then writes the 6-byte header, the entries with computed
 * offsets, and the image data. Native icon handles are destroyed in ToIconBytes, and when no image
 * results, null is returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ELROVAN.OperatingSystem.FileSystem.Links
{
    /// <summary>
    /// Gets icons as .ico file bytes holding one image per requested size (16 = small, 32 = large shell icon).
    /// Returns null when there is no icon.
    /// </summary>
    public static class IconExtractor
    {
        /// <summary>
        /// SHGFI_LARGEICON is zero, so SHGFI_ICON returns the large icon whenever SHGFI_SMALLICON
        /// is absent.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Layout and fixed string lengths must match the native SHFILEINFOW, since its size is
        /// passed to SHGetFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Gets the icon at <paramref name="index"/> of a file (exe, dll, ico), or else the shell's icon for the file.
        /// </summary>
        public static byte[] GetIconForFile(string file, int index, int[] sizes)
        {
            if (string.IsNullOrEmpty(file) || !(File.Exists(file) || Directory.Exists(file)))
            {
                return null;
            }

            // One-element arrays ask ExtractIconEx for one large and one small icon at index. A
            // return above zero means at least one was extracted.
            var large = new IntPtr[1];
            var small = new IntPtr[1];
            if (ExtractIconEx(file, index, large, small, 1) > 0)
            {
                // Sizes up to 16 use the small handle and larger ones the large handle. Both
                // handles are passed so ToIconBytes destroys them.
                return ToIconBytes(sizes, size => size <= 16 ? small[0] : large[0], large[0], small[0]);
            }

            // With no icon at that index, fall back to the shell's icon, using flags 0 so the real
            // file is examined.
            return FromShell(file, 0, sizes);
        }

        /// <summary>
        /// Gets the shell's icon for files with an extension (e.g. ".txt").
        /// </summary>
        public static byte[] GetIconFromFiletype(string extension, int[] sizes)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }

            // SHGFI_USEFILEATTRIBUTES makes the shell answer from the extension and
            // FILE_ATTRIBUTE_NORMAL alone, without any file existing.
            return FromShell(extension, SHGFI_USEFILEATTRIBUTES, sizes);
        }

        /// <summary>
        /// Keeps the images of an .ico file whose width is one of <paramref name="sizes"/>.
        /// </summary>
        public static byte[] GetSubIconBytes(byte[] iconBytes, int[] sizes)
        {
            if (iconBytes == null || iconBytes.Length < 6)
            {
                return null;
            }

            var images = new List<byte[]>();
            // The image count is the 16-bit value at byte 4, after the reserved and type fields.
            int count = BitConverter.ToUInt16(iconBytes, 4);
            for (int i = 0; i < count; i++)
            {
                // 16-byte directory entries follow the 6-byte header, so entry 1 starts at byte
                // 22. A width byte of 0 stands for 256, and bytes 8 and 12 hold the image length
                // and its file offset.
                int entry = 6 + i * 16;
                int width = iconBytes[entry] == 0 ? 256 : iconBytes[entry];
                int length = BitConverter.ToInt32(iconBytes, entry + 8);
                int offset = BitConverter.ToInt32(iconBytes, entry + 12);
                // Images that run past the end of the input are skipped. The old directory entry
                // is kept, and WriteIcon replaces its offset.
                if (sizes.Contains(width) && offset + length <= iconBytes.Length)
                {
                    var data = new byte[length];
                    Array.Copy(iconBytes, offset, data, 0, length);
                    var header = new byte[16];
                    Array.Copy(iconBytes, entry, header, 0, 16);
                    images.Add(Combine(header, data));
                }
            }

            return images.Count == 0 ? null : WriteIcon(images);
        }

        private static byte[] FromShell(string path, uint flags, int[] sizes)
        {
            var info = new SHFILEINFO();
            uint size = (uint)Marshal.SizeOf(info);
            // The same info struct is reused, and hIcon is read right after each call. A zero
            // return leaves that handle as zero.
            var large = SHGetFileInfo(path, FILE_ATTRIBUTE_NORMAL, ref info, size, SHGFI_ICON | SHGFI_LARGEICON | flags) != IntPtr.Zero ? info.hIcon : IntPtr.Zero;
            var small = SHGetFileInfo(path, FILE_ATTRIBUTE_NORMAL, ref info, size, SHGFI_ICON | SHGFI_SMALLICON | flags) != IntPtr.Zero ? info.hIcon : IntPtr.Zero;
            return ToIconBytes(sizes, s => s <= 16 ? small : large, large, small);
        }

        // Builds the .ico (PNG images) and destroys the icon handles.
        private static byte[] ToIconBytes(int[] sizes, Func<int, IntPtr> handleForSize, params IntPtr[] handles)
        {
            try
            {
                var entries = new List<byte[]>();
                foreach (int size in sizes)
                {
                    IntPtr handle = handleForSize(size);
                    // A size with no handle is skipped, so the result can hold fewer images than
                    // sizes asked.
                    if (handle == IntPtr.Zero)
                    {
                        continue;
                    }

                    // Icon.FromHandle does not take ownership of the handle, hence the DestroyIcon
                    // in finally. The bitmap is scaled to size by size, so 48 is drawn up from the
                    // 32-pixel large icon.
                    using (var icon = Icon.FromHandle(handle))
                    using (var source = icon.ToBitmap())
                    using (var bitmap = new Bitmap(source, size, size))
                    using (var png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        var header = new byte[16];
                        // Directory entry: width and height bytes (256 stored as 0), planes 1 at
                        // byte 4, 32 bits per pixel at byte 6, and the PNG length at byte 8. The
                        // offset at byte 12 is left for WriteIcon.
                        header[0] = (byte)(size >= 256 ? 0 : size);
                        header[1] = header[0];
                        header[4] = 1;
                        header[6] = 32;
                        BitConverter.GetBytes((int)png.Length).CopyTo(header, 8);
                        entries.Add(Combine(header, png.ToArray()));
                    }
                }

                return entries.Count == 0 ? null : WriteIcon(entries);
            }
            finally
            {
                // Distinct keeps one handle from being destroyed twice when large and small hold
                // the same value.
                foreach (var handle in handles.Where(h => h != IntPtr.Zero).Distinct())
                {
                    DestroyIcon(handle);
                }
            }
        }

        // Each entry: its 16-byte directory entry followed by the image data; the offsets are filled in here.
        private static byte[] WriteIcon(List<byte[]> entries)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Header: reserved 0, type 1 for icon, then the image count.
                writer.Write((ushort)0);
                writer.Write((ushort)1);
                writer.Write((ushort)entries.Count);
                // Image data starts after the header and all entries. Example: two images of 1000
                // and 3000 bytes get offsets 38 and 1038.
                int offset = 6 + 16 * entries.Count;
                foreach (var entry in entries)
                {
                    writer.Write(entry, 0, 12);
                    writer.Write(offset);
                    offset += entry.Length - 16;
                }

                // Data is written in the same order as the entries, so the computed offsets line
                // up.
                foreach (var entry in entries)
                {
                    writer.Write(entry, 16, entry.Length - 16);
                }

                return stream.ToArray();
            }
        }

        private static byte[] Combine(byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }
    }
}
