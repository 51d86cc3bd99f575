internal class ji
    {
        private int[] values;
        private int count;

        public int asz
        {
            get
            {
                return count;
            }
        }

        [System.Runtime.CompilerServices.IndexerName("ata")]
        public int this[int index]
        {
            get
            {
                return values[index];
            }
        }

        public ji()
        {
            values = new int[16];
        }

        public int arb(int value)
        {
            if (count == values.Length)
            {
                int[] grown = new int[count * 2];
                System.Array.Copy((System.Array)values, 0, (System.Array)grown, 0, count);
                values = grown;
            }
            values[count] = value;
            return count++;
        }

        public int[] arc()
        {
            int[] result = new int[count];
            System.Array.Copy((System.Array)values, 0, (System.Array)result, 0, count);
            return result;
        }
    }
internal sealed class jk
    {
        internal bool arf;
        internal ushort arh;
        internal jk ari, arj;
    }
internal sealed class jl
    {
        internal jk ark, arl;
    }
internal sealed class jm
    {
        public static void arm(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[4096];
            jn inflater = new jn(input);
            int read;
            while ((read = inflater.arz(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public sealed class jn
        {
            private jm.BitReader reader;

            private jl trees;

            private bool lastBlock;

            private int storedRemaining;

            private long blockStart;

            private long blockEnd;

            private bool finished;

            private int pendingLength;

            private bool blockDone;

            private jm.HistoryWindow window = new jm.HistoryWindow(32769);

            private int blockType = -1, matchDistance = -1;

            public jn(System.IO.Stream stream)
            {
                this.reader = new jm.BitReader(stream);
            }

            public int arz(byte[] buffer, int offset, int count)
            {
                if (count == 0 || finished)
                {
                    return 0;
                }
                int total = 0;
                while (total < count)
                {
                    while (blockType < 0 && !finished)
                    {
                        finished = !ReadBlockHeader();
                    }
                    if (finished)
                    {
                        break;
                    }
                    int read = ReadBlockData(buffer, offset + total, count - total);
                    if (read <= 0)
                    {
                        blockType = -1;
                    }
                    else
                    {
                        total += read;
                    }
                }
                return total;
            }

            private bool ReadBlockHeader()
            {
                if (lastBlock)
                {
                    return false;
                }
                blockStart = reader.BitPosition;
                lastBlock = reader.ReadBits(1) > 0;
                blockType = reader.ReadBits(3);
                if (blockType == 4)
                {
                    reader.AlignToByte();
                    storedRemaining = reader.ReadBits(16) ^ 11684;
                    trees = null;
                    blockDone = true;
                }
                else if (blockType == 1)
                {
                    storedRemaining = 0;
                    trees = je.apx;
                    blockDone = false;
                }
                else if (blockType == 5)
                {
                    jj[] literalCodes, distanceCodes;
                    ReadDynamicTrees(reader, out literalCodes, out distanceCodes);
                    storedRemaining = 0;
                    trees = je.aqh(literalCodes, distanceCodes);
                    blockDone = false;
                }
                blockEnd = reader.BitPosition;
                return true;
            }

            private int ReadBlockData(byte[] buffer, int offset, int count)
            {
                int start = offset;
                if (blockType == 4)
                {
                    if (storedRemaining > 0)
                    {
                        int length = System.Math.Min(count, storedRemaining);
                        reader.ReadBytes(buffer, offset, length);
                        window.Write(buffer, offset, length);
                        storedRemaining -= length;
                        count -= length;
                        offset += length;
                    }
                }
                else if (!blockDone)
                {
                    if (pendingLength > 0)
                    {
                        CopyMatch(buffer, ref offset, ref count);
                    }
                    while (count > 0)
                    {
                        int symbol = DecodeSymbol(reader, trees.ark);
                        blockDone = (0x100 == symbol);
                        if (blockDone)
                        {
                            break;
                        }
                        if (symbol < 256)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count--;
                        }
                        else if (symbol <= 285)
                        {
                            int length = ReadLength(reader, symbol);
                            int distance = ReadDistance(reader, trees.arl);
                            matchDistance = distance;
                            pendingLength = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    }
                }
                blockEnd = reader.BitPosition;
                return offset - start;
            }

            private void CopyMatch(byte[] buffer, ref int offset, ref int count)
            {
                int remaining = System.Math.Min(pendingLength, count);
                count -= remaining;
                pendingLength -= remaining;
                byte[] chunk = window.ReadBack(matchDistance, System.Math.Min(remaining, matchDistance));
                while (remaining > chunk.Length)
                {
                    System.Array.Copy((System.Array)chunk, 0, (System.Array)buffer, offset, chunk.Length);
                    offset += chunk.Length;
                    remaining -= chunk.Length;
                    window.Write(chunk, 0, chunk.Length);
                }
                System.Array.Copy((System.Array)chunk, 0, (System.Array)buffer, offset, remaining);
                offset += remaining;
                window.Write(chunk, 0, remaining);
            }

            public bool asd(int count)
            {
                byte[] buffer = new byte[1024];
                int read;
                while (count > 0 && (read = arz(buffer, 0, System.Math.Min(1024, count))) > 0)
                {
                    count -= read;
                }
                return count <= 0;
            }

            public void ase()
            {
                byte[] buffer = new byte[1024];
                while (arz(buffer, 0, 1024) > 0)
                {
                }
            }

            private static int DecodeSymbol(jm.BitReader reader, jk node)
            {
                while (node != null && node.arf)
                {
                    node = reader.ReadBits(1) > 0 ? node.arj : node.ari;
                }
                return (int)node.arh;
            }

            private static int ReadLength(jm.BitReader reader, int symbol)
            {
                int baseLength, extraBits;
                je.aqk(symbol, out baseLength, out extraBits);
                if (extraBits <= 0)
                {
                    return baseLength;
                }
                return baseLength + reader.ReadBits(extraBits);
            }

            private static int ReadDistance(jm.BitReader reader, jk tree)
            {
                int symbol = DecodeSymbol(reader, tree);
                int distance = je.aqb[symbol];
                int extraBits = je.aqc[symbol];
                if (extraBits <= 0)
                {
                    return distance;
                }
                return distance + reader.ReadBits(extraBits);
            }

            private void ReadDynamicTrees(jm.BitReader reader, out jj[] literalCodes, out jj[] distanceCodes)
            {
                int literalCount = reader.ReadBits(5) + 257;
                int distanceCount = reader.ReadBits(5) + 1;
                int codeLengthCount = reader.ReadBits(4) + 4;
                int[] order = je.apy;
                int[] codeLengths = new int[19];
                for (int index = 0; index < codeLengthCount; index++)
                {
                    codeLengths[order[index]] = reader.ReadBits(3);
                }
                jk codeLengthTree = je.aqi(je.aqf(codeLengths));
                int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
                literalCodes = new jj[literalCount];
                for (int index = 0; index < literalCount; index++)
                {
                    literalCodes[index].are = lengths[index];
                }
                je.aqg(literalCodes);
                distanceCodes = new jj[distanceCount];
                for (int index = 0; index < distanceCount; index++)
                {
                    distanceCodes[index].are = lengths[index + literalCount];
                }
                je.aqg(distanceCodes);
            }

            private static int[] ReadCodeLengths(jm.BitReader reader, jk tree, int count)
            {
                int[] lengths = new int[count];
                int index = 0;
                while (index < count)
                {
                    int symbol = DecodeSymbol(reader, tree);
                    if (symbol < 16)
                    {
                        lengths[index] = symbol;
                    }
                    else if (symbol == 16)
                    {
                        int repeat = reader.ReadBits(2) + 3;
                        for (int i = 0; i < repeat; i++)
                        {
                            lengths[index + i] = lengths[index - 1];
                        }
                        index += repeat - 1;
                    }
                    else if (symbol == 17)
                    {
                        int zeros = reader.ReadBits(3) + 3;
                        index += zeros - 1;
                    }
                    else if (symbol == 18)
                    {
                        int zeros = reader.ReadBits(7) + 11;
                        index += zeros - 1;
                    }
                    index++;
                }
                return lengths;
            }
        }
        private sealed class BitReader
        {
            private uint bitBuffer;

            private int bitOffset;

            private int bitCount;

            private System.IO.Stream stream;

            internal long BitPosition;

            internal BitReader(System.IO.Stream stream)
            {
                this.stream = stream;
            }

            internal int ReadBits(int count)
            {
                BitPosition += count;
                int needed = count - (bitCount - bitOffset);
                for (; needed > 0; needed -= 8)
                {
                    bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                    bitCount += 8;
                }
                int value = (int)(bitBuffer >> bitOffset) & (1 << count) - 1;
                bitOffset += count;
                if (bitCount == bitOffset)
                {
                    bitCount = bitOffset = 0;
                    bitBuffer = 0;
                    return value;
                }
                if (bitOffset >= 8)
                {
                    bitBuffer >>= bitOffset;
                    bitCount -= bitOffset;
                    bitOffset = 0;
                }
                return value;
            }

            internal void AlignToByte()
            {
                if (bitCount != bitOffset)
                {
                    BitPosition += bitCount - bitOffset;
                }
                bitCount = bitOffset = 0;
                bitBuffer = 0;
            }

            internal void ReadBytes(byte[] buffer, int offset, int count)
            {
                int read = stream.Read(buffer, offset, count);
                BitPosition += read << 3;
            }
        }
        private sealed class HistoryWindow
        {
            private byte[] buffer;

            private int position;

            internal int Size;

            internal long TotalWritten;

            internal HistoryWindow(int size)
            {
                Size = size;
                buffer = new byte[size];
            }

            internal void WriteByte(byte value)
            {
                buffer[position++] = value;
                if (position >= Size)
                {
                    position = 0;
                }
                TotalWritten++;
            }

            internal void Write(byte[] data, int offset, int count)
            {
                TotalWritten += count;
                if (count >= Size)
                {
                    System.Array.Copy((System.Array)data, offset + count - Size, (System.Array)buffer, 0, Size);
                    position = 0;
                    return;
                }
                if (position + count <= Size)
                {
                    System.Array.Copy((System.Array)data, offset, (System.Array)buffer, position, count);
                    position += count;
                    if (position == Size)
                    {
                        position = 0;
                        return;
                    }
                    return;
                }
                int firstPart = Size - position;
                int secondPart = position + count - Size;
                System.Array.Copy((System.Array)data, offset, (System.Array)buffer, position, firstPart);
                System.Array.Copy((System.Array)data, offset + firstPart, (System.Array)buffer, 0, secondPart);
                position = secondPart;
            }

            internal byte[] ReadBack(int distance, int length)
            {
                byte[] result = new byte[length];
                if (position < distance)
                {
                    int tail = distance - position;
                    if (tail >= length)
                    {
                        System.Array.Copy((System.Array)buffer, Size - tail, (System.Array)result, 0, length);
                        return result;
                    }
                    System.Array.Copy((System.Array)buffer, Size - tail, (System.Array)result, 0, tail);
                    System.Array.Copy((System.Array)buffer, 0, (System.Array)result, tail, length - tail);
                    return result;
                }
                System.Array.Copy((System.Array)buffer, position - distance, (System.Array)result, 0, length);
                return result;
            }
        }
    }
internal struct jj
    {
        public int ard, are;
    }
/// <summary>
/// Tables and Huffman tree building of the <see cref="jm"/> inflater (the deflate length/distance tables).
/// </summary>
internal static class je
    {
        /// <summary>Order in which the code lengths of the code length alphabet are stored.</summary>
        internal static readonly int[] apy = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        /// <summary>Base lengths and extra bits of the length symbols 257..285.</summary>
        private static readonly int[] aqd = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
        private static readonly int[] aqe = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

        /// <summary>Base distances and extra bits of the distance symbols 0..29.</summary>
        internal static readonly int[] aqb = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
        internal static readonly int[] aqc = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

        /// <summary>The fixed literal/length and distance trees.</summary>
        internal static readonly jl apx = aqh(aqf(FixedLengths(288)), aqf(FixedLengths(30)));

        private static int[] FixedLengths(int count)
        {
            int[] lengths = new int[count];
            for (int symbol = 0; symbol < count; symbol++)
            {
                lengths[symbol] = count == 30 ? 5 : symbol < 144 ? 8 : symbol < 256 ? 9 : symbol < 280 ? 7 : 8;
            }
            return lengths;
        }

        internal static void aqk(int symbol, out int baseLength, out int extraBits)
        {
            baseLength = aqd[symbol - 257];
            extraBits = aqe[symbol - 257];
        }

        /// <summary>Makes the canonical codes for the given code lengths.</summary>
        internal static jj[] aqf(int[] lengths)
        {
            jj[] codes = new jj[lengths.Length];
            for (int symbol = 0; symbol < lengths.Length; symbol++)
            {
                codes[symbol].are = lengths[symbol];
            }
            aqg(codes);
            return codes;
        }

        /// <summary>Assigns the canonical code (ard) of every symbol from its length (are).</summary>
        internal static void aqg(jj[] codes)
        {
            int maxBits = 0;
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                maxBits = System.Math.Max(maxBits, codes[symbol].are);
            }
            int[] count = new int[maxBits + 1];
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                if (codes[symbol].are > 0)
                {
                    count[codes[symbol].are]++;
                }
            }
            int[] next = new int[maxBits + 1];
            int code = 0;
            for (int bits = 1; bits <= maxBits; bits++)
            {
                code = (code + count[bits - 1]) << 1;
                next[bits] = code;
            }
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                if (codes[symbol].are > 0)
                {
                    codes[symbol].ard = next[codes[symbol].are]++;
                }
            }
        }

        internal static jl aqh(jj[] literalCodes, jj[] distanceCodes)
        {
            return new jl { ark = aqi(literalCodes), arl = aqi(distanceCodes) };
        }

        /// <summary>Builds the decoding tree: ari follows a 0 bit, arj a 1 bit (most significant code bit first).</summary>
        internal static jk aqi(jj[] codes)
        {
            jk root = new jk { arf = true };
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                int length = codes[symbol].are;
                if (length == 0)
                {
                    continue;
                }
                jk node = root;
                for (int bit = length - 1; bit >= 0; bit--)
                {
                    bool one = ((codes[symbol].ard >> bit) & 1) != 0;
                    jk child = one ? node.arj : node.ari;
                    if (child == null)
                    {
                        child = new jk { arf = bit > 0 };
                        if (one)
                        {
                            node.arj = child;
                        }
                        else
                        {
                            node.ari = child;
                        }
                    }
                    node = child;
                }
                node.arh = (ushort)symbol;
            }
            return root;
        }
    }
