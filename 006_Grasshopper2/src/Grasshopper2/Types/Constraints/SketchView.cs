namespace Grasshopper2.Types.Constraints;

using System.Collections.Generic;
using global::Eto.Drawing;
using Grasshopper2.Types.Constraints.Consol;
using CSketch = Grasshopper2.Types.Constraints.Consol.Sketch;

/// <summary>
/// Everything the renderer needs to draw a sketch's current state at a moment in time: the sketch, its structural
/// grade, how its pieces map to drawn coordinates, and every interaction overlay - selection and conflicts, hover,
/// previews and status lines.
/// </summary>
internal sealed class SketchView
{
    /// <summary>
    /// Sketch, analysis and font must not be null; the mapping and the colours are value-like and
    /// are not checked.
    /// </summary>
    public SketchView(CSketch sketch, Analysis analysis, SketchMapping mapping, Font markerFont, Color background, Color ink)
    {
        Sketch = sketch ?? throw new System.ArgumentNullException(nameof(sketch));
        Analysis = analysis ?? throw new System.ArgumentNullException(nameof(analysis));
        Mapping = mapping;
        MarkerFont = markerFont ?? throw new System.ArgumentNullException(nameof(markerFont));
        Background = background;
        Ink = ink;
    }

    public CSketch Sketch { get; }
    public Analysis Analysis { get; }
    public SketchMapping Mapping { get; }
    public Font MarkerFont { get; }
    public Color Background { get; }
    public Color Ink { get; }

    /// <summary>True in the component's output mode.</summary>
    public bool OutputMode { get; set; }

    public HashSet<ID> Conflicts { get; set; } = new();
    /// <summary>
    /// This holds root slot indices, which matches the roots that Analysis stores, not the raw
    /// slots.
    /// </summary>
    public HashSet<int> ConflictRoots { get; set; } = new();
    public HashSet<ID> Selection { get; set; } = new();
    /// <summary>
    /// A marker is identified by the pair of host and constraint, because one constraint can draw a
    /// marker on more than one host.
    /// </summary>
    public HashSet<(ID Host, ID Constraint)> SelectedMarkers { get; set; } = new();

    public SketchHit? Hover { get; set; }
    public (ID Host, ID Constraint)? HoverMarker { get; set; }
    public string? HoverCode { get; set; }

    /// <summary>The preview points.</summary>
    public (double X, double Y)[] PreviewPoints { get; set; } = System.Array.Empty<(double, double)>();

    /// <summary>The preview shape, if any.</summary>
    public (double X, double Y)[]? PreviewShape { get; set; }

    public ((double X, double Y) Start, (double X, double Y) End)? PreviewGuide { get; set; }

    /// <summary>The status lines.</summary>
    public string[] Status { get; set; } = System.Array.Empty<string>();
}
