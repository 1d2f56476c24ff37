/*
 * Renders function graphs into an off-screen bitmap. A FrameF maps graph coordinates to pixel
 * coordinates. The convenience constructors derive that frame from a pixel size, a pixels-per-unit
 * scale and an origin pixel. The grid is set up from where graph points (0,0) and (1,1) land in
 * pixels. Callers draw the grid and graphs onto Graphics, then Save the image, and Dispose frees
 * both the graphics and the bitmap.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Geometry;

using Grasshopper.UI.Grid;

using Point = Eto.Drawing.Point;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions;



namespace Grasshopper.UI.Graphing
{
    #region class: GraphImage
    //==========================================================================================================
    //
    //  class: GraphImage
    //  
    //==========================================================================================================
    public sealed class GraphImage : IDisposable
    {
        /// <summary>
        /// Puts the graph origin at the middle pixel; integer division places it at (50, 50) for a
        /// 101 by 101 image.
        /// </summary>
        public GraphImage(int width, int height, int unitSize) : this(width, height, unitSize, new Point(width / 2, height / 2))
        {
        }

        public GraphImage(int width, int height, int unitSize, Point origin) : this(width, height, unitSize, origin, OrthoGrid.Default)
        {
        }

        public GraphImage(int width, int height, int unitSize, Point origin, OrthoGrid grid) : this(ArgumentsToFrame(width, height, unitSize, origin), grid)
        {
        }

        /// <summary>
        /// Converts pixel placement into graph extents. Example: width 200, height 100, unitSize 20
        /// and origin (100, 50) give left -5, right 5, top -2.5 and bottom 2.5.
        /// </summary>
        private static FrameF ArgumentsToFrame(int width, int height, int unitSize, Point origin)
        {
            var left = -origin.X / (double)unitSize;
            var right = (width - (double)origin.X) / unitSize;
            var top = -origin.Y / (double)unitSize;
            var bottom = (height - (double)origin.Y) / unitSize;

            return new FrameF(new RectangleF(0, 0, width, height), left, right, top, bottom);
        }

        public GraphImage(FrameF frame, OrthoGrid grid)
        {
            this.Image = new Bitmap((int)frame.Boundary.Width, (int)frame.Boundary.Height, PixelFormat.Format32bppRgba);
            this.Graphics = new Eto.Drawing.Graphics(this.Image);
            this.Graphics.Clear((SolidBrush)null);
            this.Frame = frame;
            this.Grid = grid;
            // The pixel offset between graph (0,0) and (1,1) gives the grid its unit cell size.
            var origin = frame.ToBoundary(new Point2d(0, 0));
            var terminus = frame.ToBoundary(new Point2d(1, 1));
            this.Grid.Setup(Frame.Boundary, origin, origin.SizeTo(terminus));
        }

        /// <summary>
        /// Fields are nulled first, so a second call finds nothing to dispose. The graphics is
        /// disposed before the bitmap it draws on.
        /// </summary>
        public void Dispose()
        {
            var img = this.Image;
            var gfx = this.Graphics;
            this.Image = null;
            this.Graphics = null;

            if (gfx != null && gfx.IsDisposed == false)
                gfx.Dispose();

            if (img != null && img.IsDisposed == false)
                img.Dispose();
        }

        public FrameF Frame { get; }
        public OrthoGrid Grid { get; }

        public Bitmap Image { get; private set; }

        public Eto.Drawing.Graphics Graphics { get; private set; }

        /// <summary>
        /// Does nothing after Dispose, because Image is then null.
        /// </summary>
        public void Save(string file)
        {
            var tmp = this.Image;
            if (tmp is null)
                return;

            tmp.Save(file);
        }

        public PointF Project(double x, double y)
        {
            return this.Project(new Point2d(x, y));
        }

        public PointF Project(Point2d point)
        {
            return this.Frame.ToBoundary(point);
        }

        public void DrawGrid(GridElements elements = GridElements.All)
        {

            this.Grid.Draw(Context.CreateFromGraphics(this.Graphics), elements);
        }

        public void DrawGraph(Function function, Pen edge)
        {
            // Samples two x values per pixel column across the frame's x range.
            var xs = this.Frame.X.Min.ArrayTo(this.Frame.X.Max, size: (int)this.Frame.Boundary.Width * 2);
            var ys = function.YYYY(xs);

            var buffer = new List<PointF>(xs.Length);

            for (var i = 0; i < xs.Length; i++)
            {
                var yi = ys[i];

                // A NaN breaks the curve: the points collected so far are stroked and a new run
                // begins, so gaps are not bridged. Runs of two or fewer points are not drawn.
                if (double.IsNaN(yi))
                {
                    // Conditionally stroke the buffer
                    if (buffer.Count > 2)
                    {
                        this.Graphics.DrawLines(edge, buffer);
                    }
                    buffer.Clear();
                    continue;
                }

                // Each value is projected to pixels and its y is then clamped to a band 50 pixels
                // beyond each edge, so a huge value is drawn just outside the image.
                var pi = this.Project(xs[i], yi);

                // Clip the graph drawn through asymptotes, ensuring that the drawing library chokes not!
                pi.Y = pi.Y.Clip(-50, this.Frame.Boundary.Height + 50);

                // Populate buffer
                buffer.Add(pi);
            }

            // Stroke the buffer
            if (buffer.Count > 2)
                this.Graphics.DrawLines(edge, buffer);
        }
    }
    #endregion // GraphImage
}
