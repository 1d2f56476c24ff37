/*
 * Draws a stacked list of rows, one for each display property the owner has visible, with a
 * right-aligned label and a control area showing the current value. The rows are rebuilt into
 * _items on every draw, and the mouse handlers hit-test against that same array. A primary click
 * opens a colour picker on colour rows, picks one of five point styles on the symbol row, and
 * captures the mouse on numeric rows. While captured, drags change the value relative to its
 * mouse-down value, scaled by horizontal distance. Every change is written to the owner, followed
 * by a delayed expiry of the owner in its document's solution and a layout invalidation, while the
 * context menu toggles which properties are visible.
 */
namespace MetaComponents.Create;

using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Eto.Forms;
using Eto.Drawing;
using Rhino.Display;

/// <summary>An attributes object that shows a control for the owner</summary> 
public sealed class DisplayMetaAttributes : UserInputAttributes<DisplayMetaObject>
{
  /// <summary>Must be public for serialisation</summary>
  public DisplayMetaAttributes(DisplayMetaObject owner) : base(owner, 1)
    => this.VerticalUnits = Math.Max(1, owner.VisibleCount);

  /// <summary>Yes, but...</summary>
  public override bool AllowVerticalResize => false;

  /// <summary>
  /// Rows built by the most recent LayoutItemBoxes call, in the order of the owner's visible
  /// properties; _prop stores an index into this array between mouse-down and drag.
  /// </summary>
  private ListItem[] _items;

  /// <summary>Show context menu</summary> 
  protected override void ShowUi()
  {
    // The menu is rebuilt each time it opens, so every check mark reflects the owner's visibility
    // state at that moment.
    var menu = new ContextMenu();
    menu.Items.AddLabel("Basic");
    Add(DisplayProperty.Colour);
    Add(DisplayProperty.Symbol);
    Add(DisplayProperty.Angle);
    Add(DisplayProperty.Size);
    Add(DisplayProperty.Stroke);
    Add(DisplayProperty.Dashes);    
    menu.Items.AddSeparator();
    menu.Items.AddLabel("Surfaces");
    Add(DisplayProperty.Diffuse);
    Add(DisplayProperty.Glow);

    menu.Show();

    // Each check item toggles one property and resizes the object to one vertical unit per visible
    // row, with a floor of 1 so hiding every property still leaves one unit; hiding one of five
    // visible properties gives 4 units.
    void Add(DisplayProperty prop)
    {
      var propName = prop.ToString();
      var propInfo = $"Toggle the {propName} property.";
      
      menu.Items.Add(Cmd.CreateCheck(propName, propInfo, this.Owner.IsVisible(prop), (_, _) =>
      {
        this.Owner.ToggleVisibility(prop);
        this.VerticalUnits = Math.Max(1, this.Owner.VisibleCount);
      }));
    }
  }

