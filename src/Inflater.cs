/// <summary>
/// Decompresses a stream of Huffman-coded blocks that use the deflate length and distance tables,
/// and writes the expanded bytes to an output stream. Inflater.Decompress pulls 4096-byte chunks
/// from a Decoder. The Decoder reads block headers through a BitReader, decodes literals and
/// back-references with trees built by InflateTables, and copies matched bytes out of a
/// HistoryWindow. Block, pending-match and window state persist between Read calls, so callers may
/// request output in chunks of any size and a match may be split across calls. IntList is a
/// separate growable array of integers.
/// </summary>
internal class IntList
    {
        /// <summary>
        /// Backing store. Only the first count entries are in use, and capacity starts at 16.
        /// </summary>
        private int[] values;
        private int count;

        public int Count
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

        public IntList()
        {
            values = new int[16];
        }

        /// <summary>
        /// Appends the value, doubling capacity when the array is full, and returns the index the
        /// value was stored at. For example, the 17th Add grows 16 slots to 32 and returns 16.
        /// </summary>
        public int Add(int value)
        {
            if (count == values.Length)
            {
                int[] grown = new int[count * 2];
                System.Array.Copy(values, 0, grown, 0, count);
                values = grown;
            }
            values[count] = value;
            return count++;
        }

        /// <summary>
        /// Returns a copy trimmed to Count, so later Adds do not change it.
        /// </summary>
        public int[] ToArray()
        {
            int[] result = new int[count];
            System.Array.Copy(values, 0, result, 0, count);
            return result;
        }
    }
/// <summary>
/// A node of a decoding tree. Inner nodes route by one bit through Zero or One, and leaves (IsInner
/// false) carry the decoded Symbol.
/// </summary>
internal sealed class HuffmanNode
    {
        internal bool IsInner;
        internal ushort Symbol;
        internal HuffmanNode Zero, One;
    }
/// <summary>
/// The pair of trees a compressed block is decoded with: one for literal/length symbols and one for
/// distance symbols.
/// </summary>
internal sealed class HuffmanTrees
    {
        internal HuffmanNode Literals, Distances;
    }
