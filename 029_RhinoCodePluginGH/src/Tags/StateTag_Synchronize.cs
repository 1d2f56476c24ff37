/*
 * Defines the state tag for scripts kept in sync with their file. It draws two overlapping
 * 270-degree arcs inside the blank tag icon and fills them as one outline.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel;

namespace RhinoCodePluginGH.Tags;

public sealed class StateTag_Synchronize : GH_StateTag
{
    public override string Name => "Synchronize";

    public override string Description => "Script contents are kept up-to-date with the referenced file.";

    public override Bitmap Icon => AssemblyResources.GetBitmap("Modifier_Synchronize");

    public override void Render(Graphics graphics)
    {
        RenderTagBlankIcon(graphics, RenderSymbol);
    }

    private void RenderSymbol(Graphics graphics, double alpha)
    {
        var iconPath = new GraphicsPath();
        iconPath.AddArc(Stage.X + 3.5f, Stage.Y + 6.8f, 4.7f, 4.7f, 225.0f, -270.0f);
        iconPath.AddArc(Stage.X + 6.8f, Stage.Y + 3.5f, 4.7f, 4.7f, 135.0f, 270.0f);

        // This is the horizontal scale of the canvas transform. Zoom 2 gives 0.125, zoom 0.5 gives
        // 0.5 clamped to 0.25, and zoom 50 gives 0.005 raised to 0.01.
        float zoomFactor = graphics.Transform.Elements[0];
        float penSize = 0.25f / zoomFactor;

        if (penSize < 0.01f)
            penSize = 0.01f;
        else if (penSize > 0.25f)
            penSize = 0.25f;

        var pen = new Pen(Color.Black, 2.0f) { StartCap = LineCap.Round, EndCap = LineCap.Round };
        // Widen turns the 2-unit stroke into a closed outline, using penSize as flatness, so the
        // freeform renderer can fill it.
        iconPath.Widen(pen, new Matrix(), penSize);
        pen.Dispose();

        RenderFreeformIcon(graphics, iconPath);
        iconPath.Dispose();
    }
}
