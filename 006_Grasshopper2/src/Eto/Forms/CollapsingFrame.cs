/*
 * A framed panel that stacks child controls vertically and can fold to a label-height strip.
 * Double-clicking the centred label toggles between the collapsed and expanded states. Height is
 * recomputed whenever controls are added, replaced or resized, using the current fold state.
 * Painting draws a rounded box, or a top line, with a gap left for the label text, depending on
 * the styling flags.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Forms
{
  /// <summary>
  /// A drawable frame whose own Height is driven by its fold state and the preferred height of its
  /// vertical stack.
  /// </summary>
  public class CollapsingFrame : Drawable
  {
    /// <summary>
    ///   The radius of every corner on this frame.
    /// </summary>
    public const int Radius = 3;

    public const int HalfLabel = 6;

    public const int FullLabel = 12;


    private readonly StackLayout _layout;

    /// <summary>
    /// Shared by every instance once computed, so the size is fixed after the first use.
    /// </summary>
    private static Font _font;

    public CollapsingFrame(
      string label,
      bool collapsed,
      params Control[] controls
    )
    {
      if (string.IsNullOrWhiteSpace(label)) { label = "(---)"; }
      else { label = label.Trim(); }


      // Leaves 18 pixels on top for the label strip, 6 on each side and 3 at the bottom.
      Padding = new Padding(HalfLabel, FullLabel + HalfLabel, HalfLabel, 3);

      LabelText = label;
      LabelWidth = Font.MeasureString(label).Width + HalfLabel;

      _layout = new StackLayout
      {
        Spacing = 2,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };

      Styling = FrameStyling.Default;

      Content = _layout;

      if (controls != null) { AddControls(controls); }

      // Folding reads as Collapsed, the enum's first value, until it is assigned here, so the
      // adjustment that follows is the one that applies the requested state.
      Folding = collapsed ? FrameFolding.Collapsed : FrameFolding.Expanded;
      AdjustControlHeightBasedOnFoldStateAndContents();
    }

    private static Font Font
    {
      get
      {
        if (_font is not null) { return _font; }

        var days = (int) Settings.UserDays;

        Font value;
        
        // Blends linearly between the normal and small sizes over days 5 to 15. For example, 10
        // days gives fade 0.5, which is the midpoint of the two sizes.
        if (days <= 5) { value = StandardFonts.Sans(FontSize.Normal); }
        else if (days >= 15) { value = StandardFonts.Sans(FontSize.Small); }
        else
        {
          float fade = (days - 5f) / 10f;

          var old = StandardFonts.Sans(FontSize.Normal);
          var @new = StandardFonts.Sans(FontSize.Small);
          value = old.Resize(((1f - fade) * old.Size) + ((0f + fade) * @new.Size));
        }

        return _font = value;
      }
    }


    public string LabelText { get; }

    private float LabelWidth { get; }

    /// <summary>
    /// A strip 12 pixels tall, centred horizontally. For example, Width 200 and LabelWidth 60 give
    /// x = 70.
    /// </summary>
    private RectangleF LabelBounds => new(0.5f * Width - 0.5f * LabelWidth, 0, LabelWidth, FullLabel);

    public int CollapsedHeight => FullLabel;

    /// <summary>
    /// Adds the padding's top and bottom (18 + 3 = 21) to the stack's preferred height.
    /// </summary>
    public int ExpandedHeight => Padding.Vertical + StackHeight;

    private int StackHeight => (int) _layout.GetPreferredSize().Height;

    public FrameFolding Folding { get; private set; }

    public FrameStyling Styling { get; set; }

    public IEnumerable<Control> FrameControls => _layout.Controls;

    /// <summary>
    /// Null entries are skipped. Each added control's SizeChanged event is hooked so the frame
    /// resizes when a child resizes. Height is recomputed even when nothing is added.
    /// </summary>
    public void AddControls(params Control[] controls)
    {
      if (!controls.IsNullOrEmpty())
      {
        foreach (var c in controls)
        {
          if (c is null) { continue; }

          _layout.Items.Add(c);
          c.SizeChanged += ControlSizeChangedHandler;
        }
      }

      AdjustControlHeightBasedOnFoldStateAndContents();
    }

    public void ReplaceControls(params Control[] controls)
    {
      // Handlers are unhooked before removal, so removed controls stop resizing this frame.
      foreach (var c in _layout.Items.ToArrayUnsafe())
      {
        c.Control.SizeChanged -= ControlSizeChangedHandler;
      }

      _layout.RemoveAll();

      AddControls(controls);
    }

    private void ControlSizeChangedHandler(object sender, EventArgs e)
    {
      AdjustControlHeightBasedOnFoldStateAndContents();
    }

    private void AdjustControlHeightBasedOnFoldStateAndContents()
    {
      switch (Folding)
      {
        case FrameFolding.Collapsed: Height = CollapsedHeight; break;
        case FrameFolding.Expanded: Height = ExpandedHeight; break;
      }
    }

    public void Collapse()
    {
      // Height is assigned only when it differs, while Folding is always updated.
      var toCollapse = Height != CollapsedHeight;

      if (toCollapse is false) { Folding = FrameFolding.Collapsed; }
      else
      {
        Folding = FrameFolding.Collapsed;
        Height = CollapsedHeight;
      }
    }

    public void Expand()
    {
      // Computed once, because ExpandedHeight asks the layout for its preferred size.
      var expanded = ExpandedHeight;

      var toExpand = Height != expanded;

      if (toExpand is false) { Folding = FrameFolding.Expanded; }
      else
      {
        Folding = FrameFolding.Expanded;

        Height = expanded;
      }
    }


    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      // Double-clicks outside the label strip go to the base handling.
      if (LabelBounds.Contains(e.Location, 0f))
      {
        e.Handled = true;

        switch (Folding)
        {
          case FrameFolding.Collapsed: Expand(); break;
          case FrameFolding.Expanded: Collapse(); break;
          default: throw new ArgumentOutOfRangeException();
        }
      }
      else { base.OnMouseDoubleClick(e); }
    }


    protected override void OnPaint(PaintEventArgs e)
    {
      var box = new RectangleF(0, 0, Width, Height).AdjustSides(-1, -HalfLabel - 1, -2, -2);

      float factor = box.Height * 0.1f;
      // When the box is under 10 pixels tall, as in the collapsed state, it is raised by up to 2
      // pixels. For example, factor 0.5 gives per ≈ 0.917 and a shift of ≈ 1.83.
      if (factor < 1)
      {
        var per = (float) Math.Pow((1f - factor).Clip(0f, 1f), 0.125f);

        if (per > 0.001) { box.Y -= 2f * per.Clip(0, 2); }
      }

      var lineColour = SystemColors.ControlText.WithA(0.4f);
      var textColour = SystemColors.ControlText.WithA(0.7f);
      var label = LabelBounds;


      if (Styling.HasFlag(FrameStyling.Box))
      {
        using (var rounded = box.ToRoundedRectangle(Radius)) { e.Graphics.DrawPath(lineColour, rounded); }

        if (Styling.HasFlag(FrameStyling.Label))
        {
          // Overdraws the box's top edge with a 3-pixel line in the background colour, as wide as
          // the label, so the text sits in a gap.
          using var transparency = new Pen(BackgroundColor, 3f);
          e.Graphics.DrawLine(
            transparency,
            box.MiddleTop.Move(-label.Width / 2f, 0),
            box.MiddleTop.Move(label.Width / 2f, 0)
          );
        }
      }
      else if (Styling.HasFlag(FrameStyling.Line))
      {
        if (Styling.HasFlag(FrameStyling.Label))
        {
          // Two segments stop short of the label's width on either side, leaving a gap for the
          // text.
          e.Graphics.DrawLine(lineColour, box.TopLeft.Move(HalfLabel, 0), box.MiddleTop.Move(-label.Width / 2f, 0));
          e.Graphics.DrawLine(lineColour, box.TopRight.Move(-HalfLabel, 0), box.MiddleTop.Move(label.Width / 2f, 0));
        }
        else { e.Graphics.DrawLine(lineColour, box.TopLeft.Move(HalfLabel, 0), box.TopRight.Move(-HalfLabel, 0)); }
      }

      if (Styling.HasFlag(FrameStyling.Label))
      {
        e.Graphics.DrawCenteredText(new PointF(Width * 0.5f, HalfLabel), Font, textColour, LabelText);
      }
    }
  }

  public enum FrameFolding
  {
    Collapsed,
    Expanded
  }
}
