/*
 * Editor controls for individual display style properties, one value per control: colour, point
 * symbol, point size, stroke width, dash pattern or glow. The abstract base holds the GuiseIndex,
 * the active flag and the label. Its Layout method turns an anchor point and a width into the
 * Outer, Upper, Lower and Inner rectangles. ConnectingLine, ConnectingArc and
 * SymbolControl.IconBox read those rectangles, so Layout must run first. Each subclass supplies
 * its Info, Message and Value text, and its Adopt copies a same-typed source's value only while
 * its own value is unset. The drag-edited controls expect MouseDown before MouseMove or
 * MouseCancel, because MouseDown records the origin that MouseCancel restores.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// Base for all property controls; it owns the shared layout geometry and the static connector
  /// helpers that draw between two laid-out controls.
  /// </summary>
  internal abstract class GuiseControl
  {
    /// <summary>
    /// Backing field for Active; it stays true whenever the index is not optional.
    /// </summary>
    bool _active;

    /// <summary>
    /// Pixel height of the value area (Lower). Layout stacks any label height above it, and
    /// ConnectingArc reuses it both as a bulge cap and as a left-edge threshold.
    /// </summary>
    public const int ContentHeight = 20;

    public abstract string Info { get; }
    public abstract string Message { get; }
    public abstract string Value { get; }
    /// <summary>
    /// Every subclass implements this the same way: it fills its own value from source only while
    /// its value is unset and source is the same concrete control type; otherwise it does nothing.
    /// </summary>
    public abstract void Adopt(GuiseControl source);

    public GuiseControl(GuiseIndex index, bool active)
    {
      Index = index;
      // Index must already be assigned here, because the Active setter reads Index.IsOptional.
      Active = active;

      // PropToLabel returns null for unlisted properties, and Layout then gives the control no
      // label band.
      LabelText = PropToLabel(index.Property);
    }

    public GuiseIndex Index { get; }

    public bool Selected { get; set; }

    public bool Active
    {
      get => _active;
      // For a non-optional index any assignment, including false, leaves the control active.
      set
      {
        if (Index.IsOptional) _active = value;
        else _active = true;
      }
    }

    public string LabelText { get; }

    /// <summary>
    /// Several properties share one short label; for example both CurveStroke and EdgeNakedStroke
    /// read "Width". Every property not listed, such as IsoCurveColour, falls through to default,
    /// which is null.
    /// </summary>
    static string PropToLabel(GuiseProp prop)
    {
      switch (prop)
      {
        case GuiseProp.PointColour:
        case GuiseProp.PlaneLineColour:
        case GuiseProp.CurveColour:
        case GuiseProp.EdgeNakedColour:
          return "Colour";
        case GuiseProp.CurveStroke:
        case GuiseProp.EdgeNakedStroke:
          return "Width";
        case GuiseProp.CurveDashes:
        case GuiseProp.EdgeNakedDashes:
          return "Dash";
        case GuiseProp.PlanarNaturalColour:
          return "Diffuse";
        case GuiseProp.PlanarNaturalLuster:
          return "Glow";
        case GuiseProp.PlanarNaturalStripe:
          return "Hatch";
        case GuiseProp.PointRadius:
          return "Size";
        case GuiseProp.PointSymbol:
          return "Symbol";
        case GuiseProp.PlaneLineStroke:
          return "Grid";
        case GuiseProp.PlaneAxisStroke:
          return "Axis";
        case GuiseProp.PlaneXAxisColour:
          return "X Axis";
        case GuiseProp.PlaneYAxisColour:
          return "Y Axis";
      }
      return default;
    }

    /// <summary>
    /// Example: anchor (0,0), width 200 and a label measuring 40x14 padded to 48. Since 48 &lt;
    /// 190, Upper is (152,0)-(200,14), Lower is (0,14)-(200,34) and Outer is (0,0)-(200,34).
    /// Without a label, Upper has zero height and Outer equals Lower.
    /// </summary>
    public void Layout(global::Eto.Drawing.Point anchor, int width)
    {
      int lftLeft = anchor.X;
      int upLeft = anchor.X;
      int lftRight = anchor.X + width;
      int lftTop = anchor.Y;
      int upBottom = anchor.Y;
      int lftBottom = anchor.Y + ContentHeight;

      if (!string.IsNullOrWhiteSpace(LabelText))
      {
        // The label is measured in the small sans font, rounded up to whole pixels, then widened
        // by 8 px of padding.
        var textSize = Grasshopper2.Eto.Drawing.StandardFonts.Sans(FontSize.Small, FontStyle.None).MeasureString(LabelText).Ceiling().ToSize();
        textSize.Width += 8;
        // The label box is right-aligned only when it is narrower than width - 10; otherwise
        // upLeft stays at anchor.X and Upper spans the full width.
        if (textSize.Width < width - 10) upLeft = lftRight - textSize.Width;
        upBottom += textSize.Height;
        lftBottom += textSize.Height;
      }

      Outer = Rectangle.FromSides(lftLeft, lftTop, lftRight, lftBottom);
      Upper = Rectangle.FromSides(upLeft, lftTop, lftRight, upBottom);
      Lower = Rectangle.FromSides(lftLeft, upBottom, lftRight, lftBottom);
      // Inner is Lower with only its left side adjusted, by -10 through AdjustSides.
      Inner = Lower.AdjustSides(-10, 0, 0, 0);
    }

    public Rectangle Outer { get; private set; }
    public Rectangle Upper { get; private set; }
    public Rectangle Lower { get; private set; }
    public Rectangle Inner { get; private set; }

    /// <summary>
    /// Three cases are tried in order: overlapping horizontal spans give a vertical line,
    /// overlapping Lower heights give a horizontal line, and anything else gives a diagonal line.
    /// Each line is pushed 3 px past or short of the control edges.
    /// </summary>
    public static LineF ConnectingLine(GuiseControl a, GuiseControl b)
    {
      int xMax = Math.Max(a.Outer.Left, b.Outer.Left);
      int xMin = Math.Min(a.Outer.Right, b.Outer.Right);

      int yMax = Math.Max(a.Lower.Top, b.Lower.Top);
      int yMin = Math.Min(a.Lower.Bottom, b.Lower.Bottom);

      // The Outer spans overlap horizontally. Example: a spans 0..200 and b spans 100..300, so the
      // overlap is 100..200 and x = 150. The line runs from 3 px above a's top to 3 px below b's
      // bottom.
      if (xMax < xMin)
      {
        int x = (xMax + xMin) / 2;
        int top = a.Outer.Top;
        // When x lies left of a's right-aligned label box, the line starts at a's value area
        // instead of the top of the label band.
        if (x < a.Upper.Left - 3) top = a.Lower.Top;
        return new LineF(x, top - 3, x, b.Outer.Bottom + 3);
      }

      // Here there is no horizontal overlap but the Lower rectangles share a vertical range, so
      // the line is horizontal through the middle of the shared range.
      if (yMax < yMin)
      {
        int y = (yMax + yMin) / 2;
        return new LineF(a.Outer.Left - 3, y, b.Outer.Right + 3, y);
      }

      // Each end is the point on one control's Lower rectangle closest to the other's centre.
      var ap = a.Lower.ClosestPointOn(b.Lower.Center);
      var bp = b.Lower.ClosestPointOn(a.Lower.Center);

      var line = new LineF(ap, bp);
      // m is the parameter fraction worth 3 px. Example: for a 60 px line, m = 0.05, so the line
      // is trimmed to 5%..95%.
      var m = 3f / line.Length;
      return new LineF(line.PointAt(m), line.PointAt(1 - m));
    }

    /// <summary>
    /// The arc is a three-point arc. Side by side controls whose horizontal spans overlap get a
    /// side arc, and all others get an arc below them.
    /// </summary>
    public static ArcF ConnectingArc(GuiseControl a, GuiseControl b)
    {
      int xMax = Math.Max(a.Outer.Left, b.Outer.Left);
      int xMin = Math.Min(a.Outer.Right, b.Outer.Right);

      if (xMax < xMin)
      {
        var ap = a.Lower.MiddleLeft.Move(-3, 0);
        var bp = b.Lower.MiddleLeft.Move(-3, 0);
        // The bulge is one third of the vertical gap, in integer division, capped at
        // ContentHeight. Example: end Ys 30 and 90 give 60/3 = 20, then -20, which bulges left.
        int arcWidth = -Math.Min(Math.Abs(ap.Y - bp.Y) / 3, ContentHeight);

        // If either control sits within ContentHeight px of x = 0, the arc moves to the right
        // edges and its bulge direction flips.
        if (a.Outer.Left < ContentHeight || b.Outer.Left < ContentHeight)
        {
          ap = a.Lower.MiddleRight.Move(3, 0);
          bp = b.Lower.MiddleRight.Move(3, 0);
          arcWidth = -arcWidth;
        }

        var midpoint = new Point((ap.X + bp.X) / 2 + arcWidth, (ap.Y + bp.Y) / 2);
        return ArcF.CreateThreePoint(ap, midpoint, bp);
      }

      // The end points sit at 30% along a's Lower and 70% along b's Lower, with a y parameter of
      // 1.
      var apr = a.Lower.PointAt(0.3f, 1);
      var bpr = b.Lower.PointAt(0.7f, 1);
      // The sag is a third of the horizontal distance, capped at 20. Example: X values 50 and 170
      // give 120/3 = 40, capped to 20.
      float h = Math.Min(Math.Abs(apr.X - bpr.X) / 3f, 20f);

      // A positive h moves the middle point down, since Eto's y axis grows downward.
      var middle = new PointF((apr.X + bpr.X) / 2f, (apr.Y + bpr.Y) / 2f + h);
      return ArcF.CreateThreePoint(apr, middle, bpr);
    }
  }

  /// <summary>
  /// Holds a single Color for any of the colour properties.
  /// </summary>
  internal sealed class ColourControl : GuiseControl
  {
    public ColourControl(GuiseIndex index, bool active, Color colour) : base(index, active)
    {
      Colour = colour;
    }

    public Color Colour { get; set; }

    public override void Adopt(GuiseControl source)
    {
      // Defaults.IsUnset decides whether the current colour counts as unset and may be
      // overwritten.
      if (Defaults.IsUnset(Colour))
      {
        if (source is ColourControl colSource) Colour = colSource.Colour;
      }
    }

    /// <summary>
    /// Long name keyed on the property; any property not listed here yields "????".
    /// </summary>
    public override string Info
    {
      get
      {
        switch (Index.Property)
        {
          case GuiseProp.PointColour:
            return "Point Colour";
          case GuiseProp.PlaneLineColour:
            return "Plane Grid Colour";
          case GuiseProp.PlaneXAxisColour:
            return "X-Axis Colour";
          case GuiseProp.PlaneYAxisColour:
            return "Y-Axis Colour";
          case GuiseProp.CurveColour:
            return "Curve Colour";
          case GuiseProp.IsoCurveColour:
            return "IsoCurve Colour";
          case GuiseProp.EdgeNakedColour:
            return "Naked Edge Colour";
          case GuiseProp.EdgeInnerColour:
            return "Inner Edge Colour";
          case GuiseProp.TrimNakedColour:
            return "Naked Trim Colour";
          case GuiseProp.TrimInnerColour:
            return "Inner Trim Colour";
          case GuiseProp.NonManifoldColour:
            return "Non-Manifold Edge Colour";
          case GuiseProp.PlanarNaturalColour:
            return "Flat Surface Colour";
          case GuiseProp.CurvedNaturalColour:
            return "Curved Surface Colour";
          case GuiseProp.PlanarTrimmedColour:
            return "Flat Trimmed Surface Colour";
          case GuiseProp.CurvedTrimmedColour:
            return "Curved Trimmed Surface Colour";
        }
        return "????";
      }
    }

    public override string Message
    {
      get
      {
        string sel = string.Empty;
        // sel splices " selected" into the sentence when the index describes the selected-object
        // variant of the property.
        if (Index.IsSelected) sel = " selected";

        switch (Index.Property)
        {
          case GuiseProp.PointColour:
            return "Specify the colour of" + sel + " point coordinates.";
          case GuiseProp.PlaneLineColour:
            return "Specify the colour of" + sel + " plane grid lines.";
          case GuiseProp.PlaneXAxisColour:
            return "Specify the colour of" + sel + " plane X-axes.";
          case GuiseProp.PlaneYAxisColour:
            return "Specify the colour of" + sel + " plane Y-axes.";
          case GuiseProp.CurveColour:
            return "Specify the colour of" + sel + " curve objects.";
          case GuiseProp.IsoCurveColour:
            return "Specify the colour of" + sel + " surface isocurves.";
          case GuiseProp.EdgeNakedColour:
            return "Specify the colour of" + sel + " naked surface edges.";
          case GuiseProp.EdgeInnerColour:
            return "Specify the colour of" + sel + " interior surface edges.";
          case GuiseProp.TrimNakedColour:
            return "Specify the colour of" + sel + " naked surface trims.";
          case GuiseProp.TrimInnerColour:
            return "Specify the colour of" + sel + " interior surface trims.";
          case GuiseProp.NonManifoldColour:
            return "Specify the colour of" + sel + " non-manifold edges.";
          case GuiseProp.PlanarNaturalColour:
            return "Specify the diffuse colour of" + sel + " planar untrimmed surfaces.";
          case GuiseProp.CurvedNaturalColour:
            return "Specify the diffuse colour of" + sel + " curved untrimmed surfaces.";
          case GuiseProp.PlanarTrimmedColour:
            return "Specify the diffuse colour of" + sel + " planar trimmed surfaces.";
          case GuiseProp.CurvedTrimmedColour:
            return "Specify the diffuse colour of" + sel + " curved trimmed surfaces.";
        }
        return "???? ????";
      }
    }

    /// <summary>
    /// The Eto Color is converted to Grasshopper's Colour type so it can be shown through
    /// ToNamedString.
    /// </summary>
    public override string Value => ((Grasshopper2.Types.Colour.Colour)Colour).ToNamedString();
  }

  /// <summary>
  /// Picks a point symbol by clicking or dragging across five equal icon slots in the Inner
  /// rectangle.
  /// </summary>
  internal sealed class SymbolControl : GuiseControl
  {
    /// <summary>
    /// Symbol captured by MouseDown, so that MouseCancel can revert a drag.
    /// </summary>
    Symbol _symbolOrigin;

    public SymbolControl(GuiseIndex index, bool active, Symbol symbol) : base(index, active)
    {
      Symbol = symbol;
    }

    public Symbol Symbol { get; set; }

    public override void Adopt(GuiseControl source)
    {
      if (Symbol == Symbol.Unset)
      {
        if (source is SymbolControl symSource) Symbol = symSource.Symbol;
      }
    }

    /// <summary>
    /// Splits Inner, after AdjustSides(-2,-2), into fifths: Cross (and Unset) 0-20%, Circle 20-40%,
    /// Diamond 40-60%, Square 60-80%, Plus 80-100%. Example: rr spanning x = 10..110 puts Circle at
    /// 30..50. X values are truncated to int, and any other symbol value keeps the full width.
    /// </summary>
    public RectangleF IconBox(Symbol symbol)
    {
      var (l, r) = (Inner.AdjustSides(-2, -2).Left, Inner.AdjustSides(-2, -2).Right);
      Rectangle rr = Inner.AdjustSides(-2, -2);

      switch (symbol)
      {
        case Display.Symbol.Unset:
        case Display.Symbol.Cross: r = (int)rr.PointAt(0.2f, 0).X; break;
        case Display.Symbol.Circle: l = (int)rr.PointAt(0.2f, 0).X; r = (int)rr.PointAt(0.4f, 0).X; break;
        case Display.Symbol.Diamond: l = (int)rr.PointAt(0.4f, 0).X; r = (int)rr.PointAt(0.6f, 0).X; break;
        case Display.Symbol.Square: l = (int)rr.PointAt(0.6f, 0).X; r = (int)rr.PointAt(0.8f, 0).X; break;
        case Display.Symbol.Plus: l = (int)rr.PointAt(0.8f, 0).X; break;
      }

      return RectangleF.FromSides(l, rr.Top, r, rr.Bottom);
    }

    public override string Info
    {
      get
      {
        return "Point Symbol";
      }
    }

    public override string Message
    {
      get
      {
        if (Index.IsSelected) return "Specify the symbol of selected point coordinates.";
        return "Specify the symbol of regular point coordinates.";
      }
    }

    public override string Value
    {
      get
      {
        switch (Symbol)
        {
          // Unset is shown as the cross, matching the slot IconBox gives it.
          case Display.Symbol.Unset:
          case Display.Symbol.Cross: return "X Cross";
          case Display.Symbol.Circle: return "Circle";
          case Display.Symbol.Square: return "Square";
          case Display.Symbol.Diamond: return "Diamond";
          case Display.Symbol.Plus: return "Plus";
        }
        return "????";
      }
    }

    /// <summary>
    /// After recording the origin it hit-tests at once, so a plain click selects the symbol under
    /// the mouse. It returns true only if that changed Symbol.
    /// </summary>
    public bool MouseDown(PointF mouse)
    {
      _symbolOrigin = Symbol;
      return MouseMove(mouse);
    }

    public bool MouseMove(PointF mouse)
    {
      // This deconstruction just starts value at Symbol.Unset; the discarded 0 has no use.
      var (value, _) = (Symbol.Unset, 0);

      foreach (Symbol s in new[] { Display.Symbol.Cross, Display.Symbol.Circle, Display.Symbol.Square, Display.Symbol.Diamond, Display.Symbol.Plus })
      {
        // The first slot containing the mouse wins. Because the hit test goes through IconBox, the
        // array order does not decide which area a symbol occupies.
        if (IconBox(s).Contains(mouse))
        {
          value = s;
          break;
        }
      }

      // A pointer outside every slot leaves the last picked symbol in place and reports no change.
      if (value == Symbol.Unset) return false;

      if (value != Symbol)
      {
        Symbol = value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Restores the symbol captured by MouseDown and returns true only if that altered Symbol.
    /// Without a prior MouseDown, the origin is the default Symbol value.
    /// </summary>
    public bool MouseCancel()
    {
      if (Symbol != _symbolOrigin)
      {
        Symbol = _symbolOrigin;
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Point symbol size, set by dragging horizontally; every 5 px of mouse travel changes the size
  /// by 1.
  /// </summary>
  internal sealed class PtSizeControl : GuiseControl
  {
    /// <summary>
    /// Size and pointer X captured by MouseDown. MouseMove measures from these origins, not from
    /// the previous move, so dragging back to the press point restores the original size.
    /// </summary>
    float _sizeOrigin;
    float _mouseOrigin;

    public PtSizeControl(GuiseIndex index, bool active, float size) : base(index, active)
    {
      Size = size;
      // The drag clamps to these bounds, 2 to 100.
      Minimum = 2;
      Maximum = 100;
    }

    public float Size { get; set; }

    public override void Adopt(GuiseControl source)
    {
      if (Defaults.IsUnset(Size))
      {
        if (source is PtSizeControl ptSrc) Size = ptSrc.Size;
      }
    }

    public int Minimum { get; set; }
    public int Maximum { get; set; }

    public override string Info
    {
      get
      {
        return "Point Symbol Size";
      }
    }

    public override string Message
    {
      get
      {
        if (Index.IsSelected) return "Click and Drag to set the size of selected point symbols.";
        // This string starts with a lowercase "click", unlike the selected variant.
        return "click and Drag to set the size of regular point symbols.";
      }
    }

    public override string Value
    {
      get
      {
        // The "0" format rounds the size to a whole number for display.
        return $"{Size:0} pixels across";
      }
    }

    /// <summary>
    /// Unlike SymbolControl.MouseDown, this only records the origins and changes nothing.
    /// </summary>
    public void MouseDown(PointF mouse)
    {
      _sizeOrigin = Size;
      _mouseOrigin = mouse.X;
    }

    public bool MouseMove(PointF mouse)
    {
      // Example: origin size 10 and a pointer 23 px to the right give delta = 4.6, so round(14.6)
      // = 15, which lies within 2..100.
      float delta = (mouse.X - _mouseOrigin) / 5f;
      // Math.Round uses banker's rounding here, so 12.5 becomes 12. The rounded result is clipped
      // to the Minimum..Maximum range.
      float value = (float)Math.Round(_sizeOrigin + delta).Clip(Minimum, Maximum);

      // It returns true only when the rounded, clipped size actually changed.
      if (Size != value)
      {
        Size = value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reverts to the size captured by MouseDown and reports whether anything changed.
    /// </summary>
    public bool MouseCancel()
    {
      if (Size != _sizeOrigin)
      {
        Size = _sizeOrigin;
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Stroke width for curves, edges, trims, plane lines and mesh edges, edited by dragging like
  /// PtSizeControl but within 1..40.
  /// </summary>
  internal sealed class StrokeControl : GuiseControl
  {
    /// <summary>
    /// The drag origins work as in PtSizeControl, relative to the MouseDown position.
    /// </summary>
    float _strokeOrigin;
    float _mouseOrigin;

    public StrokeControl(GuiseIndex index, bool active, float stroke) : base(index, active)
    {
      Stroke = stroke;
      Minimum = 1;
      Maximum = 40;
    }

    public float Stroke { get; set; }

    public int Minimum { get; set; }
    public int Maximum { get; set; }

    public override void Adopt(GuiseControl source)
    {
      // A width counts as unset only according to Defaults.IsUnset.
      if (Defaults.IsUnset(Stroke))
      {
        if (source is StrokeControl strSource) Stroke = strSource.Stroke;
      }
    }

    public override string Info
    {
      get
      {
        switch (Index.Property)
        {
          case GuiseProp.PlaneAxisStroke:
            return "Plane Axis Width";
          case GuiseProp.PlaneLineStroke:
            return "Plane Grid Width";
          case GuiseProp.CurveStroke:
            return "Curve Width";
          case GuiseProp.IsoCurveStroke:
            return "IsoCurve Width";
          case GuiseProp.EdgeNakedStroke:
            return "Naked Edge Width";
          case GuiseProp.EdgeInnerStroke:
            return "Inner Edge Width";
          case GuiseProp.TrimNakedStroke:
            return "Naked Trim Width";
          case GuiseProp.TrimInnerStroke:
            return "Inner Trim Width";
          case GuiseProp.NonManifoldStroke:
            return "Non-Manifold Edge Width";
          case GuiseProp.MeshWeldedStroke:
            return "Welded Mesh Edge Width";
          case GuiseProp.MeshUnweldedStroke:
            return "Unwelded Mesh Edge Width";
          case GuiseProp.MeshNakedStroke:
            return "Naked Mesh Edge Width";
          case GuiseProp.MeshNonManifoldStroke:
            return "Non-Manifold Mesh Edge Width";
        }
        return "????";
      }
    }

    public override string Message
    {
      get
      {
        string sel = string.Empty;
        if (Index.IsSelected) sel = " selected";

        switch (Index.Property)
        {
          case GuiseProp.PlaneLineStroke:
            return "Click and Drag to set the width of" + sel + " plane grid lines.";
          case GuiseProp.PlaneAxisStroke:
            return "Click and Drag to set the width of" + sel + " plane axes lines.";
          case GuiseProp.CurveStroke:
            return "Click and Drag to set the width of" + sel + " curve objects.";
          case GuiseProp.IsoCurveStroke:
            return "Click and Drag to set the width of" + sel + " surface isocurves.";
          case GuiseProp.EdgeNakedStroke:
            return "Click and Drag to set the width of" + sel + " naked surface edges.";
          case GuiseProp.EdgeInnerStroke:
            return "Click and Drag to set the width of" + sel + " interior surface edges.";
          case GuiseProp.TrimNakedStroke:
            return "Click and Drag to set the width of" + sel + " naked surface trims.";
          case GuiseProp.TrimInnerStroke:
            return "Click and Drag to set the width of" + sel + " interior surface trims.";
          case GuiseProp.NonManifoldStroke:
            return "Click and Drag to set the width of" + sel + " non-manifold edges.";
          case GuiseProp.MeshWeldedStroke:
            return "Click and Drag to set the width of" + sel + " mesh edges shared by two faces.";
          case GuiseProp.MeshUnweldedStroke:
            return "Click and Drag to set the width of" + sel + " unwelded mesh seams.";
          case GuiseProp.MeshNakedStroke:
            return "Click and Drag to set the width of" + sel + " naked mesh edges.";
          case GuiseProp.MeshNonManifoldStroke:
            return "Click and Drag to set the width of" + sel + " non-manifold mesh edges.";
        }
        return "???? ????";
      }
    }

    public override string Value
    {
      get
      {
        // Whole pixels are shown because of the "0" format.
        return $"{Stroke:0} pixels thick";
      }
    }

    public void MouseDown(PointF mouse)
    {
      _strokeOrigin = Stroke;
      _mouseOrigin = mouse.X;
    }

    public bool MouseMove(PointF mouse)
    {
      // Every 5 px of horizontal travel is one pixel of width. Example: stroke 3 dragged 12 px to
      // the left gives 3 - 2.4 = 0.6, which rounds to 1 and stays at the minimum of 1.
      float delta = (mouse.X - _mouseOrigin) / 5f;
      float value = (float)Math.Round(_strokeOrigin + delta).Clip(Minimum, Maximum);

      if (Stroke != value)
      {
        Stroke = value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reverts to the stroke captured by MouseDown; it returns true only if the value differed.
    /// </summary>
    public bool MouseCancel()
    {
      if (Stroke != _strokeOrigin)
      {
        Stroke = _strokeOrigin;
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Holds a dash pattern. It has no mouse handlers of its own, so any picking happens outside this
  /// class.
  /// </summary>
  internal sealed class DashesControl : GuiseControl
  {
    public DashesControl(GuiseIndex index, bool active, Dashes dashes) : base(index, active)
    {
      Dashes = dashes;
    }

    public Dashes Dashes { get; set; }

    public override void Adopt(GuiseControl source)
    {
      // Only Dashes.Unset is treated as empty here, rather than Defaults.IsUnset.
      if (Dashes == Dashes.Unset)
      {
        if (source is DashesControl dsSource) Dashes = dsSource.Dashes;
      }
    }

    public override string Info
    {
      get
      {
        switch (Index.Property)
        {
          case GuiseProp.CurveDashes:
            return "Curve Dash Pattern";
          case GuiseProp.IsoCurveDashes:
            return "IsoCurve Dash Pattern";
          case GuiseProp.EdgeNakedDashes:
            return "Naked Edge Dash Pattern";
          case GuiseProp.EdgeInnerDashes:
            return "Inner Edge Dash Pattern";
          case GuiseProp.TrimNakedDashes:
            return "Naked Trim Dash Pattern";
          case GuiseProp.TrimInnerDashes:
            return "Inner Trim Dash Pattern";
          case GuiseProp.NonManifoldDashes:
            return "Non-Manifold Edge Dash Pattern";
        }
        return "????";
      }
    }

    public override string Message
    {
      get
      {
        string sel = string.Empty;
        if (Index.IsSelected) sel = " selected";

        switch (Index.Property)
        {
          case GuiseProp.CurveDashes:
            return "Specify the dash pattern of" + sel + " curve objects.";
          case GuiseProp.IsoCurveDashes:
            return "Specify the dash pattern of" + sel + " surface isocurves.";
          case GuiseProp.EdgeNakedDashes:
            return "Specify the dash pattern of" + sel + " naked surface edges.";
          case GuiseProp.EdgeInnerDashes:
            return "Specify the dash pattern of" + sel + " interior surface edges.";
          case GuiseProp.TrimNakedDashes:
            return "Specify the dash pattern of" + sel + " naked surface trims.";
          case GuiseProp.TrimInnerDashes:
            return "Specify the dash pattern of" + sel + " interior surface trims.";
          case GuiseProp.NonManifoldDashes:
            return "Specify the dash pattern of" + sel + " non-manifold edges.";
        }
        return "???? ????";
      }
    }

    public override string Value
    {
      get
      {
        switch (Dashes)
        {
          // Unset displays as Solid.
          case Dashes.Unset:
          case Dashes.Solid: return "Solid";
          case Dashes.Short: return "Short dashes and gaps";
          case Dashes.Medium: return "Medium dashes and gaps";
          case Dashes.Long: return "Long dashes and gaps";
          case Dashes.Varying: return "Alternating long and short dashes";
        }
        return "????";
      }
    }
  }

  /// <summary>
  /// Surface glow percentage, edited by dragging horizontally. Its range is fixed at 0..100, since
  /// it has no Minimum or Maximum properties.
  /// </summary>
  internal sealed class LusterControl : GuiseControl
  {
    /// <summary>
    /// Origins captured by MouseDown; MouseMove measures relative to them.
    /// </summary>
    float _lusterOrigin;
    float _mouseOrigin;

    public LusterControl(GuiseIndex index, bool active, float luster) : base(index, active)
    {
      Luster = luster;
    }

    public float Luster { get; set; }

    public override void Adopt(GuiseControl source)
    {
      if (Defaults.IsUnset(Luster))
      {
        if (source is LusterControl segSource) Luster = segSource.Luster;
      }
    }

    public override string Info
    {
      get
      {
        switch (Index.Property)
        {
          case GuiseProp.PlanarNaturalLuster:
            return "Flat Surface Glow";
          case GuiseProp.CurvedNaturalLuster:
            return "Curved Surface Glow";
          case GuiseProp.PlanarTrimmedLuster:
            return "Flat Trimmed Surface Glow";
          case GuiseProp.CurvedTrimmedLuster:
            return "Curved Trimmed Surface Glow";
        }
        return "????";
      }
    }

    public override string Message
    {
      get
      {
        string sel = string.Empty;
        if (Index.IsSelected) sel = " selected";

        switch (Index.Property)
        {
          case GuiseProp.PlanarNaturalLuster:
            return "Click and Drag to set the glow of" + sel + " planar untrimmed surfaces.";
          case GuiseProp.CurvedNaturalLuster:
            return "Click and Drag to set the glow of" + sel + " curved untrimmed surfaces.";
          case GuiseProp.PlanarTrimmedLuster:
            return "Click and Drag to set the glow of" + sel + " planar trimmed surfaces.";
          case GuiseProp.CurvedTrimmedLuster:
            return "Click and Drag to set the glow of" + sel + " curved trimmed surfaces.";
        }
        return "???? ????";
      }
    }

    public override string Value
    {
      get
      {
        // The glow is shown as a rounded whole-number percentage.
        return $"{Luster:0}% glow";
      }
    }

    public void MouseDown(PointF mouse)
    {
      _lusterOrigin = Luster;
      _mouseOrigin = mouse.X;
    }

    public bool MouseMove(PointF mouse)
    {
      float delta = (mouse.X - _mouseOrigin) / 5f;
      // Example: glow 98 dragged 20 px to the right gives 98 + 4 = 102, which is clipped to 100.
      float value = (float)Math.Round(_lusterOrigin + delta).Clip(0, 100);

      if (Luster != value)
      {
        Luster = value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Restores the glow captured by MouseDown, and reports a change only when the value differed.
    /// </summary>
    public bool MouseCancel()
    {
      if (Luster != _lusterOrigin)
      {
        Luster = _lusterOrigin;
        return true;
      }

      return false;
    }
  }
}