internal sealed class Inflater
    {
        /// <summary>
        /// Copies until Read returns 0, which happens after the last block is consumed. The output
        /// stream is neither flushed nor closed here.
        /// </summary>
        public static void Decompress(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[4096];
            Decoder inflater = new Decoder(input);
            int read;
            while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public sealed class Decoder
        {
            private Inflater.BitReader reader;

            private HuffmanTrees trees;

            /// <summary>
            /// Set from the first bit of each header. Once it is true, the next header request ends
            /// decoding.
            /// </summary>
            private bool lastBlock;

            /// <summary>
            /// Bytes still to copy from the current stored block.
            /// </summary>
            private int storedRemaining;

            /// <summary>
            /// Bit positions at the start and end of the current header or data read. The decoder
            /// records them but never reads them back.
            /// </summary>
            private long blockStart;

            private long blockEnd;

            /// <summary>
            /// Becomes true after the last block is done, and every later Read call then returns 0
            /// immediately.
            /// </summary>
            private bool finished;

            /// <summary>
            /// Bytes of the current back-reference not yet written because the caller's buffer
            /// filled first. The next ReadBlockData call finishes them before decoding new symbols.
            /// </summary>
            private int pendingLength;

            /// <summary>
            /// True when the current block has no more symbols. A stored block sets it at once
            /// because it is read through storedRemaining instead.
            /// </summary>
            private bool blockDone;

            /// <summary>
            /// Holds the most recent output bytes so that back-references can copy from them.
            /// </summary>
            private Inflater.HistoryWindow window = new Inflater.HistoryWindow(32769);

            /// <summary>
            /// A blockType of -1 means no block is open and a header must be read next.
            /// </summary>
            private int blockType = -1, matchDistance = -1;

            public Decoder(System.IO.Stream stream)
            {
                this.reader = new Inflater.BitReader(stream);
            }

            /// <summary>
            /// Fills up to count bytes, crossing block boundaries as needed, and returns how many
            /// were written. A result below count happens only once the last block is finished.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count)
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
                        // A false result means the previous block was marked as the last one.
                        finished = !ReadBlockHeader();
                    }
                    if (finished)
                    {
                        break;
                    }
                    int read = ReadBlockData(buffer, offset + total, count - total);
                    if (read <= 0)
                    {
                        // A block that yields nothing is exhausted, so resetting to -1 makes the
                        // next pass read the following header.
                        blockType = -1;
                    }
                    else
                    {
                        total += read;
                    }
                }
                return total;
            }

            /// <summary>
            /// Reads one block header and prepares the state ReadBlockData needs. It returns false
            /// without reading anything when the previous block was the last one.
            /// </summary>
            private bool ReadBlockHeader()
            {
                if (lastBlock)
                {
                    return false;
                }
                blockStart = reader.BitPosition;
                lastBlock = reader.ReadBits(1) > 0;
                // Three bits are read as the block type: 4 selects a stored block, 1 the fixed
                // trees, and 5 dynamic trees read from the stream.
                blockType = reader.ReadBits(3);
                if (blockType == 4)
                {
                    // Stored data starts at a byte boundary, and the 16-bit length that follows is
                    // XORed with a constant before use. Reading those 16 bits empties the bit
                    // buffer, which ReadBytes depends on.
                    reader.AlignToByte();
                    storedRemaining = reader.ReadBits(16) ^ 11684;
                    trees = null;
                    blockDone = true;
                }
                else if (blockType == 1)
                {
                    storedRemaining = 0;
                    trees = InflateTables.FixedTrees;
                    blockDone = false;
                }
                else if (blockType == 5)
                {
                    HuffmanCode[] literalCodes, distanceCodes;
                    ReadDynamicTrees(reader, out literalCodes, out distanceCodes);
                    storedRemaining = 0;
                    trees = InflateTables.MakeTrees(literalCodes, distanceCodes);
                    blockDone = false;
                }
                blockEnd = reader.BitPosition;
                return true;
            }

            /// <summary>
            /// Writes up to count bytes of the current block into buffer and returns how many were
            /// written, where 0 means the block is exhausted. Every byte also goes into the window
            /// so later back-references can reach it.
            /// </summary>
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
                        // Finishes a back-reference left over from the previous call before
                        // decoding new symbols.
                        CopyMatch(buffer, ref offset, ref count);
                    }
                    while (count > 0)
                    {
                        int symbol = DecodeSymbol(reader, trees.Literals);
                        // Symbol 256 ends the block. Bytes already written in this call are still
                        // returned, and the following call returns 0.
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
                            // Symbols 257..285 are a length followed by a distance. Storing both
                            // in fields lets CopyMatch stop when the buffer fills and resume on
                            // the next call.
                            int length = ReadLength(reader, symbol);
                            int distance = ReadDistance(reader, trees.Distances);
                            matchDistance = distance;
                            pendingLength = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    }
                }
                blockEnd = reader.BitPosition;
                return offset - start;
            }

            /// <summary>
            /// Copies min(pendingLength, count) bytes from matchDistance behind the window
            /// position. When the distance is shorter than the length, the source overlaps the
            /// output, so the chunk of distance bytes is repeated: distance 2 and length 5 after
            /// "ab" copies "ab", "ab", then "a", giving "ababa". Each piece is written back to the
            /// window so that a resumed match still finds the right bytes.
            /// </summary>
            private void CopyMatch(byte[] buffer, ref int offset, ref int count)
            {
                int remaining = System.Math.Min(pendingLength, count);
                count -= remaining;
                pendingLength -= remaining;
                byte[] chunk = window.ReadBack(matchDistance, System.Math.Min(remaining, matchDistance));
                while (remaining > chunk.Length)
                {
                    System.Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                    offset += chunk.Length;
                    remaining -= chunk.Length;
                    window.Write(chunk, 0, chunk.Length);
                }
                System.Array.Copy(chunk, 0, buffer, offset, remaining);
                offset += remaining;
                window.Write(chunk, 0, remaining);
            }

            /// <summary>
            /// Discards up to count decompressed bytes in reads of at most 1024. Returns true when
            /// all were skipped and false when the data ended first.
            /// </summary>
            public bool Skip(int count)
            {
                byte[] buffer = new byte[1024];
                int read;
                while (count > 0 && (read = Read(buffer, 0, System.Math.Min(1024, count))) > 0)
                {
                    count -= read;
                }
                return count <= 0;
            }

            public void SkipToEnd()
            {
                byte[] buffer = new byte[1024];
                while (Read(buffer, 0, 1024) > 0)
                {
                }
            }

            /// <summary>
            /// Walks from the root one bit per level until it reaches a leaf, following One on a 1
            /// bit and Zero on a 0 bit.
            /// </summary>
            private static int DecodeSymbol(Inflater.BitReader reader, HuffmanNode node)
            {
                while (node != null && node.IsInner)
                {
                    node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
                }
                return node.Symbol;
            }

            /// <summary>
            /// Example: symbol 265 maps to index 8, which has base 11 and one extra bit, so the
            /// length is 11 or 12. Symbol 285 is always 258.
            /// </summary>
            private static int ReadLength(Inflater.BitReader reader, int symbol)
            {
                int baseLength, extraBits;
                InflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
                if (extraBits <= 0)
                {
                    return baseLength;
                }
                return baseLength + reader.ReadBits(extraBits);
            }

            /// <summary>
            /// Example: distance symbol 4 has base 5 and one extra bit, giving a distance of 5 or
            /// 6.
            /// </summary>
            private static int ReadDistance(Inflater.BitReader reader, HuffmanNode tree)
            {
                int symbol = DecodeSymbol(reader, tree);
                int distance = InflateTables.DistanceBases[symbol];
                int extraBits = InflateTables.DistanceExtraBits[symbol];
                if (extraBits <= 0)
                {
                    return distance;
                }
                return distance + reader.ReadBits(extraBits);
            }

            /// <summary>
            /// The header gives 5 bits for the literal/length count minus 257, 5 bits for the
            /// distance count minus 1, and 4 bits for the code-length count minus 4. Then come 3
            /// bits per code-length code length, in CodeLengthOrder. Entries not transmitted stay 0
            /// and so get no code.
            /// </summary>
            private void ReadDynamicTrees(Inflater.BitReader reader, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes)
            {
                int literalCount = reader.ReadBits(5) + 257;
                int distanceCount = reader.ReadBits(5) + 1;
                int codeLengthCount = reader.ReadBits(4) + 4;
                int[] order = InflateTables.CodeLengthOrder;
                int[] codeLengths = new int[19];
                for (int index = 0; index < codeLengthCount; index++)
                {
                    codeLengths[order[index]] = reader.ReadBits(3);
                }
                HuffmanNode codeLengthTree = InflateTables.BuildTree(InflateTables.MakeCodes(codeLengths));
                // Literal and distance lengths are read as one sequence, so a repeat run may cross
                // from one alphabet into the other. The result is then split at literalCount.
                int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
                literalCodes = new HuffmanCode[literalCount];
                for (int index = 0; index < literalCount; index++)
                {
                    literalCodes[index].Length = lengths[index];
                }
                InflateTables.AssignCodes(literalCodes);
                distanceCodes = new HuffmanCode[distanceCount];
                for (int index = 0; index < distanceCount; index++)
                {
                    distanceCodes[index].Length = lengths[index + literalCount];
                }
                InflateTables.AssignCodes(distanceCodes);
            }

            /// <summary>
            /// Decodes count code lengths with the code-length tree. Symbols 0..15 are lengths
            /// themselves, and 16 repeats the previous length 3..6 times using 2 extra bits.
            /// Symbols 17 and 18 give runs of 3..10 and 11..138 zeros, using 3 and 7 extra bits.
            /// Zeros are left as the array's default values and only the index moves: for example,
            /// 18 with extra value 5 skips 16 entries.
            /// </summary>
            private static int[] ReadCodeLengths(Inflater.BitReader reader, HuffmanNode tree, int count)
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
                        // Runs advance the index by their length minus one because the shared
                        // increment below adds the last step.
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
        /// <summary>
        /// Reads bits least significant first from a byte stream. bitBuffer holds the loaded bits,
        /// bitCount counts how many are loaded, and bitOffset counts how many of those are already
        /// consumed.
        /// </summary>
        private sealed class BitReader
        {
            private uint bitBuffer;

            private int bitOffset;

            private int bitCount;

            private System.IO.Stream stream;

            /// <summary>
            /// Total bits consumed, including bits dropped by AlignToByte and bytes read by
            /// ReadBytes.
            /// </summary>
            internal long BitPosition;

            internal BitReader(System.IO.Stream stream)
            {
                this.stream = stream;
            }

            /// <summary>
            /// Returns the next count bits as an integer, with the first bit in the lowest
            /// position.
            /// </summary>
            internal int ReadBits(int count)
            {
                BitPosition += count;
                // Loads whole bytes above the unread bits until enough are buffered. The checked
                // cast turns the -1 that ReadByte returns at end of stream into an
                // OverflowException.
                int needed = count - (bitCount - bitOffset);
                for (; needed > 0; needed -= 8)
                {
                    bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                    bitCount += 8;
                }
                // Shifts out the consumed bits and masks to count bits. Example: with 8 bits
                // loaded and 3 consumed, reading 7 loads one more byte (16 loaded) and returns
                // bits 3..9. It then shifts out 10 bits, leaving 6 loaded and an offset of 0.
                int value = (int)(bitBuffer >> bitOffset) & (1 << count) - 1;
                bitOffset += count;
                if (bitCount == bitOffset)
                {
                    bitCount = bitOffset = 0;
                    bitBuffer = 0;
                    return value;
                }
                // Dropping consumed whole bytes keeps the unread bits at the bottom of the 32-bit
                // buffer, so the next load has room.
                if (bitOffset >= 8)
                {
                    bitBuffer >>= bitOffset;
                    bitCount -= bitOffset;
                    bitOffset = 0;
                }
                return value;
            }

            /// <summary>
            /// Drops the unread bits of the partial byte and counts them into BitPosition, so the
            /// next read starts at the next stream byte.
            /// </summary>
            internal void AlignToByte()
            {
                if (bitCount != bitOffset)
                {
                    BitPosition += bitCount - bitOffset;
                }
                bitCount = bitOffset = 0;
                bitBuffer = 0;
            }

            /// <summary>
            /// Reads straight from the stream and bypasses bitBuffer, so it stays in step only when
            /// the buffer is empty. It stops early if the stream ends and advances BitPosition by 8
            /// for each byte actually read.
            /// </summary>
            internal void ReadBytes(byte[] buffer, int offset, int count)
            {
                int read, total = 0;
                while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
                    total += read;
                BitPosition += total << 3;
            }
        }
        /// <summary>
        /// Circular buffer of the last Size bytes written. position is the next slot to write and,
        /// once the buffer has wrapped, also marks the oldest byte.
        /// </summary>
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
                // Data at least as long as the window keeps only its last Size bytes, placed from
                // slot 0 so that the oldest byte sits at position 0.
                if (count >= Size)
                {
                    System.Array.Copy(data, offset + count - Size, buffer, 0, Size);
                    position = 0;
                    return;
                }
                if (position + count <= Size)
                {
                    System.Array.Copy(data, offset, buffer, position, count);
                    position += count;
                    if (position == Size)
                    {
                        position = 0;
                        return;
                    }
                    return;
                }
                // Example: with Size 10, position 8 and count 5, two bytes go to slots 8..9 and
                // three to slots 0..2, and position becomes 3.
                int firstPart = Size - position;
                int secondPart = position + count - Size;
                System.Array.Copy(data, offset, buffer, position, firstPart);
                System.Array.Copy(data, offset + firstPart, buffer, 0, secondPart);
                position = secondPart;
            }

            /// <summary>
            /// Returns length bytes starting distance bytes behind position. length must not exceed
            /// distance, which CopyMatch ensures.
            /// </summary>
            internal byte[] ReadBack(int distance, int length)
            {
                byte[] result = new byte[length];
                if (position < distance)
                {
                    // The start falls before slot 0, so it wraps to the end of the buffer.
                    // Example: with Size 10, position 3, distance 5 and length 4, it copies slots
                    // 8..9 and then 0..1.
                    int tail = distance - position;
                    if (tail >= length)
                    {
                        System.Array.Copy(buffer, Size - tail, result, 0, length);
                        return result;
                    }
                    System.Array.Copy(buffer, Size - tail, result, 0, tail);
                    System.Array.Copy(buffer, 0, result, tail, length - tail);
                    return result;
                }
                System.Array.Copy(buffer, position - distance, result, 0, length);
                return result;
            }
        }
    }
