/*
 * Extracts a single speed limit per road segment from a dBASE table, read either as a plain file
 * or from a Snelheden.dbf entry inside a zip archive. The public Read opens the source and passes
 * a stream to the private Read. The private Read parses the 32-byte header and the field
 * descriptors to find the byte offsets of five named columns. It then walks the fixed-size records
 * and sums, for each segment, the length posted at each speed. Finally, for each segment, the
 * speed with the largest summed length wins, and ties go to the lower speed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace VectorComponents.Graphs.Geodata
{
    /// <summary>
    /// Reads the Wegkenmerkendatabase maximum speeds (Snelheden), published by Rijkswaterstaat.
    ///
    /// Records that do not apply at all times are dropped, the rest are grouped by segment, and
    /// for each group the speed is the one posted over the greatest summed distance of that segment.
    ///
    /// The DBF is walked one record at a time.
    /// </summary>
    internal static class SpeedTable
    {
        /// <summary>Where Snelheden is published.</summary>
        public const string DownloadPage =
            "https://downloads.rijkswaterstaatdata.nl/wkd/geogegevens/Shape/Maximum%20snelheden/";

        public const string Source = "Wegkenmerkendatabase maximum speeds, Rijkswaterstaat";
        public const string Licence = "CC0 1.0 Universal";
        public const string Attribution = "Maximum speeds from the Wegkenmerkendatabase, Rijkswaterstaat (CC0)";

        /// <summary>
        /// The posted limit along each segment, keyed by WVK_ID. Segments
        /// with nothing posted for them at all are absent from the result.
        ///
        /// segmentIds restricts what is returned; pass null for everything. <paramref name="progress"/>
        /// is reported as a fraction of the records read.
        /// </summary>
        public static Dictionary<long, byte> Read(string path, HashSet<long> segmentIds,
                                                  CancellationToken token = default,
                                                  Action<double> progress = null)
        {
            // A .zip path is searched for the entry by file name only, ignoring folders inside the
            // archive, and the first match is used. Any other path is parsed as a DBF whatever its
            // extension.
            if (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                using FileStream source = File.OpenRead(path);
                using ZipArchive archive = new ZipArchive(source, ZipArchiveMode.Read);
                ZipArchiveEntry entry = archive.Entries.FirstOrDefault(
                    e => e.Name.Equals("Snelheden.dbf", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    throw new FileNotFoundException("The zip file does not contain a Snelheden.dbf file.", path);
                using Stream stream = entry.Open();
                // The return sits inside the using scopes, so the entry stream, archive and file
                // stay open until parsing has finished.
                return Read(stream, segmentIds, token, progress);
            }
            using FileStream file = File.OpenRead(path);
            return Read(file, segmentIds, token, progress);
        }

        private static Dictionary<long, byte> Read(Stream stream, HashSet<long> segmentIds,
                                                   CancellationToken token, Action<double> progress)
        {
            // A 1 MiB buffer keeps the many small record reads from going to the underlying stream
            // one at a time.
            BufferedStream buffered = new BufferedStream(stream, 1 << 20);
            byte[] header = ReadExactly(buffered, 32);
            // The dBASE header holds the record count at byte 4, the header length at byte 8 and
            // the record length at byte 10. BitConverter reads these in the machine's byte order.
            int records = BitConverter.ToInt32(header, 4);
            ushort headerSize = BitConverter.ToUInt16(header, 8);
            ushort recordSize = BitConverter.ToUInt16(header, 10);

            Dictionary<string, (int Offset, int Length)> field = new Dictionary<string, (int, int)>(StringComparer.Ordinal);
            // The rest of the header is a series of 32-byte field descriptors, followed by a 0x0D
            // terminator.
            byte[] descriptors = ReadExactly(buffered, headerSize - 32);
            int offset = 1; // the first byte of every record is the deletion flag
            // The loop stops at the terminator or when fewer than 32 descriptor bytes remain.
            for (int p = 0; p + 32 <= descriptors.Length && descriptors[p] != 0x0D; p += 32)
            {
                // A descriptor starts with a null-padded 11-byte name, and byte 16 holds the field
                // width.
                string name = Encoding.ASCII.GetString(descriptors, p, 11).TrimEnd('\0');
                byte length = descriptors[p + 16];
                // Offsets accumulate in descriptor order, and a repeated name overwrites the
                // earlier entry. For example, widths 10 and 3 give offsets 1 and 11.
                field[name] = (offset, length);
                offset += length;
            }
            (int Offset, int Length) record_segment = field["WVK_ID"];
            (int Offset, int Length) record_speed = field["MAXSHD"];
            (int Offset, int Length) record_from = field["VAN"];
            (int Offset, int Length) record_to = field["NAAR"];
            (int Offset, int Length) record_hours = field["BEGINTIJD"];

            // Maps each segment identifier to a map from speed to the summed length posted at that
            // speed.
            Dictionary<long, Dictionary<byte, double>> accumulated = new Dictionary<long, Dictionary<byte, double>>();
            byte[] record = new byte[recordSize];
            for (int n = 0; n < records; n++)
            {
                // True at n = 0, 65536, 131072 and so on. Cancellation and progress are therefore
                // checked before the first record and then every 65,536 records.
                if ((n & 0xFFFF) == 0)
                {
                    token.ThrowIfCancellationRequested();
                    progress?.Invoke(n / (double) records);
                }
                ReadExactly(buffered, record);

                // Records whose WVK_ID is blank or not an integer are skipped.
                if (!long.TryParse(Field(record, record_segment), out long segment))
                    continue;
                if (segmentIds != null && !segmentIds.Contains(segment))
                    continue;
                // Any non-blank BEGINTIJD marks the record as time-limited, whatever its value.
                if (Field(record, record_hours).Length > 0)
                    continue; // applies on certain hours only, not at all times

                // byte.TryParse also rejects values above 255 and text with decimals such as
                // "80.0". Zero speeds are dropped as well.
                if (!byte.TryParse(Field(record, record_speed), out byte speed) || speed == 0)
                    continue;
                // A failed parse leaves the value at 0, so a blank VAN measures from 0.
                double.TryParse(Field(record, record_from), NumberStyles.Float, CultureInfo.InvariantCulture, out double from);
                double.TryParse(Field(record, record_to), NumberStyles.Float, CultureInfo.InvariantCulture, out double to);
                // The absolute difference handles reversed ranges, and the floor of 1 gives a
                // zero-length range some weight. For example, VAN 120 and NAAR 80 give 40, while
                // VAN equal to NAAR gives 1.
                double length = Math.Max(Math.Abs(to - from), 1);

                if (!accumulated.TryGetValue(segment, out Dictionary<byte, double> posted))
                    accumulated[segment] = posted = new Dictionary<byte, double>();
                // so_far is 0 the first time this speed is seen for the segment.
                posted.TryGetValue(speed, out double so_far);
                posted[speed] = so_far + length;
            }
            progress?.Invoke(1);

            Dictionary<long, byte> limits = new Dictionary<long, byte>();
            // Example: 80 km/h over 500 and 50 km/h over 300 gives 80. Equal sums of 300 each give
            // 50, because ThenBy picks the lower speed.
            foreach (KeyValuePair<long, Dictionary<byte, double>> segment in accumulated)
                limits[segment.Key] = segment.Value
                    .OrderByDescending(p => p.Value)
                    .ThenBy(p => p.Key)
                    .First().Key;
            return limits;
        }

        /// <summary>
        /// Latin-1 maps each byte to exactly one character, so offsets and widths stay aligned.
        /// Trim removes the space padding of fixed-width fields.
        /// </summary>
        private static string Field(byte[] record, (int Offset, int Length) field) =>
            Latin1.GetString(record, field.Offset, field.Length).Trim();

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            ReadExactly(stream, buffer);
            return buffer;
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than requested, so it is called repeatedly until the
        /// buffer is full. A zero-byte read before then means the file ended early.
        /// </summary>
        private static void ReadExactly(Stream stream, byte[] buffer)
        {
            int filled = 0;
            while (filled < buffer.Length)
            {
                int read = stream.Read(buffer, filled, buffer.Length - filled);
                if (read <= 0)
                    throw new EndOfStreamException("Unexpected end of DBF file.");
                filled += read;
            }
        }

        /// <summary>
        /// Code page 28591 is ISO-8859-1.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
    }
}