  /// <summary>Mouse down event occured, so show selected state</summary>
  protected override Response HostMouseDown(ResponseMouseArgs e)
  {
    // Only the primary button starts an edit; any other button falls through to Ignored.
    if (e.Buttons == MouseButtons.Primary)
    {
      if (this.HostingBounds.Contains(e.ContentLocation))
      {
        // The first row whose control area holds the point wins; clicks on a label area match no
        // control bounds and end up Ignored.
        for (int iList = 0; iList < _items.Length; iList++)
        {
          if (_items[iList].ControlBounds.Contains(e.ContentLocation))
          {
            switch (_items[iList].Property)
            {
              case DisplayProperty.Colour:
                // The picker callback writes the chosen colour back, expires the owner so the
                // solution recomputes, and invalidates layout so the swatch repaints.
                ColourPickerControl.Show(
                  this.Owner.MetaColour,
                  PickerLayout.Default,
                  null,
                  null,
                  (picker) =>
                  {
                    this.Owner.MetaColour = picker.CurrentColour;
                    this.Owner.Document?.Solution.DelayedExpire(this.Owner);
                    this.InvalidateLayout();
                  });
                return Response.Handled;
              case DisplayProperty.Diffuse:
                ColourPickerControl.Show(
                  this.Owner.MetaDiffuse,
                  PickerLayout.Default,
                  null,
                  null,
                  (picker) =>
                  {
                    this.Owner.MetaDiffuse = picker.CurrentColour;
                    this.Owner.Document?.Solution.DelayedExpire(this.Owner);
                    this.InvalidateLayout();
                  });
                return Response.Handled;
              case DisplayProperty.Symbol:
                // The symbol row is split into five equal boxes whose index maps to SymbolStyles;
                // the integer value of the matching PointStyle is what the owner stores.
                var symbolBoxes = _items[iList].SymbolBoxes();
                for (int iSymbol = 0; iSymbol < symbolBoxes.Length; iSymbol++)
                {
                  if (symbolBoxes[iSymbol].Contains(e.ContentLocation))
                  {
                    var symbolId = (int)ListItem.SymbolStyles[iSymbol];
                    if (this.Owner.MetaSymbol != symbolId)
                    {
                      this.Owner.MetaSymbol = symbolId;
                      this.Owner.Document?.Solution.DelayedExpire(this.Owner);
                      this.InvalidateLayout();
                    }
                    return Response.Handled;
                  }
                }
                // A click in the symbol row that lands in none of the five boxes is still
                // consumed.
                return Response.Handled;
              case DisplayProperty.Angle:
                _prop = iList;
                _down = e.ContentLocation;
                _stateDown = this.Owner.MetaAngle.Degrees;
                // Capture keeps receiving drag events for this row; the start value is captured
                // so the drag is relative to it.
                return Response.Capture;
              // Size, Glow, Dashes and Stroke follow the Angle pattern; _stateDown holds the raw
              // value, and HostMouseDrag applies each property's own scale, range and rounding.
              case DisplayProperty.Size:
                _prop = iList;
                _down = e.ContentLocation;
                _stateDown = this.Owner.MetaSize;
                return Response.Capture;
              case DisplayProperty.Glow:
                _prop = iList;
                _down = e.ContentLocation;
                _stateDown = this.Owner.MetaGlow;
                return Response.Capture;
              case DisplayProperty.Dashes:
                _prop = iList;
                _down = e.ContentLocation;
                _stateDown = this.Owner.MetaDashes;
                return Response.Capture;
              case DisplayProperty.Stroke:
                _prop = iList;
                _down = e.ContentLocation;
                _stateDown = this.Owner.MetaStroke;
                return Response.Capture;
            }
          }
        }
      }
    }
    // Reached for non-primary buttons, points outside the hosted bounds, and points on no row's
    // control area.
    return Response.Ignored;
  }

  /// <summary>
  /// Drag state set in HostMouseDown and read in HostMouseDrag; _prop starts at -1, which the drag
  /// handler treats as no captured row.
  /// </summary>
  private PointF _down;
  private double _stateDown;
  private int _prop = -1;

