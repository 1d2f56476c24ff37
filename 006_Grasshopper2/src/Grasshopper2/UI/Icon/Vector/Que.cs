using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Icon.Vector
{
    /// <summary>
    /// Represents a compound vector primitive.
    /// 
    /// Compound primitives (<see cref="Que"/>) may contain both line and fill elements
    /// and form a lazy fluid path.
    /// </summary>
    [IoId("00000000-8606-44b1-8c7d-522feb0ea67c")]
    public sealed class Que : IShape
    {
        #region Fields
        /// <summary>
        /// The array belongs to this object; the params constructor copies the caller's array so
        /// later changes to it don't reach the shape.
        /// </summary>
        private readonly IShape[] Shapes;
        #endregion
        #region Constructors

        /// <summary>
        /// Create a line from some shapes.
        /// </summary>
        public Que(IEnumerable<IShape> shapes) : this(shapes.ToArrayUnsafe())
        {
        }

        /// <summary>
        /// Create a line from some shapes.
        /// </summary>
        public Que(params IShape[] shapes)
        {
            // Both null and empty input are refused, so a compound always has at least one
            // element.
            if (shapes.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(shapes));
            Shapes = shapes.Duplicate();

            foreach (var shape in Shapes)
                if (shape is null)
                    throw new ArgumentException("None of the compound elements may be null.");
        }

        /// <summary>
        /// Create a line from some typical shapes.
        /// Supported parameter types:
        ///   Line - LineF
        ///   Box - RectangleF
        ///   Arc - ArcF
        ///   Circle - CircleF
        ///   Bezier - BezierF
        ///   Ellipse - EllipseF
        ///   Polyline - double[] of coordinates, or PointF[]
        /// </summary>
        public Que(params object[] shapes)
        {
            // Unlike the IShape overload, an empty array is accepted here and gives a compound
            // with no elements.
            if (shapes == null)
                throw new ArgumentNullException(nameof(shapes));

            var internals = new IShape[shapes.Length];
            for (int i = 0; i < shapes.Length; i++)
            {
                if (shapes[i] is null)
                    throw new ArgumentException("At least one of the provided shapes is null.");

                // Every supported geometry becomes a fixed, state-free shape; an unknown type
                // fails with its index.
                if (shapes[i] is LineF line)
                    internals[i] = Lin.Make(line);
                else if (shapes[i] is RectangleF rect)
                    internals[i] = Box.Make(rect);
                else if (shapes[i] is ArcF arc)
                    internals[i] = Arc.Make(arc);
                else if (shapes[i] is CircleF circle)
                    internals[i] = Cir.Make(circle);
                else if (shapes[i] is BezierF bezier)
                    internals[i] = Bow.Make(bezier);
                else if (shapes[i] is EllipseF oval)
                    internals[i] = Egg.Make(oval);
                else if (shapes[i] is double[] narray)
                    internals[i] = Run.Make(Run.CoordinatesToPoints(narray));
                else if (shapes[i] is PointF[] parray)
                    internals[i] = Run.Make(parray);
                else throw new ArgumentException($"Shape at index {i} is of an unknown type: {shapes[i].GetType().Name}");
            }
            this.Shapes = internals;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public Que(IReader reader)
        {
            Shapes = reader.StorableArray<IShape>("Shapes");
        }
        #endregion
        #region Public
        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.StorableArray("Shapes", Shapes);
        }

        /// <summary>
        /// Create an arc joined polyline whose vertices alternate between arc tangent and corner points.
        /// 
        /// Must begin with an initializing point or a pair of tangent then point vertices.
        /// </summary>
        public static Que MakePolyArc(params object[] vertices)
        {
            var shapes = new List<IShape>();
            // The tangent flag and previousTangent together keep the last tangent until the next
            // point uses it.
            bool tangent = false;
            // A NaN start means no point yet, so the first point only sets the start and adds no
            // segment.
            PointF start = new PointF(float.NaN, float.NaN);
            SizeF previousTangent = SizeF.Empty;
            for (int i = 0; i < vertices.Length; i++)
            {
                switch (ParseVertex(vertices[i], out var vertex, out var inputTangent))
                {
                    case 0:
                        //Something weird
                        throw new ArgumentException($"Vertex[{i}] is not of a recognised type: '{vertices[i].GetType()}'.");

                    case 1:
                        //A normal point, so we're making an arc
                        if (vertex.IsValid() is false)
                            throw new ArgumentException("Point vertices must be valid.");

                        // A point equal to the current start adds no segment, which avoids
                        // zero-length lines and arcs.
                        if (start.IsValid() && !start.Equals(vertex))
                        {
                            if (tangent)
                            {
                                //Then previousTangent has to be a real one.
                                shapes.Add(Arc.Make(ArcF.CreateTangent(start, vertex, previousTangent)));
                            }
                            else
                            {
                                //Just line it
                                shapes.Add(Lin.Make(new LineF(start, vertex)));
                            }
                        }

                        //Default these states regardless.
                        start = vertex;
                        // A tangent only applies to the very next segment, so it is cleared after
                        // each point.
                        tangent = false;
                        previousTangent = SizeF.Empty;
                        break;

                    case 2:
                        //A tangent on the incoming shape
                        if (tangent)
                            throw new ArgumentException("Consecutive vertices may not both be tangents.");
                        // A zero or invalid tangent gives no direction for an arc, so it is
                        // refused.
                        if (inputTangent.IsZero || inputTangent.IsValid() is false)
                            throw new ArgumentException("Tangent vectors must be non-zero and valid.");
                        tangent = true;
                        previousTangent = inputTangent;
                        break;

                    default:
                        // ParseVertex only returns 0, 1 or 2.
                        throw new ArgumentOutOfRangeException(nameof(i));
                }
            }
            // A tangent with no point after it is dropped, and fewer than two distinct points
            // gives an empty list, which the Que constructor refuses.
            return new Que(shapes);
        }

        /// <summary>
        /// Returns 0 for an unknown type, 1 for a point, 2 for a tangent direction.
        /// </summary>
        static int ParseVertex(object value, out PointF vertex, out SizeF tangent)
        {
            vertex = default;
            tangent = default;
            if (value is Grasshopper2.Types.Numeric.Angle angle)
            {
                // An angle becomes a unit vector, e.g. 90 degrees gives (0, 1).
                tangent = new SizeF((float)Math.Cos(angle.Radians), (float)Math.Sin(angle.Radians));
                return 2;
            }
            if (value is Size sz)
            {
                tangent = sz;
                return 2;
            }
            if (value is SizeF szf)
            {
                tangent = szf;
                return 2;
            }
            if (value is Point pt)
            {
                vertex = pt;
                return 1;
            }
            if (value is PointF ptf)
            {
                vertex = ptf;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Draw this shape.
        /// </summary>
        public void Draw(IconContext context, VectorStyle style)
        {
            // All elements go into one path, so fill rules and joins treat the compound as a
            // single shape.
            using var path = new GraphicsPath();
            foreach (var shape in Shapes)
                shape.Glue(context, path);

            // Order matters: the second pass paints over the first where fill and stroke overlap.
            switch (style.Order)
            {
                case FillEdgeOrder.FillFirst:
                    if (style.Fill != null)
                        context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);
                    if (style.Edge != null)
                        context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);
                    break;

                case FillEdgeOrder.EdgeFirst:
                    if (style.Edge != null)
                        context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);
                    if (style.Fill != null)
                        context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);
                    break;
            }
        }

        /// <summary>
        /// Append all shapes to a graphics path.
        /// </summary>
        public void Glue(IconContext context, GraphicsPath path)
        {
            foreach (var shape in Shapes)
                shape.Glue(context, path);
        }

        /// <summary>
        /// Update any internal state that depends on the named variable.
        /// </summary>
        public void Update(string name, double value)
        {
            // Elements are cast to IStateDependent, so every element must implement it or the
            // update throws.
            for (int i = 0; i < Shapes.Length; i++)
                ((IStateDependent)Shapes[i]).Update(name, value);
        }

        /// <summary>
        /// Creates an SVG path from all of the elements in this shape.
        /// </summary>
        public string SvgPathCode
        {
            get
            {
                var codes = new string[Shapes.Length];
                for (int i = 0; i < codes.Length; i++)
                {
                    string my = Shapes[i].SvgPathCode;

                    //Remove M from subsequent paths to convert multiple paths to a single path
                    if (i > 0 && my.StartsWith("M", StringComparison.Ordinal))
                    {
                        // Drops "M x y " from later elements so the result is one continuous path;
                        // this needs exactly single spaces after M, x and y.
                        int a = my.IndexOf(' ', 1);
                        int b = my.IndexOf(' ', 1 + a);
                        int c = my.IndexOf(' ', 1 + b);
                        my = my.Substring(c + 1);
                    }

                    codes[i] = my;
                }
                // Joined with spaces; the first element keeps its move-to and sets the start of
                // the whole path.
                return string.Join(" ", codes);
            }
        }
        #endregion
    }
}
