/*
 * Supplies the data behind the guise editor window and the guided tips drawn over it. GuiseIndex
 * names one display setting as a property in a standard or selected state and walks its fallback
 * chain, so an inactive optional setting inherits from an upstream one until a non-optional
 * setting ends the chain. GuiseLabels holds ten section captions looked up by LabelId. Each Tip
 * subclass locates its target controls through FindRegion, while Draw works from the separately
 * settable Region: it hatches everything else, places a tilted message box beside the region and
 * points an arrow at it.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto;
using Grasshopper2.Doc;
using Grasshopper2.Components;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI;
namespace Grasshopper2.Display.UI;

using System;
using Graphics = global::Eto.Drawing.Graphics;
using Matrix = global::Eto.Drawing.Matrix;

/// <summary>
/// Identifies one guise setting as a property in a standard or selected state. Eight standard
/// properties are required and have no fallback; every other combination, including every selected
/// one, is optional.
/// </summary>
internal readonly struct GuiseIndex
{
  public GuiseProp Property { get; }
  public bool IsOptional { get; }
  public GuiseState State { get; }
  public bool IsStandard => State == GuiseState.Standard;
  public bool IsSelected => State == GuiseState.Selected;
  public GuiseIndex(GuiseProp property, GuiseState state)
  {
    Property = property;
    State = state;
    IsOptional = true;
    if (IsStandard)
    {
      switch (property)
      {
        case GuiseProp.PointColour:
        case GuiseProp.PointSymbol:
        case GuiseProp.PointRadius:
        case GuiseProp.CurveStroke:
        case GuiseProp.CurveDashes:
        case GuiseProp.PlanarNaturalLuster:
        case GuiseProp.PlanarNaturalStripe:
        case GuiseProp.MeshWeldedStroke:
          IsOptional = false;
          break;
      }
    }
  }

  public override string ToString() => Property.ToString();
  /// <summary>
  /// Returns false with a default index for required settings; otherwise yields the next setting up
  /// the chain. Example: selected CurvedTrimmedColour goes to selected PlanarTrimmedColour, then
  /// selected PlanarNaturalColour, then selected PointColour, then standard PointColour, which is
  /// required, so the next call returns false.
  /// </summary>
  public bool Fallback(out GuiseIndex fallback)
  {
    if (!IsOptional)
    {
      fallback = default;
      return false;
    }
    fallback = IsStandard ? StandardFallback(Property) : SelectedFallback(Property);
    return true;
  }

  /// <summary>
  /// Maps each optional standard property to a more general standard one, e.g. CurvedTrimmedLuster
  /// to PlanarTrimmedLuster to PlanarNaturalLuster, which is required. The throwing arm is reached
  /// only for a standard property listed neither here nor among the required ones, since Fallback
  /// filters out required indices first.
  /// </summary>
  private static GuiseIndex StandardFallback(GuiseProp property)
  {
    return property switch
    {
      GuiseProp.CurveColour => new(GuiseProp.PointColour, GuiseState.Standard),
      GuiseProp.EdgeNakedColour => new(GuiseProp.CurveColour, GuiseState.Standard),
      GuiseProp.EdgeNakedStroke => new(GuiseProp.CurveStroke, GuiseState.Standard),
      GuiseProp.EdgeNakedDashes => new(GuiseProp.CurveDashes, GuiseState.Standard),
      GuiseProp.EdgeInnerColour => new(GuiseProp.EdgeNakedColour, GuiseState.Standard),
      GuiseProp.EdgeInnerStroke => new(GuiseProp.EdgeNakedStroke, GuiseState.Standard),
      GuiseProp.EdgeInnerDashes => new(GuiseProp.EdgeNakedDashes, GuiseState.Standard),
      GuiseProp.TrimNakedColour => new(GuiseProp.EdgeNakedColour, GuiseState.Standard),
      GuiseProp.TrimNakedStroke => new(GuiseProp.EdgeNakedStroke, GuiseState.Standard),
      GuiseProp.TrimNakedDashes => new(GuiseProp.EdgeNakedDashes, GuiseState.Standard),
      GuiseProp.TrimInnerColour => new(GuiseProp.TrimNakedColour, GuiseState.Standard),
      GuiseProp.TrimInnerStroke => new(GuiseProp.TrimNakedStroke, GuiseState.Standard),
      GuiseProp.TrimInnerDashes => new(GuiseProp.TrimNakedDashes, GuiseState.Standard),
      GuiseProp.IsoCurveColour => new(GuiseProp.CurveColour, GuiseState.Standard),
      GuiseProp.IsoCurveStroke => new(GuiseProp.CurveStroke, GuiseState.Standard),
      GuiseProp.IsoCurveDashes => new(GuiseProp.CurveDashes, GuiseState.Standard),
      GuiseProp.NonManifoldColour => new(GuiseProp.EdgeNakedColour, GuiseState.Standard),
      GuiseProp.NonManifoldStroke => new(GuiseProp.EdgeNakedStroke, GuiseState.Standard),
      GuiseProp.NonManifoldDashes => new(GuiseProp.EdgeNakedDashes, GuiseState.Standard),
      GuiseProp.PlaneLineColour => new(GuiseProp.CurveColour, GuiseState.Standard),
      GuiseProp.PlaneXAxisColour => new(GuiseProp.CurveColour, GuiseState.Standard),
      GuiseProp.PlaneYAxisColour => new(GuiseProp.PlaneXAxisColour, GuiseState.Standard),
      GuiseProp.PlaneAxisStroke => new(GuiseProp.CurveStroke, GuiseState.Standard),
      GuiseProp.PlaneLineStroke => new(GuiseProp.CurveStroke, GuiseState.Standard),
      GuiseProp.PlanarNaturalColour => new(GuiseProp.PointColour, GuiseState.Standard),
      GuiseProp.CurvedNaturalLuster => new(GuiseProp.PlanarNaturalLuster, GuiseState.Standard),
      GuiseProp.CurvedNaturalColour => new(GuiseProp.PlanarNaturalColour, GuiseState.Standard),
      GuiseProp.CurvedNaturalStripe => new(GuiseProp.PlanarNaturalStripe, GuiseState.Standard),
      GuiseProp.PlanarTrimmedLuster => new(GuiseProp.PlanarNaturalLuster, GuiseState.Standard),
      GuiseProp.PlanarTrimmedColour => new(GuiseProp.PlanarNaturalColour, GuiseState.Standard),
      GuiseProp.PlanarTrimmedStripe => new(GuiseProp.PlanarNaturalStripe, GuiseState.Standard),
      GuiseProp.CurvedTrimmedLuster => new(GuiseProp.PlanarTrimmedLuster, GuiseState.Standard),
      GuiseProp.CurvedTrimmedColour => new(GuiseProp.PlanarTrimmedColour, GuiseState.Standard),
      GuiseProp.CurvedTrimmedStripe => new(GuiseProp.PlanarTrimmedStripe, GuiseState.Standard),
      GuiseProp.MeshUnweldedStroke => new(GuiseProp.EdgeInnerStroke, GuiseState.Standard),
      GuiseProp.MeshNakedStroke => new(GuiseProp.EdgeNakedStroke, GuiseState.Standard),
      GuiseProp.MeshNonManifoldStroke => new(GuiseProp.NonManifoldStroke, GuiseState.Standard),
      _ => throw new InvalidOperationException("Non-optional indices have no fallback.")
    };
  }

  /// <summary>
  /// Selected colours follow their own selected chain down to selected PointColour; every other
  /// listed selected property, and selected PointColour itself, falls straight back to the standard
  /// setting of the same property, where the standard chain takes over.
  /// </summary>
  private static GuiseIndex SelectedFallback(GuiseProp property)
  {
    return property switch
    {
      GuiseProp.CurveColour => new(GuiseProp.PointColour, GuiseState.Selected),
      GuiseProp.IsoCurveColour => new(GuiseProp.CurveColour, GuiseState.Selected),
      GuiseProp.EdgeNakedColour => new(GuiseProp.CurveColour, GuiseState.Selected),
      GuiseProp.EdgeInnerColour => new(GuiseProp.EdgeNakedColour, GuiseState.Selected),
      GuiseProp.TrimNakedColour => new(GuiseProp.EdgeNakedColour, GuiseState.Selected),
      GuiseProp.TrimInnerColour => new(GuiseProp.TrimNakedColour, GuiseState.Selected),
      GuiseProp.NonManifoldColour => new(GuiseProp.EdgeNakedColour, GuiseState.Selected),
      GuiseProp.PlaneLineColour => new(GuiseProp.CurveColour, GuiseState.Selected),
      GuiseProp.PlaneXAxisColour => new(GuiseProp.CurveColour, GuiseState.Selected),
      GuiseProp.PlaneYAxisColour => new(GuiseProp.PlaneXAxisColour, GuiseState.Selected),
      GuiseProp.PlanarNaturalColour => new(GuiseProp.PointColour, GuiseState.Selected),
      GuiseProp.CurvedNaturalColour => new(GuiseProp.PlanarNaturalColour, GuiseState.Selected),
      GuiseProp.PlanarTrimmedColour => new(GuiseProp.PlanarNaturalColour, GuiseState.Selected),
      GuiseProp.CurvedTrimmedColour => new(GuiseProp.PlanarTrimmedColour, GuiseState.Selected),
      GuiseProp.PointColour or GuiseProp.PointSymbol or GuiseProp.PointRadius
        or GuiseProp.CurveStroke or GuiseProp.CurveDashes
        or GuiseProp.IsoCurveStroke or GuiseProp.IsoCurveDashes
        or GuiseProp.EdgeNakedStroke or GuiseProp.EdgeNakedDashes
        or GuiseProp.EdgeInnerStroke or GuiseProp.EdgeInnerDashes
        or GuiseProp.TrimNakedStroke or GuiseProp.TrimNakedDashes
        or GuiseProp.TrimInnerStroke or GuiseProp.TrimInnerDashes
        or GuiseProp.NonManifoldStroke or GuiseProp.NonManifoldDashes
        or GuiseProp.PlaneLineStroke or GuiseProp.PlaneAxisStroke
        or GuiseProp.PlanarNaturalLuster or GuiseProp.PlanarNaturalStripe
        or GuiseProp.CurvedNaturalLuster or GuiseProp.CurvedNaturalStripe
        or GuiseProp.PlanarTrimmedLuster or GuiseProp.PlanarTrimmedStripe
        or GuiseProp.CurvedTrimmedLuster or GuiseProp.CurvedTrimmedStripe
        or GuiseProp.MeshWeldedStroke or GuiseProp.MeshUnweldedStroke
        or GuiseProp.MeshNakedStroke or GuiseProp.MeshNonManifoldStroke
        => new(property, GuiseState.Standard),
      _ => default
    };
  }
}

/// <summary>
/// Caption for one editor section; Line is a mutable field so its position can be assigned after
/// construction, and a null text becomes an empty string.
/// </summary>
internal sealed class GuiseLabel(LineF line, string text)
{
  public LineF Line = line;
  public readonly string Text = text ?? string.Empty;
}

internal sealed class GuiseLabels
{
  private readonly GuiseLabel[] _labels;

  public GuiseLabels()
  {
    // The indexer casts LabelId straight to an array index, so these entries must stay in the same
    // order as that enum's values. Every line starts as default until assigned.
    _labels = new GuiseLabel[]
    {
      new( default, "Points"),
      new( default, "Selected Points"),
      new( default, "Planes"),
      new( default, "Selected Planes"),
      new( default, "Curves"),
      new( default, "Selected Curves"),
      new( default, "Edges"),
      new( default, "Selected Edges"),
      new( default, "Faces"),
      new( default, "Selected Faces"),
    };
  }

  public GuiseLabel this[LabelId index] => _labels[(int)index];

  public IEnumerable<GuiseLabel> All => _labels;
}

/// <summary>
/// Base for a guided tip: a fixed message, a highlighted Region and a MessageRegion that is
/// computed only inside Draw, so it keeps its default value until the tip has been drawn.
/// </summary>
internal abstract class Tip
{
  public Tips Kind { get; }
  protected static Font Font => StandardFonts.Sans(FontSize.Large, FontStyle.Bold);
  public string Message { get; }
  public RectangleF Region { get; set; }
  public RectangleF MessageRegion { get; private set; }
  /// <summary>
  /// Builds new pens on every enumeration: five wide translucent black strokes forming a soft halo,
  /// then a dark and a light pink line on top. Each pen must be disposed by whoever enumerates it,
  /// as Draw does.
  /// </summary>
  protected static IEnumerable<Pen> Pens
  {
    get
    {
      foreach (var width in new[] { 14, 10, 7, 5, 4 })
        yield return new Pen(Colors.Black.WithA(0.1f), width) { LineCap = PenLineCap.Square, LineJoin = PenLineJoin.Round };
      yield return new Pen(OpenColor.Pink8, 3f) { LineCap = PenLineCap.Square, LineJoin = PenLineJoin.Miter };
      yield return new Pen(OpenColor.Pink3, 1f) { LineCap = PenLineCap.Square, LineJoin = PenLineJoin.Miter };
    }
  }

  /// <summary>
  /// Returns the rectangle to highlight on the editor control, or RectangleF.Empty when the target
  /// controls are not found.
  /// </summary>
  public abstract RectangleF FindRegion(GuiseEditorControl control);
  protected Tip(Tips kind, params string[] message)
  {
    Kind = kind;
    Message = string.Join(Environment.NewLine, message);
  }

  public virtual void Draw(GuiseEditorControl control, Graphics graphics)
  {
    // The path holds the control bounds grown by one unit on every side plus the region; with
    // alternate fill the overlap becomes a hole, so the hatching covers everything except the
    // highlighted region.
    using (var frame = new GraphicsPath())
    {
      frame.AddRectangle(-1, -1, control.Width + 2, control.Height + 2);
      frame.CloseFigure();
      frame.AddRectangle(Region);
      frame.FillMode = FillMode.Alternate;
      graphics.FillMotif(frame, MotifFlavour.Lines, MotifStrength.Medium, SystemColors.ControlText.WithA(0.1f));
    }

    // Inside a scroll container only the visible part counts as room for the message box.
    var visible = new Rectangle(0, 0, control.Width, control.Height);
    if (control.Parent is Scrollable scrollable)
      visible = scrollable.VisibleRect;

    var font = Font;
    // Rounded-up text size plus one unit, so the box fully contains the text.
    var text = font.MeasureString(Message).Ceiling();
    text.Width += 1;
    text.Height += 1;
    // Places the box 60 units right of the region if the space to the visible right edge exceeds
    // text width plus 60, else left of it if the left space exceeds 1.5 text widths, else centred
    // on the region. Example: visible right 800, region right 500, text width 200: 300 > 260, so x
    // = 500 + 60 + 100 = 660 and the box spans 560 to 760.
    var x = visible.Right - Region.Right > text.Width + 60 ? Region.Right + 60 + text.Width / 2
    : Region.Left - visible.Left > 1.5 * text.Width ? Region.Left - 60 - text.Width / 2
    : Region.MiddleX;
    // Same rule vertically, preferring below the region, then above, then its middle.
    var y = visible.Bottom - Region.Bottom > text.Height + 60 ? Region.Bottom + 60 + text.Height / 2
    : Region.Top - visible.Top > 1.5 * text.Height ? Region.Top - 60 - text.Height / 2
    : Region.MiddleY;
    MessageRegion = RectangleF.FromCenter(new(x, y), text);
    // The arrow runs from the box centre to the nearest point on the region.
    var line = new LineF(MessageRegion.Center, Region.ClosestPointOn(MessageRegion.Center));
    // Ends the arrow 10 units short of the region, so on a 100-unit line the end moves to
    // parameter 0.9.
    line = new(line.Start, line.PointAt(1 - 10f / line.Length)); // make it shorter
    // Halo pens come first and the pink ones last, so the pink lines sit on top of their shadow.
    foreach (var pen in Pens)
    {
      graphics.DrawRectangle(pen, Region);
      graphics.DrawArrow(pen, line, 4f);
      pen.Dispose();
    }

    // The transform is restored when this block ends, so the -3 rotation around the box centre
    // tilts only the message box, not the frame and arrow.
    using (graphics.SaveTransformState())
    {
      graphics.MultiplyTransform(Matrix.FromRotationAt(-3f, MessageRegion.Center));
      // Outline is the message region grown by 2 with corners rounded by 3; it is stroked with
      // every pen before the pink fill and outline are drawn over it.
      using var outline = MessageRegion.AdjustSides(2).ToRoundedRectangle(3);
      foreach (var pen in Pens)
      {
        graphics.DrawPath(pen, outline);
        pen.Dispose();
      }
      graphics.FillPath(OpenColor.Pink3, outline);
      graphics.DrawPath(OpenColor.Pink8, outline);
      graphics.DrawTextInFrame(font, OpenColor.Pink8, Message, MessageRegion, TextAlignment.Left);
    }
  }
}

internal sealed class StandardColumnTip : Tip
{
  public StandardColumnTip() : base(Tips.StandardColumn, "The left portion of this", "window affects the display", "of regular shapes.") { }
  /// <summary>
  /// Finds the standard PointColour and standard CurvedTrimmedStripe controls and highlights the
  /// box spanning both; if either is missing the result is Empty. A later match for the same index
  /// replaces an earlier one.
  /// </summary>
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    GuiseControl? standard = null;
    GuiseControl? stripe = null;
    foreach (var c in control.AllControls)
    {
      if (c.Index.Property == GuiseProp.PointColour && c.Index.IsStandard)
      {
        standard = c;
        continue;
      }
      if (c.Index.Property == GuiseProp.CurvedTrimmedStripe && c.Index.IsStandard)
        stripe = c;
    }
    if (standard is not null && stripe is not null) return RectangleF.Union(standard.Outer, stripe.Outer).AdjustSides(2);
    return RectangleF.Empty;
  }
}

internal sealed class SelectedColumnTip : Tip
{
  public SelectedColumnTip() : base(Tips.SelectedColumn, "The right portion of this", "window affects the display", "of selected shapes.") { }
  /// <summary>
  /// Same search as the standard column tip, but over the selected state.
  /// </summary>
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    GuiseControl? selected = null;
    GuiseControl? stripe = null;
    foreach (var c in control.AllControls)
    {
      if (c.Index.Property == GuiseProp.PointColour && c.Index.IsSelected)
      {
        selected = c;
        continue;
      }
      if (c.Index.Property == GuiseProp.CurvedTrimmedStripe && c.Index.IsSelected)
        stripe = c;
    }
    if (selected is not null && stripe is not null) return RectangleF.Union(selected.Outer, stripe.Outer).AdjustSides(2);
    return RectangleF.Empty;
  }
}

internal sealed class CategoryColumnTip : Tip
{
  public CategoryColumnTip() : base(Tips.CategoryColumn, "The central column of this window", "identifies the rows. Hover over", "the icons to see what kinds of", "shapes that row affects.") { }
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    // Integer half of the width; the strip is 28 units wide and inset 2 from top and bottom, e.g.
    // width 600 gives 286 to 314.
    var x = control.Width / 2;
    return RectangleF.FromSides(x - 14, 2, x + 14, control.Height - 2);
  }
}

internal sealed class PointColourTip : Tip
{
  public PointColourTip() : base(Tips.PointColour, "This is a colour option.", "Click it to assign a", "different colour.") { }
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    // Highlights the first standard PointColour control, grown by 2 on each side.
    foreach (var c in control.AllControls)
      if (c.Index.Property == GuiseProp.PointColour && c.Index.IsStandard) return c.Outer.AdjustSides(2);
    return RectangleF.Empty;
  }
}

internal sealed class PointRadiusTip : Tip
{
  public PointRadiusTip() : base(Tips.PointRadius, "This is a number option.", "Click and drag to assign", "a new value.") { }
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    foreach (var c in control.AllControls)
      if (c.Index.Property == GuiseProp.PointRadius && c.Index.IsStandard) return c.Outer.AdjustSides(2);
    return RectangleF.Empty;
  }
}

internal sealed class ActivePropertyTip : Tip
{
  public ActivePropertyTip() : base(Tips.ActiveProperty, "This setting is active, but optional.", "Select and delete it to deactivate it.", "Inactive settings inherit their values", "from upstream settings.")
  { }
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    // First choice is any active optional standard control, in AllControls order.
    foreach (var c in control.AllControls)
    {
      if (c.Active)
      {
        if (c.Index.IsOptional && c.Index.IsStandard) return c.Outer.AdjustSides(2);
      }
    }
    // Otherwise an active selected control other than PointColour; the IsOptional check always
    // passes here because every selected index is optional.
    foreach (var c in control.AllControls)
    {
      if (c.Active && c.Index.Property != GuiseProp.PointColour && c.Index.IsOptional && c.Index.IsSelected) return c.Outer.AdjustSides(2);
    }
    return RectangleF.Empty;
  }
}

internal sealed class InactivePropertyTip : Tip
{
  public InactivePropertyTip() : base(Tips.InactiveProperty, "This setting is inactive and inherits", "its value from an upstream setting.", "Hover over inactive settings to see their", "inheritance hiearchy, or activate them", "by clicking on the setting.") { }
  public override RectangleF FindRegion(GuiseEditorControl control)
  {
    // Highlights the first inactive optional control; required settings are never picked.
    foreach (var c in control.AllControls)
      if (!c.Active && c.Index.IsOptional) return c.Outer.AdjustSides(2);
    return RectangleF.Empty;
  }
}