  /// <summary>Mouse drag event occured, so update the dragged property</summary>
  protected override Response HostMouseDrag(ResponseMouseArgs e)
  {
    // The range check matters because _items is rebuilt on every draw, so a stored index may
    // exceed a newer, shorter array.
    if (_prop >= 0 &&  _prop < _items.Length)
    {
      var item = _items[_prop];
      // Only horizontal displacement counts, always measured from the mouse-down point, so each
      // value is recomputed from its start value rather than accumulated.
      var dx = e.ContentLocation.X - _down.X;
      switch (item.Property)
      {
        case DisplayProperty.Angle:
          // 0.2 degrees per pixel, rounded to whole degrees and wrapped into -360..360; starting
          // at 30 and dragging 100 px right gives 50.
          var newAngleDeg = Maths.Wrap(Math.Round(_stateDown + 0.2 * dx, 0), -360.0, 360.0);
          // The value is written and the solution expired only when the rounded value actually
          // changes, not on every pixel of movement.
          if (this.Owner.MetaAngle.Degrees != newAngleDeg)
          {
            this.Owner.MetaAngle = Angle.FromDegrees(newAngleDeg);
            this.Owner.Document?.Solution.DelayedExpire(this.Owner);
            this.InvalidateLayout();
          }
          break;
        case DisplayProperty.Size:
          // 0.05 per pixel, clipped to 0..1000, one decimal; starting at 2.0 and dragging 30 px
          // right gives 3.5.
          var newSize = Math.Round((_stateDown + 0.05 * dx).Clip(0, 1000.0), 1);
          if (this.Owner.MetaSize != newSize)
          {
            this.Owner.MetaSize = newSize;
            this.Owner.Document?.Solution.DelayedExpire(this.Owner);
            this.InvalidateLayout();
          }
          break;
        case DisplayProperty.Glow:
          // 0.005 per pixel, clipped to 0..1, two decimals; starting at 0.5 and dragging 40 px
          // left gives 0.3.
          var newGlow = Math.Round((_stateDown + 0.005 * dx).Clip(0, 1.0), 2);
          if (this.Owner.MetaGlow != newGlow)
          {
            this.Owner.MetaGlow = newGlow;
            this.Owner.Document?.Solution.DelayedExpire(this.Owner);
            this.InvalidateLayout();
          }
          break;
        case DisplayProperty.Stroke:
          // Same scale as size, but clipped to 0.1..100 so the stroke never reaches zero.
          var newStroke = Math.Round((_stateDown + 0.05 * dx).Clip(0.1, 100.0), 1);
          if (this.Owner.MetaStroke != newStroke)
          {
            this.Owner.MetaStroke = newStroke;
            this.Owner.Document?.Solution.DelayedExpire(this.Owner);
            this.InvalidateLayout();
          }
          break;
        case DisplayProperty.Dashes:
          // Dashes use the same scale, limits and rounding as Stroke.
          var newDashes = Math.Round((_stateDown + 0.05 * dx).Clip(0.1, 100.0), 1);
          if (this.Owner.MetaDashes != newDashes)
          {
            this.Owner.MetaDashes = newDashes;
            this.Owner.Document?.Solution.DelayedExpire(this.Owner);
            this.InvalidateLayout();
          }
          break;
      }
      // Any captured row consumes the drag, even when rounding left the value unchanged.
      return Response.Handled;
    }
    return Response.Ignored;
  }

  /// <summary>Mouse up event occured, so possibly update the object</summary>
  protected override Response HostMouseUp(ResponseMouseArgs e)
  {
    // Releasing the primary button ends capture; nothing needs committing here because the drag
    // handler already wrote each value.
    if (e.Buttons == MouseButtons.Primary)
      return Response.Release;
    return Response.Ignored;
  }

  /// <summary>Mouse single click event occured, so possibly update the object</summary>
  protected override Response HostMouseSingleClick(ResponseMouseArgs e)
  {
    return base.HostMouseSingleClick(e);
  }

  #region UI

  /// <summary>
  /// The label column is as wide as the widest visible property name in the given font; rows are 20
  /// px tall and stacked from the top, so three visible properties occupy top, top+20 and top+40.
  /// </summary>
  private void LayoutItemBoxes(RectangleF bounds, Font font)
  {
    var properties = new List<DisplayProperty>();
    float labelWidth = 0f;
    foreach (var prop in this.Owner.VisibleProperties)
    {
      properties.Add(prop);
      labelWidth = Math.Max(labelWidth, font.MeasureString(prop.ToString()).Width);
    }

    var items = new ListItem[properties.Count];
    var left = bounds.Left;
    var top = bounds.Top;
    for (int i = 0; i < items.Length; i++)
    {
      var box = new RectangleF(left, top, bounds.Width, 20f);
      // Rounding the measured width up keeps the label column from being narrower than its widest
      // text.
      items[i] = new ListItem(properties[i], box, (int)Math.Ceiling(labelWidth));
      top = box.Bottom;
    }
    _items = items;
  }

