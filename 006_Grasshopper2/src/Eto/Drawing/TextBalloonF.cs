using Grasshopper2.Extensions;

namespace Eto.Drawing;

/// <summary>
/// Represents a tooltip-like shape whose corner is anchored at some point.
/// </summary>
public class TextBalloonF : IDisposable
{
    /// <summary>
    /// Create a results envelope with a balloon shape attached to a specific point.
    /// </summary>
    /// <param name="font">The font, which should generally be small.</param>
    /// <param name="tip">The location at which the balloon should be
    /// anchored.</param>
    /// <param name="side">The side where the balloon should be attached to its target:
    /// 0 below, 1 above, 2 to the left, 3 to the right.</param>
    /// <param name="maximumWidth">The maximum width of the balloon. The final
    /// balloon size may be smaller than this.</param>
    /// <param name="content">The content of the balloon, where each element is allowed to
    /// take up a different vertical gap. Blank elements are skipped.</param>
    public static TextBalloonF Create(Font font, PointF tip, int side, float maximumWidth, params string[] content)
    {
        var lines = new List<string>();
        var boxes = new List<SizeF>();

        float width = 0;
        float height = 0;

        foreach (var area in content)
        {
            if (String.IsNullOrWhiteSpace(area))
                continue;

            // A null line with a 3 pixel tall box marks a separator between consecutive non-blank
            // content blocks, never before the first.
            if (lines.Count > 0)
            {
                // Separator line.
                lines.Add(null!);
                boxes.Add(new SizeF(0, 3));
                height += 3f;
            }

            // Split bullet lines into words and pack them into lines,
            // and append the lines to our line buffer and metric buffer.
            foreach (var line in Grasshopper2.Prose.BreakWordsIntoLines(area, font, maximumWidth))
            {
                var size = font.MeasureString(line);
                width = Math.Max(width, size.Width);
                height += size.Height;
                lines.Add(line);
                boxes.Add(size);
            }
        }

        // Bounds add 3 pixels of padding left and right and 1 above and below, matching the inner
        // bounds inset below.
        var outerBounds = CreateBounds(tip, side, width + 6f, height + 2f);
        var innerBounds = outerBounds.AdjustSides(-3f, -1f);

        // Text starts at the inner left edge, which for sides 0 and 1 centres it on the tip's X.
        var x = innerBounds.Left;
        // The +1 padding and the -1 cancel, so text starts at the outer top edge.
        var y = outerBounds.Top + 1f - 1f;

        var finalBoxes = new RectangleF[boxes.Count];
        for (int i = 0; i < boxes.Count; i++)
        {
            finalBoxes[i] = new RectangleF(new PointF(x, y), boxes[i]);
            y += boxes[i].Height;
        }

        return new(font, lines.ToArray(), finalBoxes, tip, outerBounds, innerBounds, CreateOutline(outerBounds, side));
    }
    /// <summary>
    /// The box sits 5 pixels away from the tip, which is exactly the depth t of the pointer notch
    /// drawn in CreateOutline.
    /// </summary>
    private static RectangleF CreateBounds(PointF tip, int side, float width, float height)
    {
        return side switch
        {
            0 => new RectangleF(tip.X - 0.5f * width, tip.Y + 5, width, height),
            1 => new RectangleF(tip.X - 0.5f * width, tip.Y - height - 5, width, height),
            2 => new RectangleF(tip.X - width - 5, tip.Y - 0.5f * height, width, height),
            3 => new RectangleF(tip.X + 5, tip.Y - 0.5f * height, width, height),
            _ => throw new ArgumentException("Invalid balloon side argument: " + side),
        };
    }
    /// <summary>
    /// Corners are added clockwise, so each pointer is inserted between the two arcs flanking its
    /// side, and its points run in the same direction.
    /// </summary>
    private static GraphicsPath CreateOutline(RectangleF bounds, int side)
    {
        var outline = new GraphicsPath();

        var t = 5;

        outline.AddArcUpperLeft(bounds, 5f, true);
        if (side == 0)
        {
            var mid = bounds.MiddleTop;
            outline.AddLines(
                mid.Move(-t, 0),
                mid.Move(0, -t),
                mid.Move(t, 0));
        }

        outline.AddArcUpperRight(bounds, 5f, true);
        if (side == 2)
        {
            var mid = bounds.MiddleRight;
            outline.AddLines(
                mid.Move(0, -t),
                mid.Move(t, 0),
                mid.Move(0, t));
        }

        outline.AddArcLowerRight(bounds, 5f, true);
        if (side == 1)
        {
            var mid = bounds.MiddleBottom;
            outline.AddLines(
                mid.Move(t, 0),
                mid.Move(0, t),
                mid.Move(-t, 0));
        }

        outline.AddArcLowerLeft(bounds, 5f, true);
        if (side == 3)
        {
            var mid = bounds.MiddleLeft;
            outline.AddLines(
                mid.Move(0, t),
                mid.Move(-t, 0),
                mid.Move(0, -t));
        }

        outline.CloseFigure();
        return outline;
    }
    private TextBalloonF(Font font, string[] lines, RectangleF[] boxes, PointF tip, RectangleF outerBounds, RectangleF innerBounds, GraphicsPath outline)
    {
        Font = font;
        Lines = lines;
        Boxes = boxes;
        Tip = tip;
        Outline = outline;
        InnerBounds = innerBounds;
        OuterBounds = outerBounds;
    }
    /// <summary>
    /// Only the outline is disposed; the font belongs to the caller.
    /// </summary>
    public void Dispose()
    {
        Outline?.Dispose();
    }

    /// <summary>
    /// Lines of the original content. <c>null</c> elements represent horizontal lines.
    /// </summary>
    public string[] Lines { get; }
    
    private Font Font { get; }
    
    /// <summary>
    /// Specifies the bounds of each corresponding element in <see cref="Lines"/>.
    /// </summary>
    private RectangleF[] Boxes { get; }
    
    public PointF Tip { get; }
    public RectangleF OuterBounds { get; }
    public RectangleF InnerBounds { get; }
    public GraphicsPath Outline { get; }

    public void Draw(Graphics graphics,Grasshopper2.UI.Skinning.Shade shade, float scale = 1f)
    {
        // Near-zero scales draw nothing rather than collapse the transform.
        if (scale < 0.001f)
            return;
        
        IDisposable? undo = null;
        // The transform is scaled about the tip, so the pointer stays anchored while the balloon
        // grows or shrinks.
        if (!scale.Equals(1f))
        {
            undo = graphics.SaveTransformState();
            graphics.MultiplyTransform(Matrix.FromScaleAt(new SizeF(scale, scale), Tip));
        }
        
        // Fill the overall shape.
        graphics.FillPath(shade.Apex, Outline);

        for (int i = 0; i < Lines.Length; i++)
        {
            var line = Lines[i];
            if (line == null)
            {
                // Separators span the inner bounds at half opacity, centred vertically in their 3
                // pixel box.
                graphics.DrawLine(shade.Text.WithA(0.5f), InnerBounds.Left, Boxes[i].MiddleY, InnerBounds.Right, Boxes[i].MiddleY);
                continue;
            }

            graphics.DrawText(Font, shade.Text, Boxes[i].Location, line);
        }
        
        undo?.Dispose();
    }
}
