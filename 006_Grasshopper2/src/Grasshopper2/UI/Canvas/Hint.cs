/*
 * Base class for canvas hints tied to document objects of type T. Applies accepts an object only
 * if it is a T and matches the parameter-kind filter; Kind values other than Input, Output or
 * Floating accept any T. Draw maps the anchor point from content to control coordinates when
 * Canvas is set. It then draws the text plus a curved leader arc and a chevron, with their
 * direction and text alignment chosen by whether the object is an input, an output or neither.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI.Canvas
{
    public abstract class Hint<T> : IHint where T : IDocumentObject
    {
        protected Hint(string text, Kind filter = Kind.Floating)
        {
            Text = text.Replace("¶", Environment.NewLine);
            // The hash is taken from the text after the pilcrow replacement, so hints with equal
            // text share a hash.
            Hash = Text.GetHashCode();
            Filter = filter;
        }

        public int Hash { get; }

        public string Text { get; }

        public Canvas? Canvas { get; set; }

        public Kind Filter { get; }

        protected static bool IsInput(IDocumentObject obj) =>
            obj is IParameter param && param.Kind == Kind.Input;

        protected static bool IsOutput(IDocumentObject obj) =>
            obj is IParameter param && param.Kind == Kind.Output;

        /// <summary>
        /// Objects that are not parameters count as floating.
        /// </summary>
        protected static bool IsFloating(IDocumentObject obj) =>
            obj is not IParameter param || param.Kind == Kind.Floating;

        public virtual bool Applies(IDocumentObject obj)
        {
            if (obj is T local)
                return Applies(local);

            return false;
        }

        public virtual bool Applies(T obj) =>
            Filter switch
            {
                Kind.Input => IsInput(obj),
                Kind.Output => IsOutput(obj),
                Kind.Floating => IsFloating(obj),
                _ => true,
            };

        public RectangleF TextBounds { get; private set; }
        public virtual void Draw(Context context, Font font, Color colour, PointF point, IDocumentObject obj)
        {
            if (obj is T local)
                Draw(context, font, colour, point, local);
        }

        public virtual void Draw(Context context, Font font, Color colour, PointF point, T obj)
        {
            if (Canvas is not null)
                point = Canvas.Map(point, CoordinateSystem.Content, CoordinateSystem.Control);

            var size = font.MeasureString(Text);

            float align = 0.5f;
            ArcF arc;
            PointF[] line;
            PointF tip;

            // Inputs get a leader curving out to the left and down, a 50-unit left and 30-unit
            // down offset to the tip, with a left-pointing chevron. Outputs mirror this to the
            // right, and floating objects drop 70 units below.
            if (IsInput(obj))
            {
                align = 0.2f;
                point = point.Move(-3, -4);
                tip = point.Move(-50, 30);

                arc = ArcF.CreateTangent(point, tip, new SizeF(-1, 0));
                line = new[]
                {
                    point.Move(-4, -4),
                    point,
                    point.Move(-4, 4),
                };
            }
            else if (IsOutput(obj))
            {
                align = 0.8f;
                point = point.Move(3, -4);
                tip = point.Move(50, 30);

                arc = ArcF.CreateTangent(point, tip, new SizeF(1, 0));
                line = new[]
                {
                    point.Move(4, -4),
                    point,
                    point.Move(4, 4),
                };
            }
            else
            {
                point = point.Move(0, 3);
                tip = point.Move(-10, 70);

                arc = ArcF.CreateTangent(point, tip, new SizeF(0, 1));
                line = new[]
                {
                    point.Move(-4, 4),
                    point,
                    point.Move(4, 4),
                };
            }

            // The text's left edge is tip.X minus (1 − align) × width. For a 100-wide text this is
            // tip.X − 80 for inputs, tip.X − 20 for outputs and tip.X − 50, centred, for floating
            // objects. TextBounds keeps the rectangle for later use.
            TextBounds = new RectangleF(tip.X - size.Width + (align * size.Width), tip.Y, size.Width, size.Height);

            using (var brush = new SolidBrush(colour))
                context.Graphics.DrawText(font, brush, TextBounds.X, TextBounds.Y, Text);

            // The same colour is used for a 3-wide round-capped pen that draws both the arc and
            // the chevron.
            using (var pen = new Pen(colour, 3) { LineCap = PenLineCap.Round })
            {
                context.Graphics.DrawArc(pen, arc);
                context.Graphics.DrawLines(pen, line);
            }
        }
    }
}
