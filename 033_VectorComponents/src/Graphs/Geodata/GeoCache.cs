/*
 * Caches roads, ground heights and speed tables on disk as gzip-compressed binary files under one
 * folder, with each kind in its own subfolder. Road and height requests are split into square grid
 * tiles. Tiles that are absent or older than their maximum age are downloaded in parallel and
 * stored, and then every tile of the area is read back from disk and merged. Speed tables are
 * parsed once per source file and read from the cache afterwards. All writes go through Store and
 * all reads through Load, which share the gzip format and the rule that a damaged file is deleted
 * and reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VectorComponents.Graphs.Geodata
{
    // Stores downloaded geodata as squared, compressed binary tiles, grouped by source.
    internal sealed class GeoCache
    {
        /// <summary>
        /// Road tiles are square, so tile (tx, ty) spans tx*1000 to (tx+1)*1000 m in X, and
        /// likewise in Y. The same edge is used for a level-0 height tile, which is 500 cells of 2
        /// m.
        /// </summary>
        const double RoadTileSize = 1000;    // m
        const int HeightTileCells = 500;     // lowest-level height tiles are 500x500 = 1x1 km
        const double HeightBaseCell = 2;     // m, resolution of the lowest level
        const int MaxHeightCells = 2500;     // largest request is 2500x2500 = 5x5 km
        const string HeightTag = "AhnHeights2";
        /// <summary>
        /// Marks a cell without a height in the stored data; ReadHeights maps it back to NaN.
        /// </summary>
        const int UnknownHeight = int.MinValue;
        /// <summary>
        /// Caps the number of simultaneous tile downloads, for roads and heights alike.
        /// </summary>
        const int Concurrency = 4;
        static readonly TimeSpan RoadMaxAge = TimeSpan.FromDays(30);
        static readonly TimeSpan HeightMaxAge = TimeSpan.FromDays(365);   // ground heights change slowly
        const string SpeedTag = "WkdSpeeds1";

        readonly string _folder, _heightFolder, _speedFolder;

        public GeoCache(string folder)
        {
            _folder = folder;
            _heightFolder = System.IO.Path.Combine(folder, "AHN");
            _speedFolder = System.IO.Path.Combine(folder, "WKD");
        }

        // Roads

        static IEnumerable<(int X, int Y)> RoadTiles(double minX, double minY, double maxX, double maxY)
        {
            // Floors the minimum to its tile index and keeps adding tiles while the tile's lower
            // edge is below the maximum. For example, minX 1500 and maxX 3000 give tx 1 and 2. A
            // maximum lying exactly on a tile edge adds no tile starting there, so min == max ==
            // 1000 yields no tiles at all.
            for (int tx = (int)Math.Floor(minX / RoadTileSize); tx * RoadTileSize < maxX; tx++)
                for (int ty = (int)Math.Floor(minY / RoadTileSize); ty * RoadTileSize < maxY; ty++)
                    yield return (tx, ty);
        }

        /// <summary>
        /// Road tiles are kept per country, so equal tile indices for different countries never
        /// share a file.
        /// </summary>
        string RoadTileFile(RoadCountry country, (int X, int Y) tile) =>
            System.IO.Path.Combine(_folder, country.CacheFolder, $"{tile.X}_{tile.Y}.bin.gz");

        /// <summary>
        /// Counts, without downloading anything, the tiles that Roads would fetch for the same area
        /// and country.
        /// </summary>
        public int MissingRoadTiles(RoadCountry country, double minX, double minY, double maxX, double maxY)
        {
            int missing = 0;
            foreach (var tile in RoadTiles(minX, minY, maxX, maxY))
                if (!IsFresh(RoadTileFile(country, tile), RoadMaxAge)) missing++;
            return missing;
        }

        public RoadSegment[] Roads(RoadCountry country, double minX, double minY, double maxX, double maxY,
            CancellationToken token, Action<double> progress = null)
        {
            var tiles = RoadTiles(minX, minY, maxX, maxY).ToArray();
            // Only tiles that are missing or older than 30 days are fetched; fresh ones are simply
            // read from disk below.
            var missing = tiles.Where(t => !IsFresh(RoadTileFile(country, t), RoadMaxAge)).ToArray();
            int done = 0;
            // Each tile is its own file and Store uses a unique temp name, so up to four downloads
            // can run at once. Cancelling the token stops the loop with an
            // OperationCanceledException.
            Parallel.ForEach(missing,
                new ParallelOptions { MaxDegreeOfParallelism = Concurrency, CancellationToken = token },
                tile =>
                {
                    double x = tile.X * RoadTileSize, y = tile.Y * RoadTileSize;
                    var segments = country.Download(x, y, x + RoadTileSize, y + RoadTileSize, token);
                    Store(RoadTileFile(country, tile), s => RoadSegment.Write(s, segments));
                    // Interlocked keeps the count exact across threads. Progress is reported from
                    // worker threads as a fraction of the fetched tiles, not of all tiles in the
                    // area.
                    progress?.Invoke((double)Interlocked.Increment(ref done) / missing.Length);
                });

            // Load everything and de-duplicate roads that occur in overlapping tiles.
            var all = new Dictionary<long, RoadSegment>();
            // Every tile of the area is loaded, including those cached earlier. A road crossing a
            // tile edge appears in several tiles, and the copy read later with the same Id
            // replaces the earlier one.
            foreach (var tile in tiles)
                foreach (var segment in Load(RoadTileFile(country, tile), RoadSegment.Read))
                    all[segment.Id] = segment;
            return all.Values.ToArray();
        }

        // Heights. Cells are grouped in squared tiles until the whole area is covered at most 5x5 km.

        static int HeightLevel(double minX, double minY, double maxX, double maxY)
        {
            double extent = Math.Max(maxX - minX, maxY - minY);
            int level = 0;
            while (extent / (HeightBaseCell * (1 << level)) > MaxHeightCells) level++;  // finest level within 5x5 km
            return level;
        }

        static IEnumerable<(int X, int Y)> HeightTiles(int level, double minX, double minY, double maxX, double maxY)
        {
            // The tile edge is 1000 m * 2^level. This equals HeightTileCells * cell in Heights
            // (500 * 2 m * 2^level), so the tiles of one level line up with the cell grid.
            double size = RoadTileSize * (1 << level);
            for (int tx = (int)Math.Floor(minX / size); tx * size < maxX; tx++)
                for (int ty = (int)Math.Floor(minY / size); ty * size < maxY; ty++)
                    yield return (tx, ty);
        }

        /// <summary>
        /// Each level has its own folder because the same tile indices cover different extents at
        /// different levels.
        /// </summary>
        string HeightTileFile(int level, (int X, int Y) tile) =>
            System.IO.Path.Combine(_heightFolder, $"L{level}", $"{tile.X}_{tile.Y}.bin.gz");

        public int MissingHeightTiles(double minX, double minY, double maxX, double maxY)
        {
            // Uses the same level choice as Heights, so the count matches what Heights would
            // download.
            int level = HeightLevel(minX, minY, maxX, maxY);
            int missing = 0;
            foreach (var tile in HeightTiles(level, minX, minY, maxX, maxY))
                if (!IsFresh(HeightTileFile(level, tile), HeightMaxAge)) missing++;
            return missing;
        }

        // Returns one squared grid of heights covering the requested area.
        public HeightGrid Heights(double minX, double minY, double maxX, double maxY,
            CancellationToken token, Action<double> progress = null)
        {
            int level = HeightLevel(minX, minY, maxX, maxY);
            // At level 2, for example, the cell is 8 m and the tile edge is 4000 m.
            double cell = HeightBaseCell * (1 << level);
            double size = HeightTileCells * cell;

            var tiles = HeightTiles(level, minX, minY, maxX, maxY).ToArray();
            var missing = tiles.Where(t => !IsFresh(HeightTileFile(level, t), HeightMaxAge)).ToArray();
            int done = 0;
            Parallel.ForEach(missing,
                new ParallelOptions { MaxDegreeOfParallelism = Concurrency, CancellationToken = token },
                tile =>
                {
                    double x = tile.X * size, y = tile.Y * size;
                    // Each tile is requested with exactly 500 cells per side at this level's cell
                    // size.
                    var grid = AhnClient.DownloadGrid(x, y, x + size, y + size, cell, HeightTileCells, token, null);
                    Store(HeightTileFile(level, tile), s => WriteHeights(s, grid));
                    progress?.Invoke((double)Interlocked.Increment(ref done) / missing.Length);
                });

            // Load everything and place each tile in a rectangular cell grid.
            int x0 = tiles.Min(t => t.X), y0 = tiles.Min(t => t.Y);
            // The output grid spans the bounding box of the tile indices, with 500 cells per tile
            // in each direction. With no tiles, Min throws InvalidOperationException.
            int tw = tiles.Max(t => t.X) - x0 + 1, th = tiles.Max(t => t.Y) - y0 + 1;
            int width = tw * HeightTileCells, height = th * HeightTileCells;
            var values = new float[width * height];
            // Cells that no tile fills stay NaN, matching how unknown heights are stored.
            for (int i = 0; i < values.Length; i++) values[i] = float.NaN;
            foreach (var tile in tiles)
            {
                var stored = Load(HeightTileFile(level, tile), ReadHeights);
                // Rows run from north to south, so tile Y is flipped. With three tile rows, the
                // tile where tile.Y == y0 starts at row 1000 and the top tile starts at row 0.
                int hx = (tile.X - x0) * HeightTileCells, hj = (th - 1 - (tile.Y - y0)) * HeightTileCells;
                // Both dimensions are clamped to 500, so a stored tile of another size cannot
                // spill out of its slot. A smaller tile leaves the rest of its slot NaN.
                for (int j = 0; j < Math.Min(stored.Height, HeightTileCells); j++)
                    Array.Copy(stored.Values, j * stored.Width,
                        values, (hj + j) * width + hx, Math.Min(stored.Width, HeightTileCells));
            }
            // The origin is the west and north edge of the whole tile block, which can reach
            // beyond the requested area.
            return new HeightGrid(x0 * size, (y0 + th) * size, cell, width, height, values);
        }

        // Stores heights as centimetre differences along each row, which compress better than float32.

        static void WriteHeights(Stream stream, HeightGrid grid)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(HeightTag);
                writer.Write(grid.MinX);
                writer.Write(grid.MaxY);
                writer.Write(grid.CellSize);
                writer.Write(grid.Width);
                writer.Write(grid.Height);
                for (int j = 0; j < grid.Height; j++)
                {
                    // Each row restarts from zero, so its first entry is the absolute height in cm
                    // and every row decodes on its own.
                    int previous = 0;
                    for (int i = 0; i < grid.Width; i++)
                    {
                        float value = grid.Values[j * grid.Width + i];
                        // Heights are rounded to whole centimetres, and NaN becomes the sentinel.
                        int cm = float.IsNaN(value) ? UnknownHeight : (int)Math.Round(value * 100);
                        // For example, 12.34, 12.40 and 12.41 m are written as 1234, 6 and 1.
                        // Differences to or from the sentinel exceed the int range and wrap
                        // around; ReadHeights adds them back with the same wrapping, which
                        // restores the exact value.
                        writer.Write(cm - previous);
                        previous = cm;
                    }
                }
            }
        }

        static HeightGrid ReadHeights(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // A tag mismatch throws InvalidDataException, which Load turns into deleting the
                // cache file.
                if (reader.ReadString() != HeightTag) throw new InvalidDataException("Unrecognised height data.");
                double minX = reader.ReadDouble(), maxY = reader.ReadDouble(), cell = reader.ReadDouble();
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                var values = new float[width * height];
                for (int j = 0; j < height; j++)
                {
                    int previous = 0;
                    for (int i = 0; i < width; i++)
                    {
                        // Adding each difference to the previous value rebuilds the centimetre
                        // heights that WriteHeights started from.
                        int cm = previous + reader.ReadInt32();
                        values[j * width + i] = cm == UnknownHeight ? float.NaN : cm * 0.01f;
                        previous = cm;
                    }
                }
                return new HeightGrid(minX, maxY, cell, width, height, values);
            }
        }

        // Speed tables

        string SpeedFile(string path)
        {
            var info = new FileInfo(path);
            // The cache name includes the source file's size and last-write ticks, so an edited
            // table maps to a new cache file. For example, speeds.csv of 2048 bytes becomes
            // speeds_2048_<ticks>.bin.gz.
            string name = System.IO.Path.GetFileNameWithoutExtension(path) + "_" + info.Length + "_" + info.LastWriteTimeUtc.Ticks;
            // Each character that is invalid in a file name becomes an underscore.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return System.IO.Path.Combine(_speedFolder, name + ".bin.gz");
        }

        /// <summary>
        /// Only checks that the cache file exists; the file can still be damaged, which Speeds
        /// handles.
        /// </summary>
        public bool HasSpeeds(string path) => File.Exists(SpeedFile(path));

        // Reads a (possibly large) table once; the result is cached keyed on the file size and date.
        public Dictionary<long, byte> Speeds(string path, CancellationToken token, Action<double> progress = null)
        {
            string file = SpeedFile(path);
            // When InvalidDataException arrives, Load has already deleted the damaged file.
            // Falling through then reparses the source and stores a new copy, while other errors
            // propagate.
            if (File.Exists(file))
                try { return Load(file, ReadSpeeds); }
                catch (InvalidDataException) { /* damaged cache file; write again below */ }

            var speeds = SpeedTable.Read(path, null, token, progress);
            Store(file, s => WriteSpeeds(s, speeds));
            return speeds;
        }

        static void WriteSpeeds(Stream stream, Dictionary<long, byte> speeds)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(SpeedTag);
                writer.Write(speeds.Count);
                // Sorting by key makes equal tables produce identical output regardless of
                // dictionary order.
                foreach (var pair in speeds.OrderBy(p => p.Key))
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
            }
        }

        static Dictionary<long, byte> ReadSpeeds(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                if (reader.ReadString() != SpeedTag) throw new InvalidDataException("Unrecognised speed data.");
                int count = reader.ReadInt32();
                var speeds = new Dictionary<long, byte>(count);
                // Entries are assigned through the indexer, so a repeated key keeps its last
                // value.
                for (int i = 0; i < count; i++) speeds[reader.ReadInt64()] = reader.ReadByte();
                return speeds;
            }
        }

        // Compressed tile storage

        static bool IsFresh(string file, TimeSpan maxAge) =>
            File.Exists(file) && DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < maxAge;

        /// <summary>
        /// Writes to a temp file and then moves the finished file into place, so readers never open
        /// a half-written cache file under the final name.
        /// </summary>
        static void Store(string file, Action<Stream> write)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // A unique temp name per call keeps concurrent writers of the same tile from clashing.
            string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // The nested usings dispose the buffer, then the gzip stream, then the file. This
            // writes the gzip trailer and closes the file before the move below.
            using (var stream = File.Create(temp))
            using (var gzip = new GZipStream(stream, System.IO.Compression.CompressionLevel.Optimal))
            using (var buffer = new BufferedStream(gzip, 65536))
                write(buffer);
            try
            {
                // The old file is removed first because File.Move does not overwrite. If another
                // writer creates the file in between, the move throws IOException.
                if (File.Exists(file)) File.Delete(file);
                File.Move(temp, file);
            }
            catch (IOException)
            {
                File.Delete(temp);      // another process wrote it first; either copy is fine
            }
        }

        /// <summary>
        /// Decompresses the file and hands the buffered stream to the given reader. A missing file
        /// throws FileNotFoundException, which is not caught here.
        /// </summary>
        static T Load<T>(string file, Func<Stream, T> read)
        {
            // A damaged file (interrupted write, full disk) would otherwise fail permanently.
            try
            {
                using (var stream = File.OpenRead(file))
                using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                using (var buffer = new BufferedStream(gzip, 65536))
                    return read(buffer);
            }
            catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
            {
                // A failed delete is ignored so that the original damage is still reported.
                try { File.Delete(file); } catch (IOException) { }
                throw new InvalidDataException("The cached file '" + file + "' was damaged and has been removed. Please try again.", e);
            }
        }
    }
}
