/*
 * Two label helpers for the Rhino display pipeline. Text2dCollection declutters screen-space
 * labels: each Add measures and pads a label's rectangle and keeps the label only if it outweighs
 * every label it overlaps, evicting those; Draw then renders the survivors. TextDisplayCache
 * splits world-space texts from dots when constructed, re-sorts the dots far to near on each wire
 * pass, and draws everything in standard or selected colours, with dots drawn always in front.
 */
using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Display;

/// <summary>
/// One accepted label; Box is the padded, positive-height screen rectangle used for overlap tests.
/// </summary>
sealed class Text2dInstance
{
  public readonly int Weight;
  public readonly string Label;
  public readonly Color Colour;
  public readonly Rectangle Box;
  public readonly Point2d Centre;

  public Text2dInstance(string label, int weight, Color colour, Point2d centre, Rectangle box)
  {
    Weight = weight;
    Label = label;
    Colour = colour;
    Centre = centre;
    Box = box;
  }
}
sealed class Text2dCollection
{
  public int Size { get; }
  public string Font { get; }
  public int Padding { get; }
  readonly List<Text2dInstance> _list = new(40);

  /// <summary>
  /// A null font falls back to Arial, size is clipped to 10–1000 and padding to 0–100.
  /// </summary>
  public Text2dCollection(string font, int size, int padding)
  {
    Font = font ?? "Arial";
    Size = size.Clip(10, 1000);
    Padding = padding.Clip(0, 100);
  }

  /// <summary>
  /// Returns false and stores nothing when the new box overlaps any kept label of equal or higher
  /// weight; otherwise removes every overlapping label and appends the new one. For example, a
  /// weight-5 label overlapping kept labels of weights 3 and 5 loses on the tie, while a weight-6
  /// label replaces both.
  /// </summary>
  public bool Add(DisplayPipeline pipeline, string label, Color colour, Point2d centre, int weight)
  {
    Rectangle box = pipeline.Measure2dText(label, centre, true, 0.0, Size, Font);

    // A negative height means the rectangle extends upward; moving Y to the top edge turns it into
    // a normal rectangle so IntersectsWith works.
    if (box.Height < 0)
    {
      box.Y += box.Height;
      box.Height = System.Math.Abs(box.Height);
    }

    // apply padding
    box.X -= Padding;
    // Padding grows the box on every side, e.g. padding 4 turns a 100×20 box into 108×28.
    box.Y -= Padding;
    box.Width  += (2 * Padding);
    box.Height += (2 * Padding);

    bool hitSomething = false;
    for (int i = _list.Count - 1; i >= 0; i--)
    {
      if (_list[i].Box.IntersectsWith(box))
      {
        hitSomething = true;
        if (weight <= _list[i].Weight) return false;
      }
    }
    // Eviction runs as a second pass so that nothing is removed when the first pass rejects the
    // label.
    if (hitSomething)
    {
      for (int i = _list.Count - 1; i >= 0; i--)
        if (_list[i].Box.IntersectsWith(box))
          _list.RemoveAt(i);
    }

    _list.Add(new Text2dInstance(label, weight, colour, centre, box));
    return true;
  }

  /// <summary>
  /// Draws the kept labels in insertion order, at the collection's size and font.
  /// </summary>
  public void Draw(DisplayPipeline pipeline)
  {
    foreach (var text in _list)
      pipeline.Draw2dText(text.Label, text.Colour, text.Centre, true, Size, Font);
  }
}

sealed class TextDisplayCache : DisplayCache
{
  /// <summary>
  /// _sort is a key array parallel to _dots, reused on every pass.
  /// </summary>
  readonly DisplayText[] _dots;
  readonly DisplayText[] _texts;
  readonly double[] _sort;

