/*
 * Holds one road-network segment (junction identifiers, category, text attributes, speed limit and
 * vertex geometry) and turns arrays of them into a compact binary stream and back. Write emits a
 * tag string and a count, then each segment's fields in a fixed order. Read checks the tag and
 * consumes the same fields in the same order, so the two methods must always change together.
 * Heights are optional per segment: a boolean before the vertices says whether they are present.
 * Both methods leave the caller's stream open.
 */
using System;
using System.IO;
using System.Text;

namespace VectorComponents.Graphs.Geodata
{
    /// <summary>One centreline record of the road network (WVK).</summary>
    internal sealed class RoadSegment
    {
        public long Id;
        /// <summary>Identifiers of the junctions (knooppunten) at either end of the segment.</summary>
        public long JunctionStart, JunctionEnd;
        public RoadCategory Category;
        /// <summary>Direction of travel.</summary>
        public string Direction;
        public string Street, RoadNumber, Authority, FunctionalClass;
        /// <summary>Maximum speed in km/h.</summary>
        public byte Speed;
        /// <summary>
        /// Vertex coordinates of the segment. When Heights is present, it holds one value per point
        /// at the same index.
        /// </summary>
        public (double X, double Y)[] Points;
        /// <summary>
        /// Null means the segment has no heights. Otherwise Write and Read need at least as many
        /// heights as there are points.
        /// </summary>
        public double[] Heights;

        /// <summary>
        /// Written first and checked by Read. Any stream written under a different tag is rejected.
        /// </summary>
        private const string Tag = "RoadSegments2";

        /// <summary>Whether passenger car traffic may use the segment.</summary>
        public static bool IsCarCategory(RoadCategory category) =>
            category == RoadCategory.Motorway || category == RoadCategory.MainRoad ||
            category == RoadCategory.Street || category == RoadCategory.Residential;

        /// <summary>A junction key, immune to the small differences between the distinct geometries that share junctions.</summary>
        public static long JunctionKey(double x, double y) =>
            ((long) Math.Round(x * 100) << 31) ^ (long) Math.Round(y * 100);

        /// <summary>
        /// Strings are written by BinaryWriter as UTF-8 with a length prefix. Points must be
        /// non-null for every segment, because its Length is read unconditionally.
        /// </summary>
        public static void Write(Stream stream, RoadSegment[] segments)
        {
            using BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            writer.Write(Tag);
            writer.Write(segments.Length);
            foreach (RoadSegment segment in segments)
            {
                writer.Write(segment.Id);
                writer.Write(segment.JunctionStart);
                writer.Write(segment.JunctionEnd);
                writer.Write((int) segment.Category);
                // Null strings are stored as empty strings, so after a round trip these fields
                // come back as "" rather than null.
                writer.Write(segment.Direction ?? string.Empty);
                writer.Write(segment.Street ?? string.Empty);
                writer.Write(segment.RoadNumber ?? string.Empty);
                writer.Write(segment.Authority ?? string.Empty);
                writer.Write(segment.FunctionalClass ?? string.Empty);
                writer.Write(segment.Speed);
                // The vertex count comes before the heights flag, and Read relies on exactly this
                // order.
                writer.Write(segment.Points.Length);
                writer.Write(segment.Heights != null);
                for (int i = 0; i < segment.Points.Length; i++)
                {
                    writer.Write(segment.Points[i].X);
                    writer.Write(segment.Points[i].Y);
                    // Heights are interleaved per vertex. Two vertices with heights are stored as
                    // X0, Y0, H0, X1, Y1, H1; without heights the same data is X0, Y0, X1, Y1.
                    if (segment.Heights != null)
                        writer.Write(segment.Heights[i]);
                }
            }
        }

        public static RoadSegment[] Read(Stream stream)
        {
            using BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            // A stream that does not start with the tag is refused before any counts are trusted.
            if (reader.ReadString() != Tag)
                throw new InvalidDataException("Unrecognised road segment data.");
            int count = reader.ReadInt32();
            RoadSegment[] segments = new RoadSegment[count];
            for (int s = 0; s < count; s++)
            {
                // Object initializers run in textual order, which reproduces Write's field
                // sequence from Id to Speed.
                RoadSegment segment = new RoadSegment
                {
                    Id = reader.ReadInt64(),
                    JunctionStart = reader.ReadInt64(),
                    JunctionEnd = reader.ReadInt64(),
                    Category = (RoadCategory) reader.ReadInt32(),
                    Direction = reader.ReadString(),
                    Street = reader.ReadString(),
                    RoadNumber = reader.ReadString(),
                    Authority = reader.ReadString(),
                    FunctionalClass = reader.ReadString(),
                    Speed = reader.ReadByte(),
                };
                int vertices = reader.ReadInt32();
                bool heights = reader.ReadBoolean();
                segment.Points = new (double X, double Y)[vertices];
                // Heights is only allocated when the flag is set, which restores the null /
                // non-null distinction that Write recorded.
                segment.Heights = heights ? new double[vertices] : null;
                for (int i = 0; i < vertices; i++)
                {
                    // Tuple elements are evaluated left to right, so X is read before Y, matching
                    // the write order.
                    segment.Points[i] = (reader.ReadDouble(), reader.ReadDouble());
                    if (heights)
                        segment.Heights[i] = reader.ReadDouble();
                }
                segments[s] = segment;
            }
            return segments;
        }
    }
}