  /// <summary>Draw the hosted control</summary>
  protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
  {
    // Layout is recomputed on every paint, so hit-testing always uses the geometry that was last
    // drawn.
    var font = StandardFonts.Mono();
    this.LayoutItemBoxes(bounds, font);
    // With no visible properties nothing is drawn, which also keeps the _items[0] access below in
    // range.
    if (_items.IsNullOrEmpty())
      return;

    var shade = skin.Shades[this.Owner];

    var font2 = StandardFonts.Sans(style: FontStyle.Bold);


    for (int i = 0; i < _items.Length; i++)
    {
      var item = _items[i];
      // A faint separator at 20% alpha goes above every row except the first.
      if (i > 0)
        context.Graphics.DrawLine(shade.Text.WithA(0.2f), item.Bounds.TopLeft, item.Bounds.TopRight);
      context.Graphics.DrawTextInFrame(font, shade.Text, item.LabelText, item.LabelBounds, TextAlignment.Right);
      switch (item.Property)
      {
        case DisplayProperty.Colour:
          DrawColour(context, item, font2);
          break;
        case DisplayProperty.Stroke:
          DrawStroke(context, item, font2, shade);
          break;
        case DisplayProperty.Dashes:
          DrawDashes(context, item, font2, shade);
          break;
        case DisplayProperty.Symbol:
          DrawSymbol(context, item, font2, shade);
          break;
        case DisplayProperty.Angle:
          DrawAngle(context, item, font2, shade);
          break;
        case DisplayProperty.Size:
          DrawSize(context, item, font2, shade);
          break;
        case DisplayProperty.Diffuse:
          DrawDiffuse(context, item, font2);
          break;
        case DisplayProperty.Glow:
          DrawGlow(context, item, font2);
          break;
      }
    }
    // All rows share one label width, so the first row's label edge locates the divider line and
    // the shadow for the whole label column.
    var rightEdge = _items[0].LabelBounds.Right + 2f;
    var bounds3 = RectangleF.FromSides(bounds.Left, bounds.Top, rightEdge, bounds.Bottom);
    context.Graphics.DrawInsideShadow(bounds3, ShadowEdge.Right, ShadowSize.Narrow);
    context.Graphics.DrawLine(shade.Text, 1f, new LineF(rightEdge, bounds.Top, rightEdge, bounds.Bottom));
  }

  private void DrawColour(Context context, ListItem item, Font font)
  {
    var c = this.Owner.MetaColour.ToEto();
    // The text colour is a contrast of the swatch, so the named colour stays readable on both
    // light and dark fills.
    var c2 = c.Contrast(0.8f);
    var bounds = item.ControlBounds;
    context.Graphics.FillRectangle(c, bounds);
    context.Graphics.DrawTextInFrame(font, c2, this.Owner.MetaColour.ToNamedString(), bounds, TextAlignment.Center);
  }

  private void DrawStroke(Context context, ListItem item, Font font, Grasshopper2.UI.Skinning.Shade shade)
  {
    var s = $"{this.Owner.MetaStroke:0.0} pix";
    context.Graphics.DrawCenteredText(item.ControlBounds.Center, font, shade.Text, s);
  }

  private void DrawDashes(Context context, ListItem item, Font font, Grasshopper2.UI.Skinning.Shade shade)
  {
    var s = $"{this.Owner.MetaDashes:0.0} pix";
    context.Graphics.DrawCenteredText(item.ControlBounds.Center, font, shade.Text, s);
  }