/// <summary>
/// The canonical code of one symbol. A Length of 0 means the symbol has no code, and AssignCodes
/// and BuildTree skip it.
/// </summary>
internal struct HuffmanCode
    {
        public int Code, Length;
    }
/// <summary>
/// Tables and Huffman tree building of the <see cref="Inflater"/> inflater (the deflate length/distance tables).
/// </summary>
internal static class InflateTables
    {
        /// <summary>Order in which the code lengths of the code length alphabet are stored.</summary>
        internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        /// <summary>Base lengths and extra bits of the length symbols 257..285.</summary>
        private static readonly int[] LengthBases = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
        private static readonly int[] LengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

        /// <summary>Base distances and extra bits of the distance symbols 0..29.</summary>
        internal static readonly int[] DistanceBases = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
        internal static readonly int[] DistanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

        /// <summary>The fixed literal/length and distance trees.</summary>
        internal static readonly HuffmanTrees FixedTrees = MakeTrees(MakeCodes(FixedLengths(288)), MakeCodes(FixedLengths(30)));

        private static int[] FixedLengths(int count)
        {
            int[] lengths = new int[count];
            for (int symbol = 0; symbol < count; symbol++)
            {
                // The 30-symbol distance alphabet gets 5 bits per symbol. The literal/length
                // alphabet gets 8 bits for 0..143, 9 for 144..255, 7 for 256..279 and 8 for
                // 280..287.
                lengths[symbol] = count == 30 ? 5 : symbol < 144 ? 8 : symbol < 256 ? 9 : symbol < 280 ? 7 : 8;
            }
            return lengths;
        }

        internal static void GetLengthBase(int symbol, out int baseLength, out int extraBits)
        {
            // Valid only for symbols 257..285; any other value indexes outside the tables.
            baseLength = LengthBases[symbol - 257];
            extraBits = LengthExtraBits[symbol - 257];
        }

        /// <summary>Makes the canonical codes for the given code lengths.</summary>
        internal static HuffmanCode[] MakeCodes(int[] lengths)
        {
            HuffmanCode[] codes = new HuffmanCode[lengths.Length];
            for (int symbol = 0; symbol < lengths.Length; symbol++)
            {
                codes[symbol].Length = lengths[symbol];
            }
            AssignCodes(codes);
            return codes;
        }

        /// <summary>Assigns the canonical code (Code) of every symbol from its length (Length).</summary>
        internal static void AssignCodes(HuffmanCode[] codes)
        {
            // Canonical assignment: count the codes of each length, compute the first code of each
            // length, then hand out consecutive codes in symbol order. Example: lengths 2, 1, 3, 3
            // give counts 1, 1, 2 for lengths 1..3 and first codes 0, 2 and 6. The symbols
            // therefore get 10, 0, 110 and 111.
            int maxBits = 0;
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                maxBits = System.Math.Max(maxBits, codes[symbol].Length);
            }
            int[] count = new int[maxBits + 1];
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                if (codes[symbol].Length > 0)
                {
                    count[codes[symbol].Length]++;
                }
            }
            int[] next = new int[maxBits + 1];
            int code = 0;
            for (int bits = 1; bits <= maxBits; bits++)
            {
                // count[0] stays 0 because zero lengths are not counted, so the shortest length
                // starts at code 0.
                code = (code + count[bits - 1]) << 1;
                next[bits] = code;
            }
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                if (codes[symbol].Length > 0)
                {
                    codes[symbol].Code = next[codes[symbol].Length]++;
                }
            }
        }

        internal static HuffmanTrees MakeTrees(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
        {
            return new HuffmanTrees { Literals = BuildTree(literalCodes), Distances = BuildTree(distanceCodes) };
        }

        /// <summary>Builds the decoding tree: Zero follows a 0 bit, One a 1 bit (most significant code bit first).</summary>
        internal static HuffmanNode BuildTree(HuffmanCode[] codes)
        {
            // The root is always inner, so codes that all have length 0 produce a root with no
            // children.
            HuffmanNode root = new HuffmanNode { IsInner = true };
            for (int symbol = 0; symbol < codes.Length; symbol++)
            {
                int length = codes[symbol].Length;
                if (length == 0)
                {
                    continue;
                }
                HuffmanNode node = root;
                for (int bit = length - 1; bit >= 0; bit--)
                {
                    bool one = ((codes[symbol].Code >> bit) & 1) != 0;
                    HuffmanNode child = one ? node.One : node.Zero;
                    if (child == null)
                    {
                        // The node created at the last bit becomes the leaf, and bit > 0 marks
                        // every node above it as inner.
                        child = new HuffmanNode { IsInner = bit > 0 };
                        if (one)
                        {
                            node.One = child;
                        }
                        else
                        {
                            node.Zero = child;
                        }
                    }
                    node = child;
                }
                // Set on the leaf reached after the final bit.
                node.Symbol = (ushort)symbol;
            }
            return root;
        }
    }
