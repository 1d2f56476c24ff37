/*
 * Runs hold a polyline as an array of points in Value, and the Make overloads pick the subclass: a
 * fixed one, one driven by Dot points, or one trimmed by a named state. Update(name, value) lets
 * the variable subclasses rebuild Value, and Draw, Glue and SvgPathCode then read whatever Value
 * holds at that moment. Draw and Glue map the points through the IconContext before painting them
 * or adding them to a GraphicsPath. Store writes and the reader constructors read each subclass's
 * fields under fixed keys. A separate static class writes colours, numbers, points, enum flags and
 * url references as XML attributes.
 */
using System;
using System.Linq;
using System.Xml;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector
{
    /// <summary>
    /// A continuous poly-line that can have vertices which have further
    /// control-points. This can be used for line edges that are arcs or
    /// even complex SVG paths.
    /// </summary>
    public abstract class Run : IShape, IStateDependent, IStorable
    {
        protected Run(PointF[] value)
        {
            Value = value;
        }

        protected Run(IReader reader)
        {
            Value = reader.EtoPointFArray("Value");
        }

        public virtual void Store(IWriter writer)
        {
            writer.EtoPointFArray("Value", Value);
        }

        /// <summary>
        /// Coordinates are read as x,y pairs, and an odd trailing value is dropped: (1,2,3,4,5)
        /// gives 5/2 = 2 points, (1,2) and (3,4).
        /// </summary>
        public static PointF[] CoordinatesToPoints(params double[] coordinates)
        {
            var points = new PointF[coordinates.Length / 2];
            for (var i = 0; i < points.Length; i++) points[i] = new PointF((float)coordinates[i * 2], (float)coordinates[i * 2 + 1]);
            return points;
        }

        /// <summary>
        /// Fewer than two Dots throws, because a run needs at least one segment.
        /// </summary>
        public static Run Make(params Dot[] points)
        {
            if (points.Length < 2) throw new ArgumentException("At least two points are required for a run.");
            return new RunVariable(points);
        }

        public static Run Make(params PointF[] points)
        {
            if (points.Length < 2) throw new ArgumentException("At least two points are required for a run.");
            return new RunConstant(points);
        }

        /// <summary>
        /// A null state name falls back to a fixed run, which checks the point count. Any other
        /// name builds a span run, and that path does not check the count.
        /// </summary>
        public static Run Make(string stateName, params PointF[] points)
        {
            if (stateName is null) return Make(points);
            return new RunSpan(stateName, points);
        }

        /// <summary>
        /// The direction from point0 to point1 is unitized, turned perpendicular and scaled to half
        /// the thickness, so the two long sides lie thickness/2 either side of the line. The four
        /// corners are listed with the first corner repeated at the end, which makes Glue treat the
        /// shape as closed.
        /// </summary>
        public static Run ThickLine(PointF point0, PointF point1, float thickness)
        {
            var perp = (point0.SizeTo(point1).Unitize().Perpendicular()) * 0.5f * thickness;
            var a = point0 + perp;
            var b = point1 + perp;
            var c = point1 - perp;
            var d = point0 - perp;
            return new RunConstant(new[] { a, b, c, d, a });
        }

        // this is the cached / currently visible value.
        public PointF[] Value { get; protected set; }

        /// <summary>
        /// Each subclass decides whether the state name and value change Value. The fixed subclass
        /// ignores them.
        /// </summary>
        public abstract void Update(string name, double value);

        public virtual string SvgPathCode
        {
            get
            {
                // The getter emits "M x0 y0" followed by "L x y" for each later point. For
                // example, points (0,0) and (1,2) give "M 0 0 L 1 2". A null Value yields an empty
                // string.
                var v = Value;
                if (v is null) return string.Empty;
                // Needs at least one point; the first becomes the move-to and each later point a
                // line-to. The numbers are written with the invariant formatting.
                var segments = new string[v.Length - 1];
                for (var i = 0; i < segments.Length; i++) segments[i] = FormattableString.Invariant($"L {v[i + 1].X} {v[i + 1].Y}");

                return FormattableString.Invariant($"M {v[0].X} {v[0].Y} {string.Join(" ", segments)}");
            }
        }

        public void Draw(IconContext context, VectorStyle style)
        {
            var points = Value;
            // Runs with fewer than two points draw nothing. This includes a span run whose state
            // is at or below zero, because its Value is then null.
            if (points is null || points.Length < 2) return;
            // The points are mapped into a new array, so the stored Value is left unchanged.
            var tpoints = new PointF[points.Length];
            for (var i = 0; i < points.Length; i++) tpoints[i] = context.Transform(points[i]);

            // Whichever of fill and edge is drawn second paints over the first where they overlap.
            if (style.Order == FillEdgeOrder.FillFirst)
            {
                if (style.Fill is not null)
                    context.Context.Graphics.FillPolygon(style.Fill.ToBrush(context), tpoints);
                if (style.Edge is not null)
                    context.Context.Graphics.DrawLines(style.Edge.ToPen(context), tpoints);
            }
            else
            {
                if (style.Edge is not null)
                    context.Context.Graphics.DrawLines(style.Edge.ToPen(context), tpoints);
                if (style.Fill is not null) context.Context.Graphics.FillPolygon(style.Fill.ToBrush(context), tpoints);
            }
        }

        public void Glue(IconContext context, GraphicsPath path)
        {
            var points = Value;
            if (points is null || points.Length < 2) return;
            var tpoints = new PointF[points.Length];
            for (var i = 0; i < points.Length; i++) tpoints[i] = context.Transform(points[i]);

            // A run is taken as closed when its first and last mapped points are equal.
            var closed = tpoints[0].Equals(tpoints.Last());
            // Closing the figure beforehand keeps a closed run from being joined to lines already
            // in the path. Closing it again afterwards seals it on its own.
            if (closed) path.CloseFigure();
            path.AddLines(tpoints);
            if (closed) path.CloseFigure();
        }
    }

    [IoId("00000000-03c1-4323-add5-c8c73fea0b3a")]
    internal sealed class RunConstant : Run
    {
        public RunConstant(PointF[] points) : base(points) { }

        public RunConstant(IReader reader) : base(reader) { }

        /// <summary>
        /// The points are fixed, so state updates leave Value as it is.
        /// </summary>
        public override void Update(string name, double value) { }
    }

    [IoId("00000000-44dd-4c82-a7be-c78fbb614664")]
    internal sealed class RunVariable : Run
    {
        private readonly Dot[] Points;

        /// <summary>
        /// Value starts as a snapshot of each Dot's current value.
        /// </summary>
        public RunVariable(params Dot[] points) : base(points.Convert(d => d.Value))
        {
            Points = points;
        }

        public RunVariable(IReader reader) : base(reader)
        {
            // Value is restored from its own stored key, so it keeps the saved snapshot until the
            // next Update rebuilds it from these Dots.
            Points = reader.StorableArray<Dot>("Points");
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.StorableArray("Points", Points);
        }

        public override void Update(string name, double value)
        {
            // Each Dot is updated with the same name and value, and then a new Value array is
            // built from their results.
            for (var i = 0; i < Points.Length; i++) Points[i].Update(name, value);
            Value = Points.Convert(point => point.Value);
        }
    }

    [IoId("00000000-c17a-4de3-93e2-6f39abcfc49b")]
    internal sealed class RunSpan : Run
    {
        private readonly PointF[] Points;

        private readonly string State;
        /// <summary>
        /// PointsCached holds the trimmed result for StateCached. A state of 1 means the full point
        /// list.
        /// </summary>
        private PointF[] PointsCached;
        private double StateCached;

        public RunSpan(string state, params PointF[] points) : base(points)
        {
            State = state;
            Points = points;
            PointsCached = points;
            StateCached = 1;
        }

        public RunSpan(IReader reader) : base(reader)
        {
            State = reader.String("State");
            Points = reader.EtoPointFArray("Points");
            StateCached = 1;
            PointsCached = Points;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.String("State", State);
            writer.EtoPointFArray("Points", Points);
        }

        public override void Update(string name, double value)
        {
            // Only this run's own state name counts, and a repeat of the cached value is skipped.
            // For example, 0.5 trims the points to the range 0 to 0.5, a value of 0 or less
            // empties the run, and 1 or more restores every point.
            if (string.Equals(name, State, StringComparison.Ordinal) && !value.Equals(StateCached))
            {
                StateCached = value;
                if (value <= 0) PointsCached = null;
                else if (value >= 1) PointsCached = Points;
                else PointsCached = Points.Trim(0, (float)value);
                Value = PointsCached;
            }
        }
    }

    internal static class SvgExtensionMethods
    {
        public static void SetColour(this XmlElement node, Kel colour, string name, string alphaName = null)
        {
            SetColour(node, colour.Value, name, alphaName);
        }

        public static void SetColour(this XmlElement node, Color colour, string name, string alphaName = null)
        {
            // The colour is written as a hex value, or as an empty string if ToHex returns null.
            node.SetAttribute(name, colour.ToHex(false) ?? "");
            // An alpha of exactly 1 writes no opacity attribute. With no alphaName given, "fill"
            // gets "fill-opacity". A blank name suppresses the opacity attribute.
            if (colour.A.Equals(1)) return;
            if (alphaName is null) alphaName = name + "-opacity";
            if (!string.IsNullOrWhiteSpace(alphaName))
                node.SetAttribute(alphaName, FormattableString.Invariant($"{colour.A:0.###}"));
        }

        public static string ToCssValues(this Kel colour, string rgbName, string alphaName)
        {
            return ToCssValues(colour.Value, rgbName, alphaName);
        }

        public static string ToCssValues(this Color colour, string rgbName, string alphaName)
        {
            // Opaque colours give "name:hex;". Otherwise the alpha is added with up to three
            // decimals, for example "stroke:hex; stroke-opacity:0.25;".
            if (colour.A.Equals(1)) return rgbName + ":" + colour.ToHex(false) + ";";

            return FormattableString.Invariant($"{rgbName}:{colour.ToHex(false)}; {alphaName}:{colour.A:0.###};");
        }

        public static void SetNumber(this XmlElement node, int number, string name)
        {
            node.SetAttribute(name, $"{number}");
        }

        public static void SetNumber(this XmlElement node, float number, string name)
        {
            // The number is written with up to five decimals and invariant formatting, so 1.234567
            // becomes "1.23457".
            node.SetAttribute(name, FormattableString.Invariant($"{number:0.#####}"));
        }

        public static void SetNumber(this XmlElement node, Nem number, string name)
        {
            node.SetAttribute(name, FormattableString.Invariant($"{number.Value:0.#####}"));
        }

        public static void SetPoint(this XmlElement node, Dot point, string xName, string yName)
        {
            SetPoint(node, point.Value, xName, yName);
        }

        public static void SetPoint(this XmlElement node, PointF point, string xName, string yName)
        {
            node.SetNumber(point.X, xName);
            node.SetNumber(point.Y, yName);
        }

        public static void SetFlag<T>(this XmlElement node, T value, string name) where T : Enum
        {
            // The attribute value is the enum member's name in lower case.
            var flag = value.ToString().ToLowerInvariant();
            node.SetAttribute(name, flag);
        }

        public static void SetRef(this XmlElement node, string name, string url)
        {
            // A url value of "grad1" is written as "url(#grad1)".
            node.SetAttribute(name, "url(#" + url + ")");
        }
    }
}