  private void DrawSymbol(Context context, ListItem item, Font font, Grasshopper2.UI.Skinning.Shade shade)
  {
    var symbolBoxes = item.SymbolBoxes();
    for (int iSymbol = 0; iSymbol < symbolBoxes.Length; iSymbol++)
    {
      var c = shade.Apex;
      var c2 = shade.Text;
      // Symbols other than the current one are faded halfway toward the apex shade; the selected
      // one keeps the full text colour.
      if (this.Owner.MetaSymbol != (int)DisplayMetaAttributes.ListItem.SymbolStyles[iSymbol])
        c2 = c2.MoveTo(c, 0.5f);
      var box = symbolBoxes[iSymbol].ToInnerSquare();
      IDisposable tran = null;
      // When Angle is visible, each symbol preview is rotated by the negated angle about its own
      // centre; the transform is saved and disposed per symbol so rotations don't stack, and tran
      // stays null when Angle is hidden.
      if (this.Owner.IsVisible(DisplayProperty.Angle))
      {
        tran = context.Graphics.SaveTransformState();
        var ang = -this.Owner.MetaAngle.Degrees;
        if (ang != 0)
        {
          var m = Matrix.FromRotationAt((float)ang, box.Center);
          context.Graphics.MultiplyTransform(m);
        }
      }
      // Case numbers are positions in SymbolStyles, so these drawings must stay in the same order
      // as that array.
      switch (iSymbol)
      {
        case 0:
          context.Graphics.DrawLine(c2, 4f, new LineF(
            box.PointAt(0.35f, 0.35f),
            box.PointAt(0.65f, 0.65f)));
          context.Graphics.DrawLine(c2, 4f, new LineF(
            box.PointAt(0.35f, 0.65f),
            box.PointAt(0.65f, 0.35f)));
          break;
        case 1:
          context.Graphics.FillCircle(c2, new CircleF(box.Center, box.Width / 4f));
          break;
        case 2:
          context.Graphics.FillRectangle(c2, box.AdjustSides(-5f));
          break;
        case 3:
          context.Graphics.FillPolygon(c2, new[] { box.PointAt(0.5f, 0.2f), box.PointAt(0.8f, 0.7f), box.PointAt(0.2f, 0.7f) });
          break;
        case 4:
          context.Graphics.FillPolygon(c2, new[] { box.PointAt(0.3f, 0.8f), box.PointAt(0.3f, 0.6f), box.PointAt(0.7f, 0.2f), box.PointAt(0.9f, 0.4f), box.PointAt(0.5f, 0.8f) });
          break;
      }
      tran?.Dispose();
    }
  }

  private void DrawAngle(Context context, ListItem item, Font font, Grasshopper2.UI.Skinning.Shade shade)
  {
    // The angle is shown in whole degrees, matching the rounding applied while dragging.
    var s = $"{this.Owner.MetaAngle.Degrees:0}°";
    context.Graphics.DrawCenteredText(item.ControlBounds.Center, font, shade.Text, s);
  }

  private void DrawSize(Context context, ListItem item, Font font, Grasshopper2.UI.Skinning.Shade shade)
  {
    var s = $"{this.Owner.MetaSize:0.0} pix";
    context.Graphics.DrawCenteredText(item.ControlBounds.Center, font, shade.Text, s);
  }

  private void DrawDiffuse(Context context, ListItem item, Font font)
  {
    var c = this.Owner.MetaDiffuse.ToEto();
    var c2 = c.Contrast(0.8f);
    var bounds = item.ControlBounds;
    context.Graphics.FillRectangle(c, bounds);
    context.Graphics.DrawTextInFrame(font, c2, this.Owner.MetaDiffuse.ToNamedString(), bounds, TextAlignment.Center);
  }

