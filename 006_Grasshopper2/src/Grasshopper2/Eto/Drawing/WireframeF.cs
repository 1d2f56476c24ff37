/*
 * Collects projected 2D line segments in three groups (hidden, visible and contour) and draws them
 * scaled into a target rectangle. AddLine sorts a 3D line by the Z signs of the normals on either
 * side of it. Each add clears the cached bounding frame, which SourceFrame rebuilds lazily from
 * all lines. DrawIntoFrame maps those source bounds onto the target frame and draws each group
 * with its own pen.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
    public sealed class WireframeF
    {
        private readonly List<LineF> _hidden = new List<LineF>();
        private readonly List<LineF> _visible = new List<LineF>();
        private readonly List<LineF> _contour = new List<LineF>();
        private RectangleF _frame = RectangleF.Empty;

        /// <summary>
        /// A Z of zero counts as facing front. Normals facing opposite ways make a contour; both
        /// front makes the line visible, and both back makes it hidden. Points are flattened
        /// through ToPointF.
        /// </summary>
        public void AddLine(Line line, Vector3d normalA, Vector3d normalB)
        {
            var result = new LineF(line.From.ToPointF(), line.To.ToPointF());
            var aFront = normalA.Z >= 0;
            var bFront = normalB.Z >= 0;
            if (aFront != bFront)
                AddContourLine(result);
            else if (aFront)
                AddVisibleLine(result);
            else AddHiddenLine(result);
        }

        public void AddHiddenLine(LineF line)
        {
            _hidden.Add(line);
            // An empty frame marks the cached bounds as stale.
            _frame = RectangleF.Empty;
        }
        public void AddVisibleLine(LineF line)
        {
            _visible.Add(line);
            _frame = RectangleF.Empty;
        }
        public void AddContourLine(LineF line)
        {
            _contour.Add(line);
            _frame = RectangleF.Empty;
        }
        
        private IEnumerable<LineF> Lines
        {
            get
            {
                for(var i = 0; i < _hidden.Count; ++i)
                    yield return _hidden[i];
                for(var i = 0; i < _visible.Count; ++i)
                    yield return _visible[i];
                for(var i = 0; i < _contour.Count; ++i)
                    yield return _contour[i];
            }
        }

        /// <summary>
        /// Recomputes only when the cached frame is empty, walking hidden, visible and contour
        /// lines in turn. With no lines the sides stay at float.MaxValue and float.MinValue.
        /// </summary>
        private RectangleF SourceFrame
        {
            get
            {
                var returnValue = _frame;
                if (returnValue.IsEmpty)
                {
                    var minX = float.MaxValue;
                    var maxX = float.MinValue;
                    var minY = float.MaxValue;
                    var maxY = float.MinValue;
                    foreach (var line in Lines)
                    {
                        minX = Maths.Min(minX, line.X0, line.X1);
                        maxX = Maths.Max(maxX, line.X0, line.X1);
                        minY = Maths.Min(minY, line.Y0, line.Y1);
                        maxY = Maths.Max(maxY, line.Y0, line.Y1);
                    }
                    returnValue = RectangleF.FromSides(minX, minY, maxX, maxY);
                    _frame = returnValue;
                }
                return returnValue;
            }
        }

        public void DrawIntoFrame(
            Graphics graphics,
            RectangleF frame,
            Pen contourPen, Pen visiblePen, Pen hiddenPen)
        {
            var source = SourceFrame;
            // Normalises a point to 0–1 within the source bounds, then scales it into the frame.
            // Example: source left 0, width 10, frame left 100, width 200: x 5 becomes 0.5, then
            // 200.
            PointF Map(PointF p)
            {
                var x = (p.X - source.Left) / source.Width;
                var y = (p.Y - source.Top) / source.Height;
                x = frame.Left + x * frame.Width;
                y = frame.Top + y * frame.Height;
                return new PointF(x, y);
            }

            // Map captures the variable frame, not its value, so this reassignment, made before
            // any Map call, is the rectangle every line is mapped into.
            frame = frame.ToInnerRectangle(source.Size);
            
            // Groups are drawn hidden, visible, then contour, so later groups paint over earlier
            // ones; a null pen skips its group.
            if(hiddenPen is not null)
                foreach (var line in _hidden)
                {
                    var a = Map(line.Start);
                    var b = Map(line.End);
                    graphics.DrawLine(hiddenPen, a, b);
                }
            if(visiblePen is not null)
                foreach (var line in _visible)
                {
                    var a = Map(line.Start);
                    var b = Map(line.End);
                    graphics.DrawLine(visiblePen, a, b);
                }
            if(contourPen is not null)
                foreach (var line in _contour)
                {
                    var a = Map(line.Start);
                    var b = Map(line.End);
                    graphics.DrawLine(contourPen, a, b);
                }
        }
    }
}