namespace ELROVAN.AutomationManager.Cache
{
    public interface IExternalCachedDataProvider
    {
        ELROVAN.AutomationManager.ObjectModel.ComponentProperties.GlobalProperties GlobalProperties { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.ModuleFolderTree ModuleFolderTree { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.ResourceFolderTree ResourceFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Containers.TeamFolderTree TeamFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Containers.ProjectFolderTree ProjectFolderTree { get; }
        ELROVAN.AutomationManager.ObjectModel.Containers.RunbookFolderTree RunbookFolderTree { get; }

        ELROVAN.AutomationManager.ObjectModel.Trusts.TrustDictionary TrustRules { get; }
    }
}
namespace ELROVAN.AutomationManager.Common
{
    [System.Flags]
    public enum OSSuite : uint
    {

        BackOfficeComponentsInstalled = 0x00000004,

        WindowsServerWebEdition = 0x00000400,

        WindowsServerComputeClusterEdition = 0x00004000,

        WindowsServerDatacenterEdition = 0x00000080,

        WindowsServerEnterpriseEdition = 0x00000002,

        WindowsXPEmbedded = 0x00000040,

        WindowsHomeEdition = 0x00000200,

        WindowsSmallBusinessServer = 0x00000001,

        WindowsSmallBusinessRestrictedServer = 0x00000020,