  /// <summary>
  /// Entries with a dot go to _dots even if they also carry text, and entries with neither are
  /// dropped. The first pass only counts, so each array is allocated at its exact size.
  /// </summary>
  public TextDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayText[] textsAndDots)
    : base(obj, solution, clipping)
  {
    int dotCount = 0, textCount = 0;
    for (int i = 0; i < textsAndDots.Length; i++)
    {
      if (textsAndDots[i].Dot  != null)       dotCount++;
      else if (textsAndDots[i].Text != null)  textCount++;
    }

    _sort  = new double[dotCount];
    _dots  = new DisplayText[dotCount];
    _texts = new DisplayText[textCount];

    int id = 0, it = 0;
    for (int i = 0; i < textsAndDots.Length; i++)
    {
      if      (textsAndDots[i].Dot  != null) _dots [id++] = textsAndDots[i];
      else if (textsAndDots[i].Text != null) _texts[it++] = textsAndDots[i];
    }
  }

  public override bool HasFaces => false;
  public override bool HasWires => true;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
    var viewport = pipeline.Viewport;
    if (viewport != null && _dots.Length != 0)
    {
      var cameraLocation = viewport.CameraLocation;
      double x = cameraLocation.X;
      double y = cameraLocation.Y;
      double z = cameraLocation.Z;
      for (int i = 0; i < _dots.Length; i++)
      {
        var point = _dots[i].Dot.Point;
        double dx = point.X - x;
        double dy = point.Y - y;
        double dz = point.Z - z;
        // Negating the squared distance makes the ascending sort put the farthest dot first, so
        // nearer dots paint over farther ones. The sort reorders _dots in place, and that order
        // persists on passes with no viewport.
        _sort[i] = -(dx * dx + dy * dy + dz * dz);
      }
      System.Array.Sort(_sort, _dots);
    }

    if (Object.FoundingObject.Selected)
      DrawSelected(pipeline, guises);
    else
      DrawStandard(pipeline, guises);
  }

  void DrawStandard(DisplayPipeline pipeline, Guises guises)
  {
    var standardCurveGuise = guises.Standard.FindAppropriateGuise(CurveKind.Curve);

    foreach (var text in _texts)
    {
      var textColour = text.HasColour ? text.Colour : standardCurveGuise.Colour.ToGdi();
      pipeline.Draw3dText(text.Text, textColour);
    }

    if (_dots.Length == 0) return;

    var priorDepthMode = pipeline.DepthMode;
    // Dots ignore depth so geometry never hides them; the finally block restores the previous mode
    // even if drawing throws.
    pipeline.DepthMode = DepthMode.AlwaysInFront;
    try
    {
      foreach (var dot in _dots)
      {
        var dotFillColour = dot.HasColour ? dot.Colour : standardCurveGuise.Colour.ToGdi();
        // The outline is the fill colour pushed toward contrast by 0.8.
        var dotOutlineColour = dotFillColour.ToEto().Contrast(0.8f);
        pipeline.DrawDot(dot.Dot, dotFillColour, dotOutlineColour.ToGdi(), dotFillColour);
      }
    }
    finally
    {
      pipeline.DepthMode = priorDepthMode;
    }
  }

  void DrawSelected(DisplayPipeline pipeline, Guises guises)
  {
    var standardCurveGuise = guises.Standard.FindAppropriateGuise(CurveKind.Curve);
    var selectedCurveGuise = guises.Selected.FindAppropriateGuise(CurveKind.Curve);

    foreach (var text in _texts)
    {
      var textColour = text.HasColour ? text.Colour : standardCurveGuise.Colour.ToGdi();
      // A selected guise colour replaces both an item's own colour and the standard default.
      if (selectedCurveGuise.HasColour)
        textColour = selectedCurveGuise.Colour.ToGdi();

      pipeline.Draw3dText(text.Text, textColour);
    }

    if (_dots.Length == 0) return;

    var priorDepthMode = pipeline.DepthMode;
    pipeline.DepthMode = DepthMode.AlwaysInFront;
    try
    {
      foreach (var dot in _dots)
      {
        var dotColour = dot.HasColour ? dot.Colour : standardCurveGuise.Colour.ToGdi();
        if (selectedCurveGuise.HasColour)
          dotColour = selectedCurveGuise.Colour.ToGdi();

        var dotOutlineColour = dotColour.ToEto().Contrast(0.8f);
        pipeline.DrawDot(dot.Dot, dotColour, dotOutlineColour.ToGdi(), dotColour);
      }
    }
    finally
    {
      pipeline.DepthMode = priorDepthMode;
    }
  }

  /// <summary>
  /// Left empty because HasFaces is false.
  /// </summary>
  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
  }
}
