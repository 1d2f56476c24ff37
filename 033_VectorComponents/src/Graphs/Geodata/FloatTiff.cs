/*
 * Decodes a little-endian TIFF of 32-bit floats into a row-major float array, reading only the
 * first image directory. It collects the tags it needs (size, sample layout, compression,
 * predictor, strip tables and an ASCII no-data value) and validates them. It then unpacks each
 * strip, either copied or inflated, and undoes the floating-point predictor row by row when
 * present. Last, it turns no-data, infinite and very large values into NaN. Offsets read from the
 * file are checked before use, so out-of-range fields raise InvalidDataException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Globalization;

namespace VectorComponents.Graphs.Geodata
{
  /// <summary>
  /// Minimal TIFF reader for the WCS elevation coverages, which are 32‑bit floating point,
  /// stored little endian in strips with either no compression or Deflate compression.
  /// </summary>
  internal static class FloatTiff
  {
    public static float[] Decode(byte[] data, out int width, out int height)
    {
      if (data.Length < 8 || data[0] != (byte)'I' || data[1] != (byte)'I')
        throw new InvalidDataException("Expected a little-endian TIFF.");

      // Bytes 4 to 7 hold the offset of the first image directory; later directories are never
      // followed.
      int ifd = BitConverter.ToInt32(data, 4);
      if (ifd < 0 || ifd > data.Length - 2)
        throw new InvalidDataException("TIFF directory offset out of range.");
      ushort entries = BitConverter.ToUInt16(data, ifd);
      // Each directory entry is 12 bytes and follows a 2-byte count, so the whole table must fit
      // before any entry is read.
      if ((long)ifd + 2 + entries * 12L > data.Length)
        throw new InvalidDataException("TIFF directory exceeds the data.");
      width = height = 0;
      int compression = 1, predictor = 1, rowsPerStrip = 0, bits = 0, samples = 1;
      long[] stripOffsets = Array.Empty<long>(), stripLengths = Array.Empty<long>();
      float nodata = float.NaN;

      for (int i = 0; i < entries; i++)
      {
        int entry = ifd + 2 + i * 12;
        ushort tag = BitConverter.ToUInt16(data, entry);
        ushort type = BitConverter.ToUInt16(data, entry + 2);
        int n = BitConverter.ToInt32(data, entry + 4);
        if (n < 0)
          throw new InvalidDataException("Invalid TIFF tag value count.");
        long At(int index)
        {
          int size = type == 3 ? 2 : 4;
          // A value list of at most 4 bytes sits inside the entry at entry+8; a longer list lives
          // at the offset stored there. Type 3 values take 2 bytes, and any other type is read as
          // 4. For example, two type-3 strip offsets fit inline, but three do not.
          long position = (long)n * size <= 4 ? entry + 8L + (long)index * size : BitConverter.ToInt32(data, entry + 8) + (long)index * size;
          RequireRange(data, position, size);
          return type == 3 ? BitConverter.ToUInt16(data, (int)position) : BitConverter.ToUInt32(data, (int)position);
        }
        // Values reads all n items of a tag through At, so strip tables work whether they are
        // stored inline or elsewhere.
        long[] Values() => Enumerable.Range(0, n).Select(At).ToArray();

        switch (tag)
        {
          case 256: width = (int)At(0); break;
          case 257: height = (int)At(0); break;
          case 258: bits = (int)At(0); break;
          case 259: compression = (int)At(0); break;
          case 273: stripOffsets = Values(); break;
          case 278: rowsPerStrip = (int)At(0); break;
          case 279: stripLengths = Values(); break;
          case 317: predictor = (int)At(0); break;
          case 339: samples = (int)At(0); break;
          case 42113:
            // This uses the same inline-or-offset rule as At, with one byte per character.
            // Trailing NULs and spaces are trimmed before parsing with the invariant culture, and
            // a value that fails to parse leaves nodata as NaN.
            int position = n <= 4 ? entry + 8 : BitConverter.ToInt32(data, entry + 8);
            RequireRange(data, position, n);
            string text = Encoding.ASCII.GetString(data, position, n).Trim('\0', ' ');
            if (float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
              nodata = value;
            break;
        }
      }
      if (bits != 32 || samples != 3)
        throw new InvalidDataException("Expected 32-bit floating point samples.");
      if (compression != 1 && compression != 8 && compression != 32946)
        throw new InvalidDataException($"Unsupported TIFF compression {compression}.");
      if (width <= 0 || height <= 0 || (long)width * height * 4 > int.MaxValue)
        throw new InvalidDataException("Invalid TIFF image size.");
      if (rowsPerStrip < 0)
        throw new InvalidDataException("Invalid TIFF rows per strip.");
      // A missing rows-per-strip value means the whole image is one strip.
      if (rowsPerStrip == 0) rowsPerStrip = height;

      var result = new float[width * height];
      int rowBytes = width * 4;
      for (int strip = 0; strip < stripOffsets.Length; strip++)
      {
        long firstRow = (long)strip * rowsPerStrip;
        if (firstRow >= height)
          throw new InvalidDataException("TIFF strip exceeds the image height.");
        // The last strip may be shorter: with a height of 100 and 16 rows per strip, strip 6
        // starts at row 96 and holds 4 rows.
        int rows = (int)Math.Min(rowsPerStrip, height - firstRow);
        var raw = new byte[rows * rowBytes];
        if (compression == 1)
        {
          RequireRange(data, stripOffsets[strip], raw.Length);
          System.Array.Copy(data, stripOffsets[strip], raw, 0, raw.Length);
        }
        else
        {
          if (strip >= stripLengths.Length || stripLengths[strip] < 2)
            throw new InvalidDataException("Invalid TIFF strip length.");
          RequireRange(data, stripOffsets[strip], stripLengths[strip]);
          // The first two bytes of each compressed strip are the zlib header, which DeflateStream
          // does not accept, so they are skipped and the rest is inflated as raw Deflate.
          using (var compressed = new MemoryStream(data, (int)stripOffsets[strip] + 2, (int)stripLengths[strip] - 2))
          using (var inflate = new DeflateStream(compressed, CompressionMode.Decompress))
          {
            int filled = 0;
            // Read may return fewer bytes than asked for, so the loop runs until the strip is
            // full; a stream that ends early throws.
            while (filled < raw.Length)
            {
              int read = inflate.Read(raw, filled, raw.Length - filled);
              if (read <= 0) throw new EndOfStreamException("Truncated TIFF strip.");
              filled += read;
            }
          }
        }
        for (int r = 0; r < rows; r++)
        {
          int row = r * rowBytes;
          int target = (strip * rowsPerStrip + r) * width;
          if (predictor == 3)
          {
            // This undoes the horizontal differencing byte by byte across the whole row, before
            // the bytes are regrouped into floats.
            for (int i = 1; i < rowBytes; i++) raw[row + i] = (byte)(raw[row + i] + raw[row + i - 1]);
            var pixel = new byte[4];
            for (int x = 0; x < width; x++)
            {
              // The first byte plane holds the most significant byte of every pixel
              pixel[3] = raw[row + x];
              pixel[2] = raw[row + width + x];
              pixel[1] = raw[row + 2 * width + x];
              pixel[0] = raw[row + 3 * width + x];
              result[target + x] = BitConverter.ToSingle(pixel, 0);
            }
          }
          else
          {
            for (int x = 0; x < width; x++)
              result[target + x] = BitConverter.ToSingle(raw, row + x * 4);
          }
        }
      }
      for (int i = 0; i < result.Length; i++)
      {
        // A NaN nodata never compares equal, so in that case only infinities and values above 1e30
        // become NaN.
        if (result[i] == nodata || float.IsInfinity(result[i]) || result[i] > 1e30f)
          result[i] = float.NaN;
      }
      return result;
    }

    private static void RequireRange(byte[] data, long position, long length)
    {
      if (position < 0 || length < 0 || position > data.Length - length)
        throw new InvalidDataException("TIFF field exceeds the data.");
    }
  }
}
