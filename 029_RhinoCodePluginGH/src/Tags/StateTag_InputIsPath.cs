/*
 * Defines the state tag for inputs whose string is read as a script path. It draws a small symbol
 * of two dots and two slanted strokes inside Grasshopper's blank tag icon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel;

namespace RhinoCodePluginGH.Tags;

public sealed class StateTag_InputIsPath : GH_StateTag
{
    public override string Name => "Input Is Path";

    public override string Description => "Input string is treated as script path.";

    public override Bitmap Icon => AssemblyResources.GetBitmap("Modifier_InputIsPath");

    public override void Render(Graphics graphics)
    {
        RenderTagBlankIcon(graphics, RenderSymbol);
    }

    private void RenderSymbol(Graphics graphics, double alpha)
    {
        // The fill fades from 20% of alpha at the top to 80% at the bottom; for alpha 255 that
        // gives 51 and 204.
        var sideAlpha = Convert.ToInt32(alpha * 0.2);
        var centerAlpha = Convert.ToInt32(alpha * 0.8);

        using var brush = new LinearGradientBrush(Stage, Color.FromArgb(sideAlpha, Color.Black), Color.FromArgb(centerAlpha, Color.Black), LinearGradientMode.Vertical);
        using var pen = new Pen(brush, 2.0f) { StartCap = LineCap.Round, EndCap = LineCap.Round };

        graphics.FillEllipse(brush, new RectangleF(Stage.X + 2.5f, Stage.Y + 3.0f, 2.5f, 2.5f));
        graphics.FillEllipse(brush, new RectangleF(Stage.X + 2.5f, Stage.Y + 6.0f, 2.5f, 2.5f));

        // Two parallel strokes, 3 units apart, each running from upper right to lower left.
        graphics.DrawLine(pen, Stage.X + 11.5f, Stage.Y + 3.5f, Stage.X + 8.5f, Stage.Y + 11.5f);
        graphics.DrawLine(pen, Stage.X + 8.5f, Stage.Y + 3.5f, Stage.X + 5.5f, Stage.Y + 11.5f);
    }
}