        WindowsStorageServer = 0x00002000
    }
    public static class RegConstants
    {
        /// <summary>
        /// Registry path with application-wide settings.
        /// </summary>
        public const string DISPATCHER_REGKEY = @"SOFTWARE\ELROVAN\AutomationManager\Dispatcher";

        /// <summary>
        /// Registry path with application-wide settings about logging.
        /// </summary>
        public const string REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS = @"Software\ELROVAN\LoggingOptions";

        public const string CONSOLE_REGKEY = @"SOFTWARE\ELROVAN\AutomationManager\WMC";

        /// <summary>
        /// Registry key to store the resource cache path where states will be copied.
        /// </summary>
        public const string REG_VALUENAME_RESOURCECACHEPATH = "ResourceCachePath";

        /// <summary>
        /// Registry key to store the dispatcher port for the master cache.
        /// </summary>
        public const string REG_VALUENAME_MASTERCACHE_DISPATCHERPORT = "MasterCacheDispatcherPort";

        /// <summary>
        /// Registry key to store the dispatcher list for the master cache.
        /// </summary>
        public const string REG_VALUENAME_MASTERCACHE_DISPATCHERLIST = "MasterCacheDispatcherList";

        /// <summary>
        /// Registry key to store the path where transactions will be stored.
        /// </summary>
        public const string REG_VALUENAME_TRANSACTIONSPATH = "TransactionsPath";

