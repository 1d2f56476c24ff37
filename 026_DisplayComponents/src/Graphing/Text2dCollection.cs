using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace DisplayComponents.Graphing;

/// <summary>
/// Keeps the padded screen boxes of labels already accepted, so later labels that would overlap
/// them are rejected.
/// </summary>
internal sealed class Text2dCollection
{
    public int Size { get; }
    public string Font { get; }
    public int Padding { get; }

    private readonly List<string> _labels;
    private readonly List<Color> _colours;
    private readonly List<Point2d> _centres;
    private readonly List<Rectangle> _boxes;

    public Text2dCollection(string font, int size, int padding)
    {
        Font = font ?? "Arial";
        // Size is clamped to 10–1000 and padding to 0–100, whatever the caller passes.
        Size = size.Clip(10, 1000);
        Padding = padding.Clip(0, 100);
        _labels = new(40);
        _colours = new(40);
        _centres = new(40);
        _boxes = new(40);
    }

    /// <summary>
    /// Attempt to add it to the list of presently shown labels.
    /// These labels are only shown if they do not overlap.
    /// </summary>
    /// <param name="pipeline">Active DisplayPipeline used to measure.</param>
    /// <param name="label">Text used for the label.</param>
    /// <param name="colour">Text colour.</param>
    /// <param name="centre">Pixel position of the label.</param>
    /// <param name="force">Force the label to appear.</param>
    /// <param name="draw">Draw the label.</param>
    public bool Add(DisplayPipeline pipeline, string label, Color colour, Point2d centre, bool force, bool draw)
    {
        var box = pipeline.Measure2dText(label, centre, true, 0, Size, Font);
        // A measured box can come back with negative height. This normalises it so the top is the
        // smaller Y and the height is positive before intersection tests.
        if (box.Height < 0)
        {
            box.Y += box.Height;
            box.Height = System.Math.Abs(box.Height);
        }

        // Padding grows the box on every side, so labels also keep a margin between them, not just
        // avoid touching.
        box.X -= Padding;
        box.Y -= Padding;
        box.Width += 2 * Padding;
        box.Height += 2 * Padding;

        if (!force)
        {
            foreach (var other in _boxes)
                if (other.IntersectsWith(box))
                    return false;
        }

        // Forced labels are still recorded, so later unforced labels avoid them.
        _boxes.Add(box);
        _labels.Add(label);
        _centres.Add(centre);
        _colours.Add(colour);
        if (draw)
            pipeline.Draw2dText(label, colour, centre, true, Size, Font);
        return true;
    }
}