  /// <summary>
  /// Grips run from 0 to 2, and RampFloatMap looks up glow times a tripled intensity, so positions
  /// above 1 reach the red and yellow grips.
  /// </summary>
  private static readonly Gradient _glowGradient = new GripGradient(Progression.Smooth, Space3.Hsl, new GradientGrip(0.0, OpenColor.Gray9), new GradientGrip(1.0, OpenColor.Red8), new GradientGrip(1.5, OpenColor.Yellow5), new GradientGrip(2.0, OpenColor.Yellow0));
  /// <summary>
  /// Cached glow preview and the percentage text it was built for; the bitmap is rebuilt only when
  /// that text changes.
  /// </summary>
  private Bitmap _glow;
  private string _glowText;
  private void DrawGlow(Context context, ListItem item, Font font)
  {
    var base0 = OpenColor.Gray9;
    var base1 = OpenColor.Gray2;

    context.Graphics.FillRectangle(base0, item.ControlBounds);

    // Truncated to a whole percentage, so a glow of 0.25 shows "25%".
    var text = $"{(int)(Owner.MetaGlow * 100):0}%";
    if (!string.Equals(text, _glowText))
    {
      _glow?.Dispose();
      _glow = null;
    }
    // At zero glow no bitmap is built; the row shows only the dark background and the text.
    if (this.Owner.MetaGlow > 0.0 && _glow is null)
    {
      // An 80×20 preview with a white circle centred at (10,10) whose radius grows with glow: 0.5
      // gives 15 px before blurring.
      _glow = new Bitmap(80, 20, PixelFormat.Format32bppRgba);
      _glowText = text;
      using (var lg = new Graphics(_glow))
      {
        lg.Clear(Colors.Black);
        lg.FillCircle(Colors.White, new CircleF(10, 10, (float)this.Owner.MetaGlow * 30));
      }
      using (var temp = _glow.Lock())
      {
        // The image is white on black, so the green channel alone serves as the intensity map that
        // is then blurred and coloured through the gradient.
        var doubles = CreateFloatMap(temp, _glow.Width, _glow.Height);
        // The blur radius also scales with glow: 0.5 gives 12.5.
        BlurFloatMap(doubles, (double)this.Owner.MetaGlow * 25);
        RampFloatMap(doubles, temp, this.Owner.MetaGlow);
      }
    }
    if (_glow is not null)
    {
      // Clipping is applied only when the control area is narrower than the 80 px bitmap, and is
      // reset straight after drawing.
      if (item.ControlBounds.Width < _glow.Width)
        context.Graphics.SetClip(item.ControlBounds);
      context.Graphics.DrawImage(_glow, new RectangleF(item.ControlBounds.Left, item.ControlBounds.Top, _glow.Width, _glow.Height));
      if (item.ControlBounds.Width < _glow.Width)
        context.Graphics.ResetClip();
    }    
    // The label brightens from Gray2 toward Gray0 as glow rises toward 1.
    var c2 = base1.MoveTo(OpenColor.Gray0, (float)this.Owner.MetaGlow);
    context.Graphics.DrawCenteredText(item.ControlBounds.Center, font, c2, text);
  }

  private static double[,] CreateFloatMap(BitmapData data, int width, int height)
  {
    // The map is indexed [x, y], unlike row-major image order.
    double[,] map = new double[width, height];
    for (int x = 0; x < width; x++)
    {
      for (int y = 0; y < height; y++)
      {
        var c = data.GetPixel(x, y);
        map[x, y] = c.G;
      }
    }
    return map;
  }

  /// <summary>
  /// A separable blur: a horizontal pass writes into temp, then a vertical pass writes back into
  /// input; weights are renormalised over in-range taps so edge pixels are not darkened.
  /// </summary>
  private static void BlurFloatMap(double[,] input, double radius)
  {
    int width = input.GetLength(0);
    int height = input.GetLength(1);
    double[] kernel = CreateBlurKernel(radius);
    int kernelSize = kernel.Length;
    // The kernel length is always odd (2·size+1), so kernelRadius is the index of the centre tap.
    int kernelRadius = kernelSize / 2;

    double[,] temp = new double[width, height];

    // Horizontal pass
    for (int y = 0; y < height; y++)
    {
      for (int x = 0; x < width; x++)
      {
        double sum = 0, weightSum = 0;
        for (int k = 0; k < kernelSize; k++)
        {
          int ix = x + k - kernelRadius;
          if (ix >= 0 && ix < width)
          {
            sum += input[ix, y] * kernel[k];
            weightSum += kernel[k];
          }
        }
        temp[x, y] = weightSum > 0 ? sum / weightSum : 0;
      }
    }

    // Vertical pass
    for (int y = 0; y < height; y++)
    {
      for (int x = 0; x < width; x++)
      {
        double sum = 0, weightSum = 0;
        for (int k = 0; k < kernelSize; k++)
        {
          int iy = y + k - kernelRadius;
          if (iy >= 0 && iy < height)
          {
            sum += temp[x, iy] * kernel[k];
            weightSum += kernel[k];
          }
        }
        input[x, y] = weightSum > 0 ? sum / weightSum : 0;
      }
    }
  }

