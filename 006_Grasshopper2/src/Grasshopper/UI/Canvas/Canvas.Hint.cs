using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// Hints can be used to provide visual feedback on what the canvas under the mouse is
    /// going to do the next time it is clicked.
    /// </summary>
    public abstract class Hint<T> : IHint
        where T : IDocumentObject
    {
        protected static bool IsInput(IDocumentObject obj)
        {
            return obj is IParameter p && p.Kind == Kind.Input;
        }
        protected static bool IsOutput(IDocumentObject obj)
        {
            return obj is IParameter p && p.Kind == Kind.Output;
        }
        protected static bool IsFloating(IDocumentObject obj)
        {

            // Anything that is not a parameter counts as floating, so plain components match the
            // default filter.
            return obj is not IParameter p || p.Kind == Kind.Floating;
        }

        protected Hint(string text, Kind filter = Kind.Floating)
        {
            // The pilcrow is a line-break marker in hint strings; it is expanded before hashing so
            // the hash reflects the displayed text.
            Text = text.Replace("¶", Environment.NewLine);
            Hash = Text.GetHashCode();
            Filter = filter;
        }



        /// <summary>
        /// Gets the unique hash for this hint.
        /// </summary>
        public int Hash { get; }

        /// <summary>
        /// Gets the hint message.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets the canvas that owns this hint. If the canvas is null, 
        /// all coordinates are assumed to be in window coordinates.
        /// </summary>
        public Canvas Canvas { get; set; }

        public Kind Filter { get; }

        public virtual bool Applies(IDocumentObject obj)
        {
            // Objects of any other type never match, whatever the filter.
            return obj is T casted && this.Applies(casted);
        }
        public virtual bool Applies(T obj)
        {
            // Filter values outside Input, Output and Floating match every object.
            return Filter switch
            {
                Kind.Input => IsInput(obj),
                Kind.Output => IsOutput(obj),
                Kind.Floating => IsFloating(obj),
                _ => true
            };
        }
        public RectangleF TextBounds { get; private set; }


        public virtual void Draw(Context context, Font font, Color colour, PointF point, IDocumentObject obj)
        {
            if (obj is T casted)
            {
                this.Draw(context, font, colour, point, casted);
            }
            // Else this hint does not apply.
        }
        public virtual void Draw(Context context, Font font, Color colour, PointF point, T obj)
        {
            // Draws the default hint. You may also override this method.

            // Convert to control coordinates:
            if (this.Canvas is not null)
            {
                // The canvas maps from content to control space; without a canvas the point is
                // already taken as window coordinates.
                point = this.Canvas.Map(point, CoordinateSystem.Content, CoordinateSystem.Control);
            }

            var size = font.MeasureString(Text);

            // Fraction of the label width placed left of the callout end: 0.5 centres it, 0.2 puts
            // most of it to the right for inputs, 0.8 most to the left for outputs.
            float labelAnchor = 0.5f;
            ArcF arc;
            PointF relPoint;
            PointF[] bang;
            // Inputs get a callout sweeping left from the grip, outputs one sweeping right,
            // anything else one dropping below the point.
            if (IsInput(obj))
            {
                labelAnchor = 0.2f;
                point = point.Move(-3, -4);
                relPoint = point.Move(-50, 30);
                // The tangent points along the wire direction at the grip, so the arc leaves the
                // grip horizontally.
                arc = ArcF.CreateTangent(point, relPoint, new SizeF(-1, 0));
                bang = new[] { point.Move(-4, -4), point, point.Move(-4, +4) };
            }
            else if (IsOutput(obj))
            {
                labelAnchor = 0.8f;
                point = point.Move(+3, -4);
                relPoint = point.Move(+50, 30);
                arc = ArcF.CreateTangent(point, relPoint, new SizeF(+1, 0));
                bang = new[] { point.Move(+4, -4), point, point.Move(+4, +4) };
            }
            else
            {
                point = point.Move(0, 3);
                relPoint = point.Move(-10, 70);
                arc = ArcF.CreateTangent(point, relPoint, new SizeF(0, +1));
                bang = new[] { point.Move(-4, +4), point, point.Move(+4, +4) };
            }

            // For a 100 wide label and an input anchor of 0.2, the text starts 80 left of the
            // callout end.
            TextBounds = new RectangleF(relPoint.X - size.Width + labelAnchor * size.Width
                , relPoint.Y, size.Width, size.Height);

            // Label:
            using (var brush = new SolidBrush(colour))
                context.Graphics.DrawText(font, brush, TextBounds.X, TextBounds.Y, Text);

            // Callout and ! symbol
            using (var pen = new Pen(colour, 3))
            {
                // Make the edge end round:
                pen.LineCap = PenLineCap.Round;

                context.Graphics.DrawArc(pen, arc);
                context.Graphics.DrawLines(pen, bang);
            }
        }
    }
}
