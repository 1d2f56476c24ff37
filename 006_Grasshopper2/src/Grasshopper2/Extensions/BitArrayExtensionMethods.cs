/*
 * Converts a BitArray into text, with an optional separator inserted between fixed-size groups of
 * bits, and compresses or decompresses byte arrays with Deflate. The first string overload passes
 * default symbols to the second, which does all the formatting. Inflate reverses Deflate, and the
 * two share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Grasshopper2.Extensions
{
  public static class BitArrayExtensionMethods
  {
    public static string ToString(this BitArray bits, int frequency)
    {
      return ToString(bits, "0", "1", ".", frequency);
    }
    /// <summary>
    /// Frequency sets the group size, and zero means no separators at all. For example, with
    /// frequency 4 and ten bits 0101110011, the output is 0101.1100.11.
    /// </summary>
    public static string ToString(this BitArray bits, string zero, string one, string separator, int frequency)
    {
      if (bits == null)
        throw new ArgumentNullException("bits");

      if (zero == null)
        zero = string.Empty;
      if (one == null)
        one = string.Empty;
      if (separator == null)
        separator = string.Empty;

      // Only non-empty symbols are checked, so the separator can never be read as part of the bit
      // text.
      if (zero.Length > 0 && separator.Contains(zero))
        throw new InvalidOperationException("separator string may not contain the zero string");
      if (one.Length > 0 && separator.Contains(one))
        throw new InvalidOperationException("separator string may not contain the one string");

      if (frequency < 0)
        throw new InvalidOperationException("frequency must be zero or positive");

      StringBuilder rc = new StringBuilder();
      int counter = 0;

      for (int i = 0; i < bits.Length; i++)
      {
        if (frequency > 0)
        {
          // The counter returns to zero after every full group, which puts the separator before
          // the group's first bit. The i > 0 test keeps a separator from starting the string.
          if (counter == 0 && i > 0)
          {
            rc.Append(separator);
          }

          counter++;
          if (counter == frequency)
          {
            counter = 0;
          }
        }

        if (bits[i])
        {
          rc.Append(one);
        }
        else
        {
          rc.Append(zero);
        }
      }
      return rc.ToString();
    }
    public static byte[] Deflate(this byte[] array)
    {
      using (MemoryStream output = new MemoryStream())
      {
        // The compressing stream must be disposed before ToArray runs, so that its last block is
        // flushed into output.
        using (DeflateStream gzip = new DeflateStream(output, CompressionMode.Compress))
        {
          gzip.Write(array, 0, array.Length);
        }

        return output.ToArray();
      }
    }
    public static byte[] Inflate(this byte[] array)
    {
      byte[] bits = new byte[256];
      // The capacity of five times the input size is only a preallocation guess, and the list
      // grows past it if needed.
      List<byte> buffer = new List<byte>(array.Length * 5);

      using (MemoryStream input = new MemoryStream(array))
      {
        using (DeflateStream gzip = new DeflateStream(input, CompressionMode.Decompress))
        {
          while (true)
          {
            var count = gzip.Read(bits, 0, 256);

            if (count == 0)
              break;
            // On a short read only the first count bytes are copied, so stale bytes left from an
            // earlier read are not appended.
            if (count != 256)
            {
              byte[] part = new byte[count];
              Array.Copy(bits, part, count);
              buffer.AddRange(part);
              continue;
            }

            buffer.AddRange(bits);
          }
        }
      }

      return buffer.ToArray();
    }
  }
}