  // Generates a normalized Gaussian kernel
  private static double[] CreateBlurKernel(double radius)
  {
    // For radius 12.5, size is 13, which gives 27 taps and a sigma of about 4.17.
    int size = (int)Math.Ceiling(radius); // Slightly over-cover the radius
    double[] kernel = new double[2 * size + 1];
    double sigma = radius / 3.0; // Standard spread for Gaussian
    double twoSigmaSq = 2 * sigma * sigma;
    double sum = 0;

    for (int i = 0; i < kernel.Length; i++)
    {
      int x = i - size;
      // Each tap is a Gaussian weight at integer offset x from the centre.
      kernel[i] = Math.Exp(-(x * x) / twoSigmaSq);
      sum += kernel[i];
    }

    // Dividing by the total makes the weights sum to 1.
    for (int i = 0; i < kernel.Length; i++)
      kernel[i] /= sum; // Normalize

    return kernel;
  }

  private static void RampFloatMap(double[,] map, BitmapData data, double glow)
  {
    // GetUpperBound returns the last index rather than the length, which is why both loops use <=.
    int width = map.GetUpperBound(0);
    for (int height = map.GetUpperBound(1), y = 0; y <= height; ++y)
    {
      for (int x = 0; x <= width; ++x)
      {
        // The intensity is tripled before being scaled by glow to pick a gradient position.
        double scaledIntensity = Math.Pow(3.0 * map[x, y], 1);
        var colour = _glowGradient.ColourAt(glow * scaledIntensity);
        data.SetPixel(x, y, colour);
      }
    }
  }

  #endregion

  /// <summary>
  /// Geometry of one row: the whole row, its label frame and its control frame, plus the property
  /// it edits.
  /// </summary>
  private readonly struct ListItem
  {
    public readonly string LabelText;
    public readonly RectangleF Bounds;
    public readonly RectangleF LabelBounds;
    public readonly RectangleF ControlBounds;

    /// <summary>
    /// Order fixes the mapping from symbol box index to PointStyle, used by both the click handler
    /// and DrawSymbol.
    /// </summary>
    public static readonly Rhino.Display.PointStyle[] SymbolStyles = new Rhino.Display.PointStyle[] {
          PointStyle.X,
          PointStyle.Circle,
          PointStyle.Square,
          PointStyle.Triangle,
          PointStyle.AsteriskPoint
        };

    public readonly DisplayProperty Property;

    public ListItem(DisplayProperty property, RectangleF bounds, int labelWidth)
    {
      this.Property = property;
      this.LabelText = property.ToString();
      // The row is split at labelWidth + 6 px from its left edge; with a label width of 50 and a
      // left edge of 0, the label frame ends and the control starts at 56.
      bounds.SplitHorizontal(bounds.Left + labelWidth + 6f, out LabelBounds, out ControlBounds);
      // The label frame is narrowed horizontally by 2 px on its sides while keeping its full
      // height.
      LabelBounds = LabelBounds.AdjustSides(-2f, 0);
      this.Bounds = bounds;
    }

    /// <summary>
    /// Five equal-width boxes, each a fifth of the control area, spanning its full height; they are
    /// recomputed on each call from ControlBounds.
    /// </summary>
    public RectangleF[] SymbolBoxes() => new RectangleF[]{
      ControlBounds.RectangleAt(0.0f, 0.2f, 0f, 1f), ControlBounds.RectangleAt(0.2f, 0.4f, 0f, 1f),
      ControlBounds.RectangleAt(0.4f, 0.6f, 0f, 1f), ControlBounds.RectangleAt(0.6f, 0.8f, 0f, 1f),
      ControlBounds.RectangleAt(0.8f, 1f, 0f, 1f) };

  }
}
