/*
 * Provides two reversible legacy ciphers. The password cipher (Encrypt/Decrypt) adds a password
 * character to each text character and writes the sum as four hex digits per character, or as the
 * last two in short form. The keyed cipher (EncryptEx/DecryptEx) turns text, SecureString
 * characters or bytes into a byte array. It can pad the array with four random salt bytes and
 * mixes it with four XOR passes whose multipliers come from a long key; decryption runs the passes
 * in reverse and strips the salt. The worker methods catch exceptions, pass them to
 * ExceptionHandler.HandleException and return whatever result they hold at that point, usually
 * empty or null.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace GalvoMex.Obsolete
{
    public static class Crypto
    {
        /// <summary>
        /// Built-in passwords of the legacy encryption. The product's values cannot be recovered: chosen for this build.
        /// </summary>
        public enum CryptoType
        {
            AA
        }

        /// <summary>
        /// Looks up the built-in password for cryptoType and runs the password cipher with it. An
        /// unknown enum value throws ArgumentOutOfRangeException here, outside the catch in
        /// Encrypt_Private.
        /// </summary>
        public static string Encrypt(string value, CryptoType cryptoType, bool shortEncryption)
        {
            return Encrypt_Private(value, GetBuiltInPassword(cryptoType), shortEncryption);
        }

        private static string GetBuiltInPassword(CryptoType cryptoType)
        {
            switch (cryptoType)
            {
                case CryptoType.AA:
                    return "ELROVAN-Legacy-AA";
                default:
                    throw new ArgumentOutOfRangeException(nameof(cryptoType));
            }
        }

        /// <summary>
        /// Long form: four hex digits per input character.
        /// </summary>
        public static string Encrypt(string value, string password)
        {
            return Encrypt_Private(value, password, shortEncryption: false);
        }

        public static string Encrypt(string value, string password, bool shortEncryption)
        {
            return Encrypt_Private(value, password, shortEncryption);
        }

        /// <summary>
        /// Character i is added to password character (i + 1) mod password length, so the password
        /// is used from its second character and wraps around. Example with password "xyz": "AB"
        /// gives 'A'+'y' = 65+121 = 186 = 00BA and 'B'+'z' = 66+122 = 188 = 00BC, so the result is
        /// "00BA00BC", or "BABC" in short form. An empty value gives an empty string, and an empty
        /// password returns value unchanged.
        /// </summary>
        private static string Encrypt_Private(string value, string password, bool shortEncryption)
        {
            string result = string.Empty;
            try
            {
                if (value.Length > 0)
                {
                    if (password.Length > 0)
                    {
                        StringBuilder builder = new StringBuilder();
                        for (int i = 0; i < value.Length; i++)
                        {
                            // Both characters go through short, so code points above 0x7FFF count
                            // as negative. ToString("X4") prints a negative sum as eight
                            // two's-complement hex digits, and the substring below keeps only the
                            // last two or four of them.
                            int iChar = (short)value[i];
                            iChar += (short)(password[((i + 1) % password.Length)]);
                            string szChar;
                            // Short form keeps one byte per character; long form keeps all four
                            // hex digits.
                            if (shortEncryption)
                            {
                                // ToString("X4") pads to at least four uppercase hex digits. The
                                // outer string.Format receives a string, so its format item copies
                                // it unchanged.
                                szChar = string.Format("{0:X}", (iChar % 65535).ToString("X4"));
                                szChar = szChar.Substring(szChar.Length - 2, 2);
                            }
                            else
                            {
                                szChar = string.Format("{0:X4}", (iChar % 65535).ToString("X4"));
                                szChar = szChar.Substring(szChar.Length - 4, 4);
                            }
                            builder.Append(szChar);
                        }
                        result = builder.ToString();
                    }
                    else
                    {
                        result = value;
                    }
                }
            }
            catch (Exception eEx)
            {
                // result is still empty here because it is only assigned after the loop. A null
                // value ends here, and so does a null password when value is non-empty.
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        /// <summary>
        /// convertToAnsi chooses how text becomes bytes: true uses Encoding.Default, false uses the
        /// raw UTF-16 bytes of the string.
        /// </summary>
        public static string EncryptEx(string value, long key, bool salt, bool convertToAnsi)
        {
            return EncryptEx_Private(value, key, salt, convertToAnsi);
        }

        /// <summary>
        /// Always takes the code page path of EncryptEx_Private, with the given code page.
        /// </summary>
        public static string EncryptEx(string value, long key, bool salt, int codepage)
        {
            return EncryptEx_Private(value, key, salt, true, codepage);
        }

        /// <summary>
        /// Converts value to bytes, encrypts them with the byte overload and turns the cipher bytes
        /// back into text the same way, so the output is ciphertext carried as characters, not hex.
        /// A codepage of -1 selects Encoding.Default. In the UTF-16 path every two cipher bytes
        /// become one character, and salt adds four bytes, so an even byte count stays even. On the
        /// code page path, DecryptEx recovers the data only if that encoding turns these cipher
        /// bytes into characters and back unchanged.
        /// </summary>
        private static string EncryptEx_Private(string value, long key, bool salt, bool convertToAnsi, int codepage = -1)
        {
            byte[] reBytes;
            string result = string.Empty;
            try
            {
                if( convertToAnsi )
                {
                    if (codepage != -1)
                        reBytes = Encoding.GetEncoding(codepage).GetBytes(value);
                    else
                        reBytes = Encoding.Default.GetBytes(value);
                }
                else
                    reBytes = StringToByteArray(value);
                reBytes = EncryptEx_Private(reBytes, key, salt);
                if( convertToAnsi )
                {
                    if (codepage != -1)
                        result = Encoding.GetEncoding(codepage).GetString(reBytes);
                    else
                        result = Encoding.Default.GetString(reBytes);
                }
                else
                    result = ByteArrayToString(reBytes);
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        /// <summary>
        /// Encrypts the characters as their UTF-16 bytes and returns raw cipher bytes.
        /// DecryptExToSecureString(byte[], key, salt) reverses this.
        /// </summary>
        public static byte[] EncryptEx(SecureString value, long key, bool salt)
        {
            return EncryptEx(CharsToByteArray(value.ToChars()), key, salt);
        }

        /// <summary>
        /// Like the string overload, but reads the characters through ToChars. Its ANSI path always
        /// uses Encoding.Default, with no code page choice.
        /// </summary>
        public static string EncryptEx(SecureString value, long key, bool salt, bool convertToAnsi)
        {
            string result = string.Empty;
            try
            {
                byte[] reBytes;
                if( convertToAnsi )
                {
                    reBytes = Encoding.Default.GetBytes(value.ToChars());
                }
                else
                    reBytes = CharsToByteArray(value.ToChars());
                reBytes = EncryptEx_Private(reBytes, key, salt);
                if (convertToAnsi)
                    result = Encoding.Default.GetString(reBytes);
                else
                    result = ByteArrayToString(reBytes);
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        public static byte[] EncryptEx(byte[] value, long key, bool salt)
        {
            return EncryptEx_Private(value, key, salt);
        }

        /// <summary>
        /// Core keyed cipher. It works on a clone, so the caller's array is left unchanged. It
        /// returns an empty array for empty input, and with salt it returns four more bytes than it
        /// was given.
        /// </summary>
        private static byte[] EncryptEx_Private(byte[] value, long key, bool salt)
        {
            byte[] result = new byte[0];
            try
            {
                if (value.Length > 0)
                {
                    value = (byte[])value.Clone();
                    int iFromByte = value.GetLowerBound(0);
                    int iTillByte = value.GetUpperBound(0);
                    // Grows the array by four and moves the original bytes up by two, leaving two
                    // random bytes in front and two behind. Example with [a, b, c]: iTillByte goes
                    // from 2 to 6, and the seven-byte array becomes [r, r, a, b, c, r, r].
                    if (salt)
                    {
                        iTillByte += 4;
                        Array.Resize(ref value, iTillByte + 1);
                        Array.Copy(value, iFromByte, value, iFromByte + 2, value.Length - 4);
                        value[iFromByte] = (byte)ELROVANRandom.Instance.Next(0, 255);
                        value[iFromByte + 1] = (byte)ELROVANRandom.Instance.Next(0, 255);
                        value[iTillByte - 1] = (byte)ELROVANRandom.Instance.Next(0, 255);
                        value[iTillByte] = (byte)ELROVANRandom.Instance.Next(0, 255);
                    }

                    // Four multipliers derived from key with different moduli. Example with key =
                    // 1000: iK2 = 11 + 68 = 79, iK3 = 7 + 44 = 51, iK4 = 5 + 36 = 41, iK5 = 3 +
                    // 247 = 250. A negative key gives negative remainders, since C# % keeps the
                    // sign of the dividend.
                    long iK2 = 11 + (key % 233);
                    long iK3 = 7 + (key % 239);
                    long iK4 = 5 + (key % 241);
                    long iK5 = 3 + (key % 251);

                    // Forward pass: each byte is XORed with its already-updated left neighbour and
                    // with that neighbour times iK2 modulo 256, so a change spreads to every later
                    // byte.
                    for (int i = iFromByte + 1; i <= iTillByte; i++)
                    {
                        value[i] = (byte)((value[i]) ^ value[i - 1] ^ ((iK2 * value[i - 1]) % 256));
                    }
                    // Backward pass with iK3 and the already-updated right neighbour, spreading
                    // changes back toward the start.
                    for (int i = iTillByte - 1; i >= iFromByte; i--)
                    {
                        value[i] = (byte)((value[i]) ^ value[i + 1] ^ ((iK3 * value[i + 1]) % 256));
                    }

                    // Two more passes at distance two: XOR with the byte two places away and with
                    // iK4 times the byte in between. Arrays shorter than three bytes skip both.
                    for (int i = iFromByte + 2; i <= iTillByte; i++)
                    {
                        value[i] = (byte)((value[i]) ^ value[i - 2] ^ ((iK4 * value[i - 1]) % 256));
                    }
                    // For a single byte without salt, none of the four passes run, and the byte is
                    // returned unchanged.
                    for (int i = iTillByte - 2; i >= iFromByte; i--)
                    {
                        value[i] = (byte)((value[i]) ^ value[i + 2] ^ ((iK5 * value[i + 1]) % 256));
                    }

                    result = value;
                }
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }

            return result;
        }


        public static string Decrypt(string value, string password)
        {
            return Decrypt_Private(value, password, false);
        }

        public static string Decrypt(string value, string password, bool shortEncryption)
        {
            return Decrypt_Private(value, password, shortEncryption);
        }

        /// <summary>
        /// Reads value in groups of two (short) or four hex digits and subtracts password character
        /// (group index + 1) mod password length, the same one Encrypt_Private added. Example with
        /// password "xyz": group "BA" is 186, and minus 'y' (121) gives 65, 'A'. A length that is
        /// not a multiple of the group size returns value unchanged. A group that does not parse as
        /// hex adds nothing, so the output can be shorter than the group count.
        /// </summary>
        private static string Decrypt_Private(string value, string password, bool shortEncryption)
        {
            string result = string.Empty;
            try
            {
                if (value.Length > 0)
                {
                    if (password.Length > 0)
                    {
                        StringBuilder builder = new StringBuilder();
                        int iChar;
                        if( shortEncryption )
                        {
                            if ((value.Length%2) == 0)
                            {
                                for (int i = 0; i < value.Length; i += 2)
                                {
                                    // The format item copies the substring unchanged, and
                                    // AllowHexSpecifier parses it as hex without a 0x prefix.
                                    if (int.TryParse(string.Format("{0:X}", value.Substring(i, 2)),
                                        NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture,
                                        out iChar))
                                    {
                                        // i / 2 is the character index, which selects the same
                                        // password character used for this position at encryption.
                                        iChar -= (short)password[((i/2) + 1)%password.Length];
                                        builder.Append((char) (iChar%65535));
                                    }
                                }
                            }
                            else
                                return value;
                        }
                        else
                        {
                            if( (value.Length%4) == 0)
                            {
                                for (int i = 0; i < value.Length; i += 4)
                                {
                                    if (int.TryParse(string.Format("{0:X4}", value.Substring(i, 4)), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out iChar))
                                    {
                                        iChar -= (short)password[((i/4) + 1)%password.Length];
                                        builder.Append((char) (iChar%65535));
                                    }
                                }
                            }
                            else
                                return value;
                        }
                        result = builder.ToString();
                    }
                    else
                    {
                        result = value;
                    }
                }
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }


        /// <summary>
        /// Decrypts text from EncryptEx(string, key, salt, convertToAnsi). salt and convertToAnsi
        /// must match the encrypting call; otherwise the passes and the salt removal run on
        /// different bytes.
        /// </summary>
        public static string DecryptEx(string encrypted, long key, bool salt, bool convertToAnsi)
        {
            return new string(DecryptExPrivate(encrypted, key, salt, convertToAnsi));
        }

        /// <summary>
        /// Returns the characters without building a string.
        /// </summary>
        public static char[] DecryptExToChars(string encrypted, long key, bool salt, bool convertToAnsi)
        {
            return DecryptExPrivate(encrypted, key, salt, convertToAnsi);
        }

        public static SecureString DecryptExToSecureString(string encrypted, long key, bool salt, bool convertToAnsi)
        {
            return DecryptExToChars(encrypted, key, salt, convertToAnsi).ToSecureStringAndClear(true);
        }

        /// <summary>
        /// Counterpart of EncryptEx(SecureString, key, salt): decrypts raw cipher bytes and reads
        /// them as UTF-16 characters.
        /// </summary>
        public static SecureString DecryptExToSecureString(byte[] encrypted, long key, bool salt)
        {
            return ByteArrayToChars(DecryptExPrivate(encrypted, key, salt)).ToSecureStringAndClear(true);
        }

        /// <summary>
        /// Counterpart of EncryptEx(value, key, salt, codepage); it always takes the code page
        /// path.
        /// </summary>
        public static string DecryptEx(string encrypted, long key, bool salt, int codepage)
        {
            return new string(DecryptExPrivate(encrypted, key, salt, true, codepage));
        }

        /// <summary>
        /// Mirrors EncryptEx_Private(string): converts text to bytes the same way, decrypts the
        /// bytes, then turns them into characters. In the UTF-16 path, ByteArrayToChars drops an
        /// odd trailing byte.
        /// </summary>
        private static char[] DecryptExPrivate(string encrypted, long key, bool salt, bool convertToAnsi, int codepage = -1)
        {
            byte[] reBytes;
            char[] result = new char[0];
            try
            {
                if (convertToAnsi)
                {
                    if (codepage != -1)
                        reBytes = Encoding.GetEncoding(codepage).GetBytes(encrypted);
                    else
                        reBytes = Encoding.Default.GetBytes(encrypted);
                }
                else
                    reBytes = StringToByteArray(encrypted);
                reBytes = DecryptExPrivate(reBytes, key, salt);
                if (convertToAnsi)
                {
                    if (codepage != -1)
                        result = Encoding.GetEncoding(codepage).GetChars(reBytes);
                    else
                        result = Encoding.Default.GetChars(reBytes);
                }
                else
                    result = ByteArrayToChars(reBytes);
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        public static byte[] DecryptEx(byte[] encrypted, long key, bool salt)
        {
            return DecryptExPrivate(encrypted, key, salt);
        }

        /// <summary>
        /// Undoes the four passes of EncryptEx_Private in reverse order. Each pass walks the
        /// opposite direction, so the neighbours it reads still hold the values the encrypting pass
        /// read. The input is copied first and left unchanged.
        /// </summary>
        private static byte[] DecryptExPrivate(byte[] encrypted, long key, bool salt)
        {
            byte[] result = new byte[0];
            try
            {
                // Same multipliers as in encryption. A different key yields different bytes, not
                // an error.
                long iK2 = 11 + (key % 233);
                long iK3 = 7 + (key % 239);
                long iK4 = 5 + (key % 241);
                long iK5 = 3 + (key % 251);

                byte[] value = new byte[encrypted.Length];

                Array.Copy(encrypted, value, encrypted.Length);

                int iFromByte = value.GetLowerBound(0);
                int iTillByte = value.GetUpperBound(0);

                if ((value.Length == 0) || (iTillByte < iFromByte))
                    return result;

                // Undoes the iK5 pass. Going upward, value[i + 1] and value[i + 2] still hold the
                // bytes that pass produced, so XOR with the same terms restores value[i].
                for (int i = iFromByte; i <= (iTillByte - 2); i++)
                {
                    value[i] = (byte)((value[i]) ^ value[i + 2] ^ ((iK5 * value[i + 1]) % 256));
                }
                // Undoes the iK4 pass, walking downward so value[i - 1] and value[i - 2] are not
                // yet restored.
                for (int i = iTillByte; i >= (iFromByte + 2); i--)
                {
                    value[i] = (byte)((value[i]) ^ value[i - 2] ^ ((iK4 * value[i - 1]) % 256));
                }
                // Undoes the iK3 pass.
                for (int i = iFromByte; i <= (iTillByte - 1); i++)
                {
                    value[i] = (byte)((value[i]) ^ value[i + 1] ^ ((iK3 * value[i + 1]) % 256));
                }
                // Undoes the iK2 pass, leaving the bytes as they were before any mixing.
                for (int i = iTillByte; i >= (iFromByte + 1); i--)
                {
                    value[i] = (byte)((value[i]) ^ value[i - 1] ^ ((iK2 * value[i - 1]) % 256));
                }

                // With salt, drops the two leading and two trailing bytes. Example with length 7:
                // three bytes move from index 2 to 0, and the array is cut to 3. Input of four
                // bytes or fewer leaves result empty.
                if (salt)
                {
                    if (((iTillByte - iFromByte) + 1) > 4)
                    {
                        Array.Copy(value, iFromByte + 2, value, iFromByte, ((iTillByte - iFromByte) + 1) - 4);
                        Array.Resize(ref value, value.Length - 4);
                        result = value;
                    }
                }
                else
                    result = value;
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }

            return result;
        }

        /// <summary>
        /// Copies the string's UTF-16 code units straight from memory in the machine's byte order.
        /// The string is pinned so the garbage collector cannot move it during Marshal.Copy.
        /// </summary>
        private static byte[] StringToByteArray(string input)
        {
            byte[] result = null;
            try
            {
                result = new byte[Encoding.Unicode.GetByteCount(input)];
                GCHandle pinnedArray = GCHandle.Alloc(input, GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                Marshal.Copy(pointer, result, 0, result.Length);
                pinnedArray.Free();
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        /// <summary>
        /// Builds a string of bytes.Length / 2 null characters and overwrites its memory through
        /// the pinned address, so each byte pair becomes one UTF-16 code unit. An odd last byte is
        /// dropped.
        /// </summary>
        private static string ByteArrayToString(byte[] bytes)
        {
            string result = null;
            try
            {
                result = new string('\0', bytes.Length / 2);
                GCHandle pinnedArray = GCHandle.Alloc(result, GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                Marshal.Copy(bytes, 0, pointer, result.Length * 2);
                pinnedArray.Free();
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        /// <summary>
        /// Same pairing as ByteArrayToString, but into a char array, which callers such as
        /// DecryptExToSecureString pass on without making a string.
        /// </summary>
        private static char[] ByteArrayToChars(byte[] bytes)
        {
            char[] result = null;
            try
            {
                result = new char[bytes.Length / 2];
                GCHandle pinnedArray = GCHandle.Alloc(result, GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                Marshal.Copy(bytes, 0, pointer, result.Length * 2);
                pinnedArray.Free();
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }

        /// <summary>
        /// Marshal.Copy counts in chars here, so chars.Length elements fill all 2 * chars.Length
        /// bytes of the pinned result array.
        /// </summary>
        private static byte[] CharsToByteArray(char[] chars)
        {
            byte[] result = null;
            try
            {
                result = new byte[chars.Length * 2];
                GCHandle pinnedArray = GCHandle.Alloc(result, GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                Marshal.Copy(chars, 0, pointer, chars.Length);
                pinnedArray.Free();
            }
            catch (Exception eEx)
            {
                ExceptionHandler.HandleException(eEx);
            }
            return result;
        }
    }
}
