/*
 * Converts byte arrays to and from text in the form a HashFormat value selects: dotted groups of
 * bits, dotted decimal bytes, hex, Base64, or one table string per byte. The public methods
 * dispatch to private helpers of the same kind. The Chars and Text forms share one ByteMap, built
 * from a 256-line resource on first use and kept in a static field for both directions. Only Bits,
 * Bytes, Chars and Text are handled when parsing; HexString and Base64String reach the
 * ArgumentException there.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Types;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Conversion
{
  /// <summary>
  /// Implements bit an byte array conversions.
  /// </summary>
  public static class BitsAndBytes
  {
    /// <summary>
    /// Null until the first Chars or Text conversion, then reused by every later call in either
    /// direction.
    /// </summary>
    static ByteMap _charMap;

    /// <summary>
    /// Converts an array of bytes to a string.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="bytes"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="format"/> is invalid.</exception>
    public static string ByteArrayToString(byte[] bytes, HashFormat format)
    {
      if (bytes is null) throw new ArgumentNullException("bytes");
      // An empty array gives an empty string for every format, even before the format is checked.
      if (bytes.Length == 0) return string.Empty;
      switch (format)
      {
        case HashFormat.Bits:
          // BitArray takes each byte's least significant bit first, so the byte 1 prints as
          // "10000000".
          return BitArrayToString(new BitArray(bytes));
        case HashFormat.Bytes:
          return ByteArrayToString(bytes);
        case HashFormat.HexString:
          return BitConverter.ToString(bytes);
        case HashFormat.Base64String:
          return System.Convert.ToBase64String(bytes);
        case HashFormat.Chars:
          return ByteArrayToChars(bytes);
        case HashFormat.Text:
          return ByteArrayToChars(bytes);
      }
      throw new ArgumentException("format is not recognized");
    }

    /// <summary>
    /// Converts a string to an array of bytes.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="format"/> is invalid.</exception>
    public static byte[] StringToByteArray(string text, HashFormat format)
    {
      if (text is null) throw new ArgumentNullException("text");
      switch (format)
      {
        case HashFormat.Bits:
          // The '.' separators are skipped, so "00000001.00000010" yields 16 bits and a 2-byte
          // array.
          BitArray ba = StringToBitArray(text);
          if (ba.Length == 0)
            return new byte[0];
          byte[] bits = new byte[ba.Length / 8];
          ba.CopyTo(bits, 0);
          return bits;
        case HashFormat.Bytes:
          return StringToByteArray(text);
        case HashFormat.Chars:
          return CharsToByteArray(text);
        case HashFormat.Text:
          return CharsToByteArray(text);
      }
      throw new ArgumentException("format is not recognized");
    }

    /// <summary>
    /// Converts a BitArray to a string.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="bits"/> is <c>null</c>.</exception>
    public static string BitArrayToString(BitArray bits)
    {
      if (bits is null) throw new ArgumentNullException("bits");
      StringBuilder sb = new StringBuilder();
      int c = 0;
      for (int i = 0; i < bits.Length; i++)
      {
        // A dot goes before every eighth bit after the first, so 16 bits print as two groups of
        // eight.
        if (c == 0 && i > 0)
        { sb.Append('.'); }
        if (bits[i]) sb.Append('1'); else sb.Append('0');
        c++; if (c == 8) c = 0;
      }
      return sb.ToString();
    }

    /// <summary>
    /// Converts a string to a BitArray.
    /// </summary>
    /// <exception cref="ArgumentNullException">text is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">text contains invalid characters.</exception>
    public static BitArray StringToBitArray(string text)
    {
      if (text is null) throw new ArgumentNullException("text");
      List<bool> vals = new List<bool>(text.Length);

      foreach (char c in text)
      {
        switch (c)
        {
          // Dots carry no meaning when parsing, and their positions are not checked.
          case '.': break;
          case '0': vals.Add(false); break;
          case '1': vals.Add(true); break;
          default: throw new ArgumentException(string.Format("text contains an invalid character: '{0}'", c));
        }
      }

      return new BitArray(vals.ToArray());
    }

    #region byte io

    static string ByteArrayToString(byte[] bytes)
    {
      if (bytes is null) throw new ArgumentNullException("bytes");
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < bytes.Length; i++)
      {
        if (i > 0)
          sb.Append('.');
        sb.Append(bytes[i].ToString());
      }
      return sb.ToString();
    }

    static byte[] StringToByteArray(string text)
    {
      if (text is null) throw new ArgumentNullException("text");
      // "1.2.255" splits into three chunks and gives three bytes; an empty text gives one empty
      // chunk, which the check below rejects.
      string[] chunks = text.Split(new char[] { '.' });
      if (chunks is null) throw new ArgumentException("text is not valid");
      byte[] bytes = new byte[chunks.Length];
      for (int i = 0; i < chunks.Length; i++)
      {
        if (string.IsNullOrWhiteSpace(chunks[i])) throw new ArgumentException("text contains empty entries");
        // byte.TryParse rejects anything outside 0 to 255, so "256" or "-1" throws here.
        if (!byte.TryParse(chunks[i], out byte v)) throw new ArgumentException(string.Format("text contains invalid entries: '{0}'", chunks[i]));
        bytes[i] = v;
      }
      return bytes;
    }

    static string ByteArrayToChars(byte[] bytes)
    {
      if (bytes is null) throw new ArgumentNullException("bytes");
      if (_charMap is null)
        _charMap = new ByteMap(Properties.Resources.ByteChars);
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < bytes.Length; i++)
      {
        // Each byte becomes the table line at its index, and a line may be longer than one
        // character.
        _charMap.ToString(bytes[i], out string s);
        sb.Append(s);
      }
      return sb.ToString();
    }

    static byte[] CharsToByteArray(string text)
    {
      if (text is null) throw new ArgumentNullException("text");
      if (_charMap is null)
        _charMap = new ByteMap(Properties.Resources.ByteChars);
      byte[] bytes = new byte[text.Length];
      for (int i = 0; i < text.Length; i++)
      {
        // Parsing looks up one character at a time, so only single-character table lines can be
        // read back.
        string s = text[i].ToString();
        if (!_charMap.ToByte(s, out byte v)) throw new ArgumentException(string.Format("Text contains an invalid character: '{0}'", text[i]));
        bytes[i] = v;
      }
      return bytes;
    }

    private sealed class ByteMap
    {
      readonly string[] _strings;
      readonly Dictionary<string, byte> _bytes = new Dictionary<string, byte>();

      internal ByteMap(string data)
      {
        if (data is null) throw new ArgumentNullException("data");
        // Both Windows and Unix line endings are accepted, and blank lines are dropped before
        // counting.
        _strings = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (_strings.Length != 256) throw new ArgumentException("data does not contain 256 entries");
        for (int i = 0; i < 256; i++)
          _bytes.Add(_strings[i], unchecked((byte)i));
      }

      internal bool ToString(byte number, out string value)
      {
        // Every byte indexes a slot within the 256 entries, so this lookup always succeeds.
        value = _strings[number];
        return true;
      }

      internal bool ToByte(string text, out byte value)
      {
        // Returns false for any string not in the table, which CharsToByteArray turns into an
        // ArgumentException.
        return _bytes.TryGetValue(text, out value);
      }
    }

    #endregion
  }
}
