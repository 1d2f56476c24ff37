using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace StaticDocumentation
{
  /// <summary>
  /// Helpers for help-topic images. They find the alpha-mask JPEG that goes with a colour
  /// JPEG. They also detect 8-bit RGBA PNGs whose alpha channel is (nearly) empty.
  /// Only the BCL is used. Any failure while reading an image is reported as "no".
  /// </summary>
  static class AlphaMerge
  {
    /// <summary>
    /// The sibling alpha file for a colour image, or null if there isn't one.
    /// "name.jpg" -> "name.alpha.jpg"; only for genuine (non-alpha) colour .jpg files.
    /// </summary>
    public static string AlphaSibling(string colourPath)
    {
      // The alpha name always ends in ".jpg", so "photo.jpeg" is paired with "photo.alpha.jpg".
      string ext = Path.GetExtension(colourPath);
      if (!ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) &&
          !ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
        return null;
      // "name.alpha.jpg" - already the alpha half of a pair, never pair it again.
      if (colourPath.EndsWith(".alpha" + ext, StringComparison.OrdinalIgnoreCase))
        return null;

      string dir = Path.GetDirectoryName(colourPath);
      string stem = Path.GetFileNameWithoutExtension(colourPath);   // "taper_small"
      string candidate = Path.Combine(dir, stem + ".alpha.jpg");    // "taper_small.alpha.jpg"
      // Returns null unless the alpha file already exists next to the colour file.
      return File.Exists(candidate) ? candidate : null;
    }

    /// <summary>
    /// True if the file is a non-interlaced 8-bit RGBA PNG in which every pixel's
    /// alpha is at most 8, i.e. the image is effectively fully transparent.
    /// The IDAT data is inflated and unfiltered by hand. Anything that is not such
    /// a PNG, or cannot be read, gives false.
    /// </summary>
    public static bool PngIsBlankRgba(string path)
    {
      // Any read, parse or inflate error, including a truncated stream, ends in the catch and
      // gives false.
      try
      {
        var bytes = File.ReadAllBytes(path);
        // Only the first four signature bytes are compared; all eight are skipped by starting at
        // position 8.
        if (bytes.Length < 8 || bytes[0] != 0x89 || bytes[1] != 0x50
            || bytes[2] != 0x4E || bytes[3] != 0x47)
          return false;
        long pos = 8;
        int width = 0, height = 0, bitDepth = 0, colour = -1;
        int interlace = 0;
        using var stream = new MemoryStream();
        while (pos + 8 <= bytes.Length)
        {
          // Chunk lengths are big-endian. A length with the top bit set turns negative and stops
          // the scan.
          int length = (bytes[pos] << 24) | (bytes[pos + 1] << 16)
                     | (bytes[pos + 2] << 8) | bytes[pos + 3];
          string type = Encoding.ASCII.GetString(bytes, (int)(pos + 4), 4);
          long dataStart = pos + 8;
          if (length < 0 || dataStart + length > bytes.Length)
            break;
          if (type == "IHDR")
          {
            width  = (bytes[dataStart    ] << 24) | (bytes[dataStart + 1] << 16)
                   | (bytes[dataStart + 2] <<  8) |  bytes[dataStart + 3];
            height = (bytes[dataStart + 4] << 24) | (bytes[dataStart + 5] << 16)
                   | (bytes[dataStart + 6] <<  8) |  bytes[dataStart + 7];
            bitDepth  = bytes[dataStart + 8];
            colour    = bytes[dataStart + 9];
            interlace = bytes[dataStart + 12];
          }
          else if (type == "IDAT")
          {
            // IDAT chunks are appended in file order because together they form a single zlib
            // stream.
            stream.Write(bytes, (int)dataStart, length);
          }
          else if (type == "IEND")
          {
            break;
          }
          // Each chunk is 4 length bytes, 4 type bytes, the data and 4 CRC bytes. The CRC is not
          // checked.
          pos = dataStart + length + 4; // skip CRC
        }
        // Colour type 6 at depth 8 means 4 bytes per pixel with alpha last, which the row and
        // alpha loops below rely on.
        if (colour != 6 || bitDepth != 8 || interlace != 0 || width <= 0 || height <= 0)
          return false;
        stream.Position = 0;
        // Skip zlib header (CMF + FLG = 2 bytes).
        stream.ReadByte();
        stream.ReadByte();
        byte[] raw;
        // DeflateStream expects raw deflate data, so the two zlib header bytes must be read first.
        // The trailing Adler-32 checksum is never read.
        using (var inflater = new DeflateStream(stream, CompressionMode.Decompress))
        using (var outMs = new MemoryStream())
        {
          inflater.CopyTo(outMs);
          raw = outMs.ToArray();
        }
        int rowBytes = width * 4;
        // Each scanline is one filter byte plus width*4 bytes. For example, width 10 and height 3
        // need 3*41 = 123 bytes. The long arithmetic keeps the product from overflowing.
        if (raw.Length < (long)(rowBytes + 1) * (long)height)
          return false;
        // Starts as all zeros, which the PNG filters use as the row above the first scanline.
        var ReconstructedRow = new byte[rowBytes];
        var row        = new byte[rowBytes];
        int offset     = 0;
        for (int y = 0; y < height; y++)
        {
          int filter = raw[offset++];
          System.Array.Copy(raw, offset, row, 0, rowBytes);
          offset += rowBytes;
          for (int x = 0; x < rowBytes; x++)
          {
            int value    = row[x];
            // Neighbours are the same channel one pixel back, which is 4 bytes for RGBA. Past the
            // left edge they count as 0.
            int left     = (x >= 4) ? row[x - 4] : 0;
            int above    = ReconstructedRow[x];
            int upLeft   = (x >= 4) ? ReconstructedRow[x - 4] : 0;
            // Filter 0, or any unknown filter value, leaves the byte as stored.
            switch (filter)
            {
              case 1: value += left; break;
              case 2: value += above; break;
              // The sum of two bytes, up to 510, is halved before any wrap.
              case 3: value += (left + above) >> 1; break;
              case 4:
              {
                int p = left + above - upLeft;
                int pa = System.Math.Abs(p - left);
                int pb = System.Math.Abs(p - above);
                int pc = System.Math.Abs(p - upLeft);
                // On a tie, Paeth prefers left, then above, then upper-left.
                value += (pa <= pb && pa <= pc) ? left : ((pb <= pc) ? above : upLeft);
                break;
              }
            }
            // The cast keeps the low 8 bits, giving the modulo-256 addition that the filters
            // require.
            row[x] = (byte)value;
          }
          // Any pixel with an alpha above 8 means the image is not blank.
          for (int x = 3; x < rowBytes; x += 4)
          {
            if (row[x] > 8) return false;
          }
          // Swapping the buffers makes the just-decoded row the "above" row without a new
          // allocation.
          byte[] swap = ReconstructedRow;
          ReconstructedRow = row;
          row = swap;
        }
        return true;
      }
      catch { return false; }
    }
  }
}
