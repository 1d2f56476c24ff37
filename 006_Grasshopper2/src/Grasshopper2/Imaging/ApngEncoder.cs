using System;
using System.IO;
using System.IO.Compression;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Streams Eto bitmaps into an Animated PNG (APNG).
  ///
  /// APNG is PNG with an animation extension (acTL/fcTL/fdAT). Decoders that do not
  /// understand the extension fall back to the default image, which here is the first
  /// frame, so the still looks identical in a browser or image viewer.
  ///
  /// Each frame is added as it is captured and written straight to the stream, so a
  /// sequence of any length keeps only one frame in memory rather than the whole
  /// animation.
  ///
  /// Frames are written verbatim - no interlacing, no filter search - but take their
  /// delay in milliseconds, so the frame rate is not limited to whole hundredths of a
  /// second.
  /// </summary>
  public sealed class ApngEncoder : IDisposable
  {
    static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
    static readonly byte[] EmptyData = new byte[0];

    readonly Stream _stream;
    readonly bool _ownsStream;
    readonly int _loopCount;

    int _width = -1;
    int _height = -1;
    long _frameCountPosition = -1;
    int _frameCount = 0;
    uint _sequence = 0;
    bool _finished = false;

    /// <summary>
    /// Creates an encoder writing to a file on disk.
    /// </summary>
    /// <param name="path">Path of the file to create, overwriting whatever is there.</param>
    /// <param name="loopCount">
    /// Number of times to play the animation; 0 loops forever.
    /// </param>
    public ApngEncoder(string path, int loopCount = 0)
      : this(new FileStream(path, FileMode.Create, FileAccess.ReadWrite), loopCount, true)
    {
    }

    /// <summary>
    /// Creates an encoder writing to an existing stream.
    /// The stream must be seekable, as the frame count is back-patched once it is known;
    /// it is not owned, so it is not closed when the encoder is.
    /// </summary>
    public ApngEncoder(Stream stream, int loopCount = 0)
      : this(stream, loopCount, false)
    {
    }

    ApngEncoder(Stream stream, int loopCount, bool ownsStream)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }
      if (!stream.CanWrite)
      {
        throw new ArgumentException("Stream must be writable.", "stream");
      }
      // Seeking is needed because Finish jumps back to rewrite the acTL frame count and then
      // returns to the end.
      if (!stream.CanSeek)
      {
        throw new ArgumentException(
          "Stream must be seekable so the frame count can be back-patched on completion.",
          "stream");
      }
      // 0 means loop forever, so there is no separate sentinel value.
      if (loopCount < 0)
      {
        throw new ArgumentOutOfRangeException(
          "loopCount",
          "Loop count cannot be negative. Use 0 to loop forever.");
      }

      _stream = stream;
      _ownsStream = ownsStream;
      _loopCount = loopCount;
    }

    /// <summary>
    /// Number of frames written so far.
    /// </summary>
    public int FrameCount { get { return _frameCount; } }

    /// <summary>
    /// Writes one frame and releases nothing; the bitmap stays the caller's.
    /// </summary>
    /// <param name="delayMs">How long the frame is shown, in milliseconds.</param>
    public void AddFrame(global::Eto.Drawing.Bitmap frame, int delayMs)
    {
      if (_finished)
      {
        throw new InvalidOperationException("Cannot add frames after the encoder has been finished.");
      }
      if (frame == null)
      {
        throw new ArgumentNullException("frame");
      }
      if (delayMs < 0)
      {
        throw new ArgumentOutOfRangeException("delayMs", "Frame delay cannot be negative.");
      }

      int width;
      int height;

      // Pixels are read before anything is written, so a bitmap that is not 32 bpp fails without
      // leaving a partial header or frame in the stream.
      var raw = ReadFilteredPixels(frame, out width, out height);

      if (_frameCount == 0)
      {
        // The header can only be written here, because the canvas size is first known from the
        // first frame. Later frames are checked against it.
        WriteHeader(width, height);
      }
      else if (width != _width || height != _height)
      {
        throw new ArgumentException(
          string.Format(
            "Frame {0} is {1}x{2} but the animation is {3}x{4}. " +
            "All frames must share the same dimensions.",
            _frameCount,
            width,
            height,
            _width,
            _height),
          "frame");
      }

      // Compression runs before fcTL is written, so a failure during compression leaves no orphan
      // fcTL behind.
      var compressed = ZlibCompress(raw);

      WriteFrameControl(delayMs);

      if (_frameCount == 0)
      {
        // The first frame is the fallback image, stored as ordinary IDAT data.
        WriteChunk("IDAT", compressed);
      }
      else
      {
        // Every later frame is fdAT, which differs from IDAT only by a sequence number
        // prepended to the data.
        var data = new byte[4 + compressed.Length];
        // The sequence counter is shared with fcTL, so frame n's fcTL and fdAT take consecutive
        // numbers. With two frames the numbers run fcTL 0, IDAT (no number), fcTL 1, fdAT 2, and
        // they must stay gapless.
        WriteUInt32(data, 0, _sequence++);
        Buffer.BlockCopy(compressed, 0, data, 4, compressed.Length);
        WriteChunk("fdAT", data);
      }

      // This is bumped only after the frame's chunks are out. A throw part-way leaves the count at
      // the number of complete frames.
      _frameCount++;
    }

    /// <summary>
    /// Writes the closing chunk and patches the real frame count into acTL.
    /// Must be called once, after the last frame.
    /// </summary>
    public void Finish()
    {
      // A second call is a no-op, so Dispose after an explicit Finish does not write IEND twice.
      if (_finished)
      {
        return;
      }
      if (_frameCount == 0)
      {
        throw new InvalidOperationException("Cannot finish an animation that has no frames.");
      }

      WriteChunk("IEND", EmptyData);

      // Re-emit acTL with the true count. The chunk's length does not change, so the rest
      // of the stream stays exactly as it is and only these 12 bytes need rewriting.
      var end = _stream.Position;

      var actlData = new byte[8];
      WriteUInt32(actlData, 0, (uint)_frameCount);
      WriteUInt32(actlData, 4, (uint)_loopCount);

      var actlType = new byte[] { (byte)'a', (byte)'c', (byte)'T', (byte)'L' };

      // Only the 8 acTL data bytes and the 4 CRC bytes that follow them are overwritten. The
      // chunk's length and type bytes before them are unchanged, and the CRC is recomputed because
      // the data changed.
      _stream.Position = _frameCountPosition;
      _stream.Write(actlData, 0, actlData.Length);

      var crc = new byte[4];
      WriteUInt32(crc, 0, Crc32(actlType, actlData));
      _stream.Write(crc, 0, 4);

      _stream.Position = end;
      _stream.Flush();

      _finished = true;
    }

    public void Dispose()
    {
      try
      {
        // Finish throws when there are no frames, so an empty encoder skips it and only releases
        // the stream.
        if (!_finished && _frameCount > 0)
        {
          Finish();
        }
      }
      finally
      {
        if (_ownsStream)
        {
          _stream.Dispose();
        }
      }
    }

    /// <summary>
    /// Encodes a whole sequence in one call, for when every frame is already in memory.
    /// </summary>
    public static void Encode(string path, global::Eto.Drawing.Bitmap[] frames, int delayMs, int loopCount = 0)
    {
      if (frames == null)
      {
        throw new ArgumentNullException("frames");
      }
      if (frames.Length == 0)
      {
        throw new ArgumentException("At least one frame is required.", "frames");
      }

      // Dispose finishes the file if a frame throws partway. In that case it holds the frames
      // added before the failure.
      using (var encoder = new ApngEncoder(path, loopCount))
      {
        foreach (var frame in frames)
        {
          encoder.AddFrame(frame, delayMs);
        }
        encoder.Finish();
      }
    }

    // ---------------------------------------------------------------
    // Chunk writers
    // ---------------------------------------------------------------

    void WriteHeader(int width, int height)
    {
      _width = width;
      _height = height;

      _stream.Write(Signature, 0, Signature.Length);

      // IHDR - bit depth 8, colour type 6 (RGBA), no interlace.
      var ihdr = new byte[13];
      WriteUInt32(ihdr, 0, (uint)width);
      WriteUInt32(ihdr, 4, (uint)height);
      ihdr[8] = 8;
      ihdr[9] = 6;
      ihdr[10] = 0;      // compression: always deflate
      ihdr[11] = 0;      // filtering method: always method 0
      ihdr[12] = 0;      // interlace: none
      WriteChunk("IHDR", ihdr);

      // acTL with a provisional frame count, fixed by Finish() once it is known.
      var actl = new byte[8];
      WriteUInt32(actl, 0, 0);
      WriteUInt32(actl, 4, (uint)_loopCount);

      // Position of the frame-count field - 8 bytes into the acTL data (length + type).
      _frameCountPosition = _stream.Position + 8;

      WriteChunk("acTL", actl);
    }

    void WriteFrameControl(int delayMs)
    {
      // Delay is expressed as num/den seconds. The denominator is pinned to 1000 so the
      // full range of milliseconds is representable; a numerator over 65535 is clamped.
      var numerator = (ushort)Math.Min(delayMs, ushort.MaxValue);

      var fctl = new byte[26];
      // fcTL takes a sequence number before the frame's data chunk does, so it must be written
      // first.
      WriteUInt32(fctl, 0, _sequence++);
      WriteUInt32(fctl, 4, (uint)_width);
      WriteUInt32(fctl, 8, (uint)_height);
      WriteUInt32(fctl, 12, 0);            // x_offset
      WriteUInt32(fctl, 16, 0);            // y_offset
      WriteUInt16(fctl, 20, numerator);    // delay_num
      WriteUInt16(fctl, 22, 1000);         // delay_den
      fctl[24] = 0;                        // dispose_op: leave the canvas as-is
      fctl[25] = 0;                        // blend_op: overwrite rather than alpha-blend

      WriteChunk("fcTL", fctl);
    }

    // ---------------------------------------------------------------
    // Pixel data
    // ---------------------------------------------------------------

    static unsafe byte[] ReadFilteredPixels(global::Eto.Drawing.Bitmap frame, out int width, out int height)
    {
      using (var data = frame.Lock())
      {
        if (data.BitsPerPixel != 32)
        {
          throw new ArgumentException("Only 32-bits-per-pixel bitmaps can be encoded.", "frame");
        }

        width = data.Image.Width;
        height = data.Image.Height;

        var stride = width * 4;
        // Each row is 1 filter byte plus 4 bytes per pixel. A 100x50 frame gives 50 * 401 = 20050
        // bytes.
        var raw = new byte[height * (stride + 1)];

        var pointer = (byte*)data.Data;
        var pixelSpace = new Grasshopper2.Extensions.PixelSpace(data);
        var rawIndex = 0;

        for (var y = 0; y < height; y++)
        {
          // Filter type 0 (None) for the row.
          raw[rawIndex++] = 0;

          // The start of each row is looked up afresh rather than continued from the end of the
          // previous row, so any row padding in the locked data is skipped.
          var src = pointer + pixelSpace.Offset(0, y);

          for (var x = 0; x < width; x++)
          {
            // TranslateDataToArgb unpacks the frame's channel order.
            var argb = data.TranslateDataToArgb(*(int*)src);

            raw[rawIndex++] = (byte)((argb >> 16) & 0xff);   // R
            raw[rawIndex++] = (byte)((argb >> 8) & 0xff);    // G
            raw[rawIndex++] = (byte)(argb & 0xff);           // B
            raw[rawIndex++] = (byte)((argb >> 24) & 0xff);   // A

            // The source advances by the bitmap's own pixel size, while the output always packs 4
            // bytes as R, G, B, A.
            src += data.BytesPerPixel;
          }
        }

        return raw;
      }
    }

    // ---------------------------------------------------------------
    // Compression - zlib framing around a raw deflate stream.
    // ---------------------------------------------------------------

    static byte[] ZlibCompress(byte[] raw)
    {
      byte[] deflated;
      using (var memory = new MemoryStream())
      {
        using (var deflate = new DeflateStream(memory, CompressionLevel.Optimal, true))
        {
          deflate.Write(raw, 0, raw.Length);
        }
        deflated = memory.ToArray();
      }

      // 2-byte zlib header (deflate, 32K window) + data + Adler-32 of the raw bytes.
      var output = new byte[2 + deflated.Length + 4];
      // 0x789C is divisible by 31, as the zlib header check requires. It marks deflate with a 32K
      // window.
      output[0] = 0x78;
      output[1] = 0x9C;
      Buffer.BlockCopy(deflated, 0, output, 2, deflated.Length);
      // The Adler-32 is taken over the uncompressed bytes and stored big-endian after the deflate
      // data.
      WriteUInt32(output, 2 + deflated.Length, Adler32(raw));
      return output;
    }

    // ---------------------------------------------------------------
    // Low-level writing
    // ---------------------------------------------------------------

    void WriteChunk(string type, byte[] data)
    {
      var length = new byte[4];
      WriteUInt32(length, 0, (uint)data.Length);
      _stream.Write(length, 0, 4);

      var typeBytes = new byte[]
      {
        (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3]
      };
      _stream.Write(typeBytes, 0, 4);

      if (data.Length > 0)
      {
        _stream.Write(data, 0, data.Length);
      }

      // The CRC covers the type and data together, but never the length.
      var crc = new byte[4];
      // Passing the type and data as two arrays avoids building a concatenated copy just for the
      // CRC.
      WriteUInt32(crc, 0, Crc32(typeBytes, data));
      _stream.Write(crc, 0, 4);
    }

    static uint[] BuildCrcTable()
    {
      var table = new uint[256];
      for (uint n = 0; n < 256; n++)
      {
        var c = n;
        for (var k = 0; k < 8; k++)
        {
          // This uses the reflected polynomial 0xEDB88320, which is the CRC-32 that PNG chunks
          // use.
          c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        table[n] = c;
      }
      return table;
    }

    static readonly uint[] CrcTable = BuildCrcTable();

    static uint Crc32(byte[] head, byte[] tail)
    {
      // The register starts at all ones and is inverted at the end, as the PNG CRC is defined.
      var crc = 0xFFFFFFFFu;
      for (var i = 0; i < head.Length; i++)
        crc = CrcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
      for (var i = 0; i < tail.Length; i++)
        crc = CrcTable[(crc ^ tail[i]) & 0xFF] ^ (crc >> 8);
      return crc ^ 0xFFFFFFFFu;
    }

    static uint Adler32(byte[] data)
    {
      const uint MOD = 65521;
      uint s1 = 1, s2 = 0;

      // Block the modulo so s2 cannot overflow.
      int i = 0, len = data.Length;
      while (i < len)
      {
        // 5552 is the largest run of bytes after which s2 still fits in 32 bits, even when every
        // byte is 255. Taking the modulo once per run instead of per byte keeps the result
        // identical.
        var block = Math.Min(5552, len - i);
        for (var k = 0; k < block; k++)
        {
          s1 += data[i++];
          s2 += s1;
        }
        s1 %= MOD;
        s2 %= MOD;
      }

      return (s2 << 16) | s1;
    }

    static void WriteUInt32(byte[] buffer, int index, uint value)
    {
      // PNG stores all multi-byte integers big-endian.
      buffer[index] = (byte)(value >> 24);
      buffer[index + 1] = (byte)(value >> 16);
      buffer[index + 2] = (byte)(value >> 8);
      buffer[index + 3] = (byte)value;
    }

    static void WriteUInt16(byte[] buffer, int index, ushort value)
    {
      buffer[index] = (byte)(value >> 8);
      buffer[index + 1] = (byte)value;
    }
  }
}
