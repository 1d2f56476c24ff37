using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.UI.Icon.Vector
{
    /// <summary>
    /// Represents a vector primitive that provides an unstyled unfilled 2D line or outline.
    /// 
    /// Lines (<see cref="Lin"/>) only contain descriptions of their own lines, not their appearance.
    /// </summary>
    public abstract class Lin : IShape
    {
        #region Factory 

        /// <summary>
        /// Creates the simplest possible line shape from a 2D line.
        /// </summary>
        public static implicit operator Lin(LineF value) => new LinSpan(value, null);

        /// <summary>
        /// Create a shape from a simple 2D line with a template state.
        /// </summary>
        /// <param name="line">An Eto line on a 2D plane.</param>
        /// <param name="state">Optional; if null, the line will not respond to state change; if non-null, the line will respond to state changes with the matching behaviour.</param>
        public static Lin Make(LineF line, string state = null)
        {
            // A null state makes a fixed line; a named state lets that state shorten the line from
            // its start.
            return new LinSpan(line, state);
        }

        /// <summary>
        /// Use this method to create a span between two already stated points.
        /// Since the inputs are another set of <see cref="IStateDependent"/> vector
        /// types, the output type will depend on the combined input states. E.g.
        /// 
        ///   A line defined from two untouched specific points will be a static <see cref="Lin"/>,
        ///   with no need to mucck about with states later.
        ///   
        ///   A line from a generic point to a dynamic point will respond to changes in the
        ///   dependent point.
        /// </summary>
        /// <param name="point0">A start point for this line.</param>
        /// <param name="point1">An end point for this line.</param>
        public static Lin Make(Dot point0, Dot point1)
        {
            // Two constant points can never change, so a plain fixed span is enough and updates
            // are skipped.
            if (point0 is DotConstant && point1 is DotConstant)
                return new LinSpan(new LineF(point0.Value, point1.Value), null);
            return new LinTwoPoint(point0, point1);
        }

        /// <summary>
        /// Use this method to create a polar line from the start point, angle and length.
        /// This line will respond to state changes according to its components.
        /// </summary>
        /// <param name="point">The start point for this line.</param>
        /// <param name="length">The length of this line in graphical units.</param>
        /// <param name="angle">The angle of this line relative to horizontal in radians.</param>
        public static Lin Make(Dot point, Nem length, Nem angle)
        {
            // Start point, length and angle (in radians) are rebuilt on every update.
            return new LinPolar(point, length, angle);
        }

        #endregion
        #region Protected

        /// <summary>
        /// Initialise a <see cref="Lin"/> with a specific 2D line.
        /// </summary>
        protected Lin(LineF value)
        {
            Value = value;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        protected Lin(IReader reader)
        {
            // Subclasses read this key first, matching the order Store writes keys.
            Value = reader.EtoLineF("Value");
        }
        #endregion
        #region Public

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public virtual void Store(IWriter writer)
        {
            writer.EtoLineF("Value", Value);
        }

        /// <summary>
        /// The line.
        /// </summary>
        public LineF Value { get; protected set; }

        /// <summary>
        /// Draw this shape.
        /// </summary>
        public void Draw(IconContext context, VectorStyle style)
        {
            // Zero-length or invalid lines are skipped, so no degenerate stroke is sent to the
            // graphics.
            if (Value.IsZero || Value.IsValid is false)
                return;

            // Lines have no fill, so without an edge style nothing is drawn.
            if (style.Edge != null)
            {
                var line = context.Transform(Value);
                context.Context.Graphics.DrawLine(style.Edge.ToPen(context), line.Start, line.End);
            }
        }

        /// <summary>
        /// Append this line, transformed by the context, to a <see cref="GraphicsPath"/>.
        /// </summary>
        public void Glue(IconContext context, GraphicsPath path)
        {
            var line = context.Transform(Value);
            // The check runs after the transform, because scaling may turn a tiny line into a zero
            // one.
            if (line.IsZero || line.IsValid is false)
                return;

            path.AddLine(line.Start, line.End);
        }

        /// <summary>
        /// Creates an SVG path line segment as if this shape is WYSIWYG about
        /// the canvas.
        /// </summary>
        public virtual string SvgPathCode
        {
            get
            {
                LineF clean = this.Value;
                // Written in untransformed shape coordinates, with the invariant number format.
                return FormattableString.Invariant($"M {clean.X0} {clean.Y0} L {clean.X1} {clean.Y1}");
            }
        }

        #endregion
        /// <summary>
        /// Update any internal state that depends on the named variable.
        /// </summary>
        public abstract void Update(string name, double value);
    }

    /// <summary>
    /// Represents a line whose end may optionally be bound to a named state.
    /// </summary>
    [IoId("00000000-c3c0-4872-8229-052ae0dd9fc3")]
    internal sealed class LinSpan : Lin
    {
        #region Fields
        private readonly LineF Line;
        private readonly string State;
        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="LinSpan"/> with a 2D line and optional state binding.
        /// </summary>
        internal LinSpan(LineF line, string state) : base(line)
        {
            // Line keeps the full original span; Value holds the visible part after updates.
            Line = line;
            State = state;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public LinSpan(IReader reader) : base(reader)
        {
            Line = reader.EtoLineF("Line");
            // State is optional in storage because Store writes it only when non-null.
            State = reader.TryRead<string>("State", null);
        }

        #endregion
        #region Public

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.EtoLineF("Line", Line);
            if (State != null)
                writer.String("State", State);
        }

        /// <summary>
        /// With non-null state bindings, this method alters the line by changing the line end.
        /// </summary>
        public override void Update(string name, double value)
        {
            if (State is null)
                return;

            if (string.Equals(name, State, StringComparison.Ordinal))
            {
                // The state is clamped to 0..1 and picks the end along the original span: 0.5
                // draws the first half, 0 a zero-length line that Draw skips.
                float fraction = (float)value.Clip(0.0, 1.0);
                var end = Line.PointAt(fraction);
                // The start stays fixed; only the end moves along the original line.
                Value = new LineF(Line.Start, end);
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a line whose value depends on two nested <see cref="Dot"/>
    /// points.
    /// </summary>
    [IoId("00000000-cc56-46f0-91a4-1b837b670e82")]
    internal sealed class LinTwoPoint : Lin
    {
        #region Fields
        private readonly Dot A;
        private readonly Dot B;
        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="LinTwoPoint"/> with two points.
        /// </summary>
        public LinTwoPoint(Dot a, Dot b)
            : base(new LineF(a, b))
        {
            // Points are checked after base(new LineF(a, b)) has already run, so a null point may
            // fail in that conversion first.
            A = a ?? throw new ArgumentNullException(nameof(a));
            B = b ?? throw new ArgumentNullException(nameof(b));
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public LinTwoPoint(IReader reader) : base(reader)
        {
            A = reader.Storable<Dot>("A");
            B = reader.Storable<Dot>("B");
        }

        #endregion
        #region Public

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("A", A);
            writer.Storable("B", B);
        }

        /// <summary>
        /// Updates the line if state changes affect the sub-points.
        /// </summary>
        public override void Update(string name, double value)
        {
            // Both points update before the line is rebuilt, so it never mixes old and new
            // positions.
            A.Update(name, value);
            B.Update(name, value);
            Value = new LineF(A, B);
        }

        #endregion
    }

    /// <summary>
    /// Represents a line whose value depends on a <see cref="Dot"/> start point,
    /// a <see cref="Nem"/> angle from horizontal and a <see cref="Nem"/> length,
    /// and may vary if any of those vary in turn.
    /// </summary>
    [IoId("00000000-a476-45b7-9fe9-4b0ea2a2676e")]
    internal sealed class LinPolar : Lin
    {
        #region Fields
        private readonly Nem Angle;
        private readonly Nem Length;
        private readonly Dot Point;
        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="LinPolar"/> with a start point, length and angle.
        /// </summary>
        public LinPolar(Dot point, Nem length, Nem angle)
            : base(new LineF(point, length, angle))
        {
            // Each input is checked after the base constructor has already built the first line
            // from them.
            Point = point ?? throw new ArgumentNullException(nameof(point));
            Length = length ?? throw new ArgumentNullException(nameof(length));
            Angle = angle ?? throw new ArgumentNullException(nameof(angle));
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public LinPolar(IReader reader) : base(reader)
        {
            Point = reader.Storable<Dot>("Point");
            Length = reader.Storable<Nem>("Length");
            Angle = reader.Storable<Nem>("Angle");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("Point", Point);
            writer.Storable("Length", Length);
            writer.Storable("Angle", Angle);
        }

        #endregion
        /// <summary>
        /// Updates the line if state changes affect the start point, angle or length.
        /// </summary>
        public override void Update(string name, double value)
        {
            // All three inputs update first, then the line is rebuilt once from their new values.
            Point.Update(name, value);
            Length.Update(name, value);
            Angle.Update(name, value);
            Value = new LineF(Point, Length, Angle);
        }
    }
}
