/*
 * Converts between a string and its raw UTF-16 code units, two bytes per char in machine byte
 * order, with no text encoding, so the two methods round-trip each other.
 */
using System;

namespace ELROVAN.AutomationManager.Common
{
  public static class StringExtensions
  {
    public static byte[] GetBytesEncodingAgnostic(this string str)
    {
      var bytes = new byte[str.Length * sizeof(char)];
      Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
      return bytes;
    }
    public static string GetStringEncodingAgnostic(this byte[] bytes)
    {
      var chars = new char[bytes.Length / sizeof(char)];
      Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
      return new string(chars);
    }
  }
}
