/*
 * Defines the state tag for required inputs and paints its own icon instead of using the blank
 * tag. It draws an orange gradient disc with a dark outline and a lighter inner ring, then passes
 * a fifteen-point polygon to Grasshopper's polygon tag helper. All brushes and pens are created
 * for each render and disposed at the end.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace RhinoCodePluginGH.Tags;

public sealed class StateTag_InputIsRequired : GH_StateTag
{
    public override string Name => "Required";

    public override string Description => "Input is required and must be provided a value before script can run.";

    public override Bitmap Icon => AssemblyResources.GetBitmap("Modifier_InputIsRequired");

    public override void Render(Graphics graphics)
    {
        // This fade value depends on canvas zoom; below 5 the tag is skipped entirely, since it
        // would be barely visible.
        int alpha = GH_Canvas.ZoomFadeLow;

        if (alpha < 5)
            return;

        var pointX = Stage.X + 1.0f;
        var pointY = Stage.Y + 1.0f;

        // A 13-unit circle set one unit in from the stage corner; Inflate(-1, -1) below shrinks it
        // to 11 units, offset by one more unit, for the inner ring.
        RectangleF bounds = new RectangleF(pointX, pointY, 13f, 13f);

        // Runs from yellow-orange at the top to deep orange at the bottom, both at the fade alpha.
        var backBrush = new LinearGradientBrush(Stage, Color.FromArgb(alpha, 255, 200, 50), Color.FromArgb(alpha, 255, 115, 10), LinearGradientMode.Vertical)
        {
            WrapMode = WrapMode.TileFlipXY
        };

        // The inner ring's highlight runs from fully transparent at the top to 80% of alpha at the
        // bottom.
        var offwhiteBrush = new LinearGradientBrush(Stage, Color.FromArgb(0, Color.White), Color.FromArgb(Convert.ToInt32(alpha * 0.8), Color.White), LinearGradientMode.Vertical)
        {
            WrapMode = WrapMode.TileFlipXY
        };

        var blackBrush = new LinearGradientBrush(Stage, Color.FromArgb(Convert.ToInt32(alpha * 0.2), Color.Black), Color.FromArgb(Convert.ToInt32(alpha * 0.8), Color.Black), LinearGradientMode.Vertical)
        {
            WrapMode = WrapMode.TileFlipXY
        };

        var outlinePen = new Pen(Color.FromArgb(alpha, 50, 50, 50));
        var offwhitePen = new Pen(offwhiteBrush);

        graphics.FillEllipse(backBrush, bounds);
        graphics.DrawEllipse(outlinePen, bounds);

        bounds.Inflate(-1.0f, -1.0f);
        graphics.DrawEllipse(offwhitePen, bounds);

        // Vertices in order around the outline, measured from the same inset origin as the disc.
        var points = new[]
        {
            new PointF(pointX + 5.6f, pointY + 2.5f),
            new PointF(pointX + 7.4f, pointY + 2.5f),
            new PointF(pointX + 7.1f, pointY + 5.7f),
            new PointF(pointX + 9.9f, pointY + 4.4f),
            new PointF(pointX + 10.5f, pointY + 6.3f),
            new PointF(pointX + 7.5f, pointY + 7.0f),
            new PointF(pointX + 9.6f, pointY + 9.4f),
            new PointF(pointX + 8.1f, pointY + 10.5f),
            new PointF(pointX + 6.5f, pointY + 7.7f),
            new PointF(pointX + 4.9f, pointY + 10.5f),
            new PointF(pointX + 3.5f, pointY + 9.4f),
            new PointF(pointX + 5.5f, pointY + 7.0f),
            new PointF(pointX + 2.5f, pointY + 6.3f),
            new PointF(pointX + 3.1f, pointY + 4.4f),
            new PointF(pointX + 5.9f, pointY + 5.7f)
        };

        RenderTagPolygonIcon(graphics, points);

        blackBrush.Dispose();
        offwhiteBrush.Dispose();
        backBrush.Dispose();
        outlinePen.Dispose();
        offwhitePen.Dispose();
    }
}