        /// <summary>
        /// Registry key to store the segment length for messages.
        /// </summary>
        public const string REG_VALUENAME_SEGMENTLENGTH = "SegmentLength";

        /// <summary>
        /// Registry key to store the maximum simultaneous management connections allowed.
        /// </summary>
        public const string REG_VALUENAME_MAXCONNECTIONS = "MaxConnections";

        /// <summary>
        /// Registry key to store the port used by the dispatcher.
        /// </summary>
        public const string REG_VALUENAME_DISPATCHERPORT = "DispatcherPort";

        /// <summary>
        /// Registry key to store the WebAPI.
        /// </summary>
        public const string REG_VALUENAME_WEBAPI = "WebAPI";

        /// <summary>
        /// Registry key to store the MessagesLoggingFlag.
        /// </summary>
        public const string REG_VALUENAME_SAVEMESSAGESLOG = "SaveMessagesLog";

        /// <summary>
        /// Registry key to store the licensing collection interval.
        /// </summary>
        public const string REG_VALUENAME_LICENSING_COLLECTION_INTERVAL = "LicensingCollectionInterval";

        /// <summary>
        /// Registry key to store the licensing test connection interval.
        /// </summary>
        public const string REG_VALUENAME_LICENSING_TEST_CONNECTION_INTERVAL = "LicensingTestConnectionInterval";
    }
    [System.Flags]
    public enum SVType : uint
    {

