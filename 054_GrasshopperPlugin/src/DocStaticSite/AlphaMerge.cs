namespace DocStaticSite;

/// <summary>
/// Pairs a JPEG with its "NAME.alpha.jpg" transparency sibling, and tests PNGs for an
/// alpha channel that is transparent everywhere.
/// </summary>
internal static class AlphaMerge
{
    /// <summary>
    /// The sibling path when <paramref name="colourPath"/> is a JPEG with a
    /// "NAME.alpha.jpg" companion; otherwise null (no partner, or the file already IS one).
    /// </summary>
    public static string AlphaSibling(string colourPath)
    {
        // Only .jpg/.jpeg files can have a companion; every other extension returns null before
        // touching the disk.
        string ext = Path.GetExtension(colourPath);
        if (!ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) &&
            !ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
            return null;
        // The test uses the file's own extension, so "x.alpha.jpeg" is also treated as a companion
        // and never paired with "x.alpha.alpha.jpg".
        if (colourPath.EndsWith(".alpha" + ext, StringComparison.OrdinalIgnoreCase))
            return null; // it IS a sibling
        string dir = Path.GetDirectoryName(colourPath);
        string stem = Path.GetFileNameWithoutExtension(colourPath);
        // The companion always uses ".jpg", so "photo.jpeg" looks for "photo.alpha.jpg".
        string sibling = Path.Combine(dir, stem + ".alpha.jpg");
        return File.Exists(sibling) ? sibling : null;
    }

    /// <summary>
    /// True for an 8-bit, non-interlaced RGBA PNG (colour type 6) whose every alpha
    /// sample (offset % 4 == 3 after unfiltering) is &lt;= 8.
    /// Non-RGBA / malformed -> false.
    /// </summary>
    public static bool PngIsBlankRgba(string path)
    {
        try
        {
            byte[] f = File.ReadAllBytes(path);
            // Only the first four signature bytes are compared; chunk parsing then starts at
            // offset 8 regardless.
            if (f.Length < 8 || f[0] != 0x89 || f[1] != (byte)'P' || f[2] != (byte)'N' || f[3] != (byte)'G')
                return false;
            int pos = 8;
            int w = 0, h = 0; byte bitDepth = 0, colorType = 0, interlace = 0;
            using var idat = new MemoryStream();
            while (pos + 8 <= f.Length)
            {
                // Chunk lengths are big-endian; a value with the top bit set comes out negative
                // and stops the scan.
                int len = (f[pos] << 24) | (f[pos + 1] << 16) | (f[pos + 2] << 8) | f[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(f, pos + 4, 4);
                int data = pos + 8;
                if (len < 0 || data + len > f.Length) break;
                if (type == "IHDR")
                {
                    w = (f[data] << 24) | (f[data + 1] << 16) | (f[data + 2] << 8) | f[data + 3];
                    h = (f[data + 4] << 24) | (f[data + 5] << 16) | (f[data + 6] << 8) | f[data + 7];
                    bitDepth = f[data + 8]; colorType = f[data + 9]; interlace = f[data + 12];
                }
                else if (type == "IDAT") idat.Write(f, data, len);
                else if (type == "IEND") break;
                // Skip the data and its 4-byte CRC, which is not verified.
                pos = data + len + 4;
            }
            // An IHDR that is missing leaves every field at zero, so the image is rejected here.
            if (colorType != 6 || bitDepth != 8 || interlace != 0 || w <= 0 || h <= 0) return false;
            // --- inflate the zlib stream (2-byte zlib header + raw deflate) ---
            idat.Position = 2;
            // Concatenated IDAT data forms a single zlib stream; reading starts at offset 2 to
            // skip the zlib header, and the trailing checksum is ignored.
            byte[] raw; using (var de = new System.IO.Compression.DeflateStream(idat,
                       System.IO.Compression.CompressionMode.Decompress))
            using (var mem = new MemoryStream()) { de.CopyTo(mem); raw = mem.ToArray(); }
            int rowLen = w * 4;
            // Each scanline is one filter byte plus w*4 bytes, e.g. w=10, h=3 needs 3*41 = 123
            // bytes; the long cast avoids overflow in the product.
            if (raw.Length < (long)(rowLen + 1) * h) return false;
            // --- unfilter scanlines (filters 0-4), checking alpha(=offset%4==3) <= 8 ---
            byte[] prev = new byte[rowLen], cur = new byte[rowLen];
            int o = 0;
            for (int y = 0; y < h; y++)
            {
                int ft = raw[o++];
                Array.Copy(raw, o, cur, 0, rowLen); o += rowLen;
                for (int i = 0; i < rowLen; i++)
                {
                    int x = cur[i];
                    // Neighbours one pixel (4 bytes) to the left, or outside the image, count as
                    // 0, and prev starts zeroed so the first row has an all-zero row above it.
                    int a = (i >= 4) ? cur[i - 4] : 0, b = prev[i], c = (i >= 4) ? prev[i - 4] : 0;
                    switch (ft)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        // Average uses the untruncated int sum before halving; the (byte) cast
                        // below supplies the modulo-256 wrap.
                        case 3: x += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            x += (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c); break;
                    }
                    cur[i] = (byte)x;
                }
                // Alpha is checked row by row as soon as it is unfiltered, so the first opaque
                // sample exits early.
                for (int i = 3; i < rowLen; i += 4)
                    if (cur[i] > 8) return false;
                // Swap buffers so the unfiltered row becomes "above" for the next one, with no
                // allocation.
                byte[] t = prev; prev = cur; cur = t;
            }
            return true;
        }
        catch { return false; }
    }
}