        Workstation = 0x00000001,

        Server = 0x00000002,

        SQLServer = 0x00000004,

        DomainCtrl = 0x00000008,

        DomainBakctrl = 0x00000010,

        TimeSource = 0x00000020,

        AFP = 0x00000040,

        Novell = 0x00000080,

        DomainMember = 0x00000100,

        LocalListOnly = 0x40000000,

        PrintQServer = 0x00000200,

        DialinServer = 0x00000400,

        XenixServer = 0x00000800,

        ServerMFPN = 0x00004000,

        NT = 0x00001000,

        WFW = 0x00002000,

        ServerNT = 0x00008000,

        PotentialBrowser = 0x00010000,

        BackupBrowser = 0x00020000,

        MasterBrowser = 0x00040000,

        DomainMaster = 0x00080000,

        DomainEnum = 0x80000000,

        Windows = 0x00400000,

        All = 0x0000FFFF,

        TerminalServer = 0x02000000,

        ClusterNT = 0x01000000,

        ClusterVSNT = 0x04000000
    }

}
namespace ELROVAN.AutomationManager.Common.Interfaces
{
    public interface ICryptoAlgorithm
    {
        GalvoMex.Result DoEncrypt(System.Security.SecureString stringToEncrypt, out string encrypted);

        GalvoMex.Result DoDecrypt(string stringToDecrypt, out System.Security.SecureString decrypted);

        GalvoMex.Result DoDecrypt(byte[] bytesToDecrypt, out System.Security.SecureString decrypted);
    }
}
