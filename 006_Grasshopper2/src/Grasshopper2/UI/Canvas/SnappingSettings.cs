/*
 * Holds an immutable bundle of canvas snapping options and builds the Eto UI that edits them. The
 * options are which alignment and spacing rules are on, the gap sizes, the snap radii, and whether
 * and in which colour feedback is drawn. Current loads its values lazily from the CanvasSnapping
 * settings file, using Default for any missing key, and its setter writes every value back and
 * saves. Edits never mutate an instance: the constructor and the With/Without methods each return
 * a new one. SettingsControl links check boxes, sliders and a colour label so that any change
 * builds a fresh instance and hands it to the caller's callback, while a focused gap slider
 * previews that gap around objects on the editor canvas.
 */
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Slider;
using System;
using ec = Eto.Drawing;
using ef = Eto.Forms;

namespace Grasshopper2.UI.Canvas
{
  public sealed class SnappingSettings
  {
    /// <summary>
    /// Cached instance; stays null until Current is first read or assigned.
    /// </summary>
    static SnappingSettings _current;

    /// <summary>
    /// Builds a new instance on every access, so callers can compare against or reuse it freely.
    /// </summary>
    public static SnappingSettings Default =>
      /*  Settings measured in Pixels. */
      new SnappingSettings(
        rules: SnappingRule.Default,
        verticalGap: 10,
        horizontalGap: 100,
        edgeRadius: 5,
        wireRadius: 5,
        feedback: true,
        colour: OpenColor.Pink8
      );

    public static SnappingSettings Current
    {
      get
      {
        // Storage keys come from nameof of the properties, so renaming a property changes its key
        // and loses previously saved values. Rules is stored as its int value.
        if (_current == null)
        {
          var s = SettingsFile.InDefaultFolder(@"CanvasSnapping");
          var d = Default;
          return _current = new SnappingSettings(
            (SnappingRule)s.Get(nameof(Rules), (int)d.Rules),
            s.Get(nameof(VerticalGapSize), d.VerticalGapSize),
            s.Get(nameof(HorizontalGapSize), d.HorizontalGapSize),
            s.Get(nameof(EdgeRadius), d.EdgeRadius),
            s.Get(nameof(WireRadius), d.WireRadius),
            s.Get(nameof(Feedback), d.Feedback),
            s.Get(nameof(Colour), d.Colour));
        }
        return _current ?? Default;
      }
      set
      {
        // The cache is updated before anything is written, then all seven values are set and a
        // single save is attempted.
        _current = value;
        var s = SettingsFile.InDefaultFolder(@"CanvasSnapping");
        s.Set(nameof(Rules), (int)value.Rules);
        s.Set(nameof(VerticalGapSize), value.VerticalGapSize);
        s.Set(nameof(HorizontalGapSize), value.HorizontalGapSize);
        s.Set(nameof(EdgeRadius), value.EdgeRadius);
        s.Set(nameof(WireRadius), value.WireRadius);
        s.Set(nameof(Feedback), value.Feedback);
        s.Set(nameof(Colour), value.Colour);
        s.TrySaveSettingsToFile();
      }
    }

    /// <summary>
    /// Decomposes the flag set into one bool per rule so Rules and the bools always agree. Only the
    /// gap sizes pass through Clip(0, 1000); radii, feedback and colour are stored exactly as
    /// given.
    /// </summary>
    public SnappingSettings(SnappingRule rules, int verticalGap, int horizontalGap, int edgeRadius, int wireRadius, bool feedback, ec.Color colour)
    {
      Rules = rules;
      AlignLeftEdges = rules.HasFlag(SnappingRule.AlignLeftEdges);
      AlignRightEdges = rules.HasFlag(SnappingRule.AlignRightEdges);
      AlignTopEdges = rules.HasFlag(SnappingRule.AlignTopEdges);
      AlignBottomEdges = rules.HasFlag(SnappingRule.AlignBottomEdges);
      AlignMiddles = rules.HasFlag(SnappingRule.AlignMiddles);
      SpaceVerticalGaps = rules.HasFlag(SnappingRule.SpaceVerticalGaps);
      SpaceHorizontalGaps = rules.HasFlag(SnappingRule.SpaceHorizontalGaps);
      AlignWires = rules.HasFlag(SnappingRule.AlignWires);
      VerticalGapSize = verticalGap.Clip(0, 1000);
      HorizontalGapSize = horizontalGap.Clip(0, 1000);
      EdgeRadius = edgeRadius;
      WireRadius = wireRadius;
      Feedback = feedback;
      Colour = colour;
    }

    /// <summary>
    /// The combined flags, kept so WithRules and WithoutRules can recombine them and Current can
    /// persist them as one int.
    /// </summary>
    public SnappingRule Rules { get; }

    /// <summary>
    /// ORs flags in, so with Rules = AlignLeftEdges, WithRules(AlignTopEdges) gives both.
    /// WithoutRules clears them via AND-NOT. Both copy every other value and rerun the constructor,
    /// so gap clipping applies again.
    /// </summary>
    public SnappingSettings WithRules(SnappingRule rules) => new SnappingSettings(Rules | rules, VerticalGapSize, HorizontalGapSize, EdgeRadius, WireRadius, Feedback, Colour);
    public SnappingSettings WithoutRules(SnappingRule rules) => new SnappingSettings(Rules & ~rules, VerticalGapSize, HorizontalGapSize, EdgeRadius, WireRadius, Feedback, Colour);

    /// <summary>
    /// Replaces the feedback flag and colour together; rules, gaps and radii are copied.
    /// </summary>
    public SnappingSettings WithFeedback(bool drawFeedback, ec.Color colour) => new SnappingSettings(Rules, VerticalGapSize, HorizontalGapSize, EdgeRadius, WireRadius, drawFeedback, colour);

    public bool AlignLeftEdges { get; }
    public bool AlignRightEdges { get; }
    public bool AlignTopEdges { get; }
    public bool AlignBottomEdges { get; }
    public bool AlignMiddles { get; }
    public bool AlignWires { get; }
    public bool SpaceVerticalGaps { get; }
    public bool SpaceHorizontalGaps { get; }
    /// <summary>
    /// Gap sizes in pixels, already passed through Clip(0, 1000) by the constructor.
    /// </summary>
    public int VerticalGapSize { get; }
    public int HorizontalGapSize { get; }
    public int EdgeRadius { get; }
    public int WireRadius { get; }
    public bool Feedback { get; }
    public ec.Color Colour { get; }

    # region Settings Form

    /// <summary>
    /// Wraps SettingsControl in a small fixed-size window. Nothing is saved here; the modified
    /// callback receives each new instance and decides what to do with it.
    /// </summary>
    public static ef.Form SettingsForm(SnappingSettings settings, Action<SnappingSettings> modified)
    {
      var form = new ef.Form
      {
        Title = "Layout Alignment",
        ShowInTaskbar = false,
        Minimizable = false,
        Maximizable = false,
        Resizable = false,
        Padding = 8,
        Content = SettingsControl(settings, modified)
      };
      return form;
    }

    /// <summary>
    /// Order matters: the entries are created first, then seeded from settings, and only then
    /// subscribed to build. This way seeding the check boxes and sliders does not fire the
    /// callback.
    /// </summary>
    public static ef.Control SettingsControl(SnappingSettings settings, Action<SnappingSettings> modified)
    {
      ef.CheckBox alignL, alignR, alignT, alignB, alignM, alignW, spaceV, spaceH, draw;
      Slider.Slider sliderV, sliderH;
      ColourLabel colour;

      var _drawControl = CheckboxEntry("Draw Feedback", "Draw feedback hints for active snaps.", AbstractIcon.FromName("SnapDrawFeedback"), out draw);
      var _colourControl = ColourEntry("Colour of feedback hint.", AbstractIcon.FromName("SnapFeedbackColour"), settings.Colour, out colour);
      var _alignLControl = CheckboxEntry("Align Left", "Align the left edges of nearby objects.", AbstractIcon.FromName("SnapAlignLeft"), out alignL);
      var _alignRControl = CheckboxEntry("Align Right", "Align the right edges of nearby objects.", AbstractIcon.FromName("SnapAlignRight"), out alignR);
      var _alignTControl = CheckboxEntry("Align Top", "Align the top edges of nearby objects.", AbstractIcon.FromName("SnapAlignTop"), out alignT);
      var _alignBControl = CheckboxEntry("Align Bottom", "Align the bottom edges of nearby objects.", AbstractIcon.FromName("SnapAlignBottom"), out alignB);
      var _alignMControl = CheckboxEntry("Align Centre", "Align the horizontal centres of nearby objects.", AbstractIcon.FromName("SnapAlignMiddle"), out alignM);
      var _spaceVControl = CheckboxEntry("Space Vertical", "Space vertically stacked objects with a fixed gap size.", AbstractIcon.FromName("SnapSpaceVertical"), out spaceV);
      // The vertical gap slider covers 0 to 50 pixels and the horizontal one 50 to 250; the
      // starting value is replaced from settings further down.
      var sliderVControl = SliderEditControl("{0} pix", "Vertical gap size.", (0, 50), out sliderV);
      var _spaceHControl = CheckboxEntry("Space Horizontal", "Space horizontally adjacent objects with a fixed gap size.", AbstractIcon.FromName("SnapSpaceHorizontal"), out spaceH);
      var sliderHControl = SliderEditControl("{0} pix", "Horizontal gap size.", (50, 250), out sliderH);
      var _alignWControl = CheckboxEntry("Straight Wires", "Vertically align the ends of nearly straight wires.", AbstractIcon.FromName("SnapStraightWires"), out alignW);

      // Reads every control into a new instance and reports it. Edge and wire radii come from
      // Default, not from the incoming settings, so any edit here resets them. Slider averages are
      // truncated by the int cast, so 12.7 becomes 12.
      void build(object _, EventArgs __)
      {
        var rules = SnappingRule.None;
        if (alignL.Checked.Value) rules |= SnappingRule.AlignLeftEdges;
        if (alignR.Checked.Value) rules |= SnappingRule.AlignRightEdges;
        if (alignT.Checked.Value) rules |= SnappingRule.AlignTopEdges;
        if (alignB.Checked.Value) rules |= SnappingRule.AlignBottomEdges;
        if (alignM.Checked.Value) rules |= SnappingRule.AlignMiddles;
        if (alignW.Checked.Value) rules |= SnappingRule.AlignWires;
        if (spaceV.Checked.Value) rules |= SnappingRule.SpaceVerticalGaps;
        if (spaceH.Checked.Value) rules |= SnappingRule.SpaceHorizontalGaps;
        var vGap = (int)sliderV.Values.Average;
        var hGap = (int)sliderH.Values.Average;
        var drawFeedback = draw.Checked.Value;
        var col = colour.Values.Average;
        var result = new SnappingSettings(rules, vGap, hGap, Default.EdgeRadius, Default.WireRadius, drawFeedback, col);
        modified(result);
      }

      // Paint hook for the vertical gap preview. It visits snappable objects whose Bounds meet the
      // visible frame widened by 100 on each side, and draws an sv-tall band above and below each
      // object's AggregateBounds. The pen uses Current.Colour rather than the colour label.
      void VerticalGapPreview(object sender, CanvasPaintEventArgs e)
      {
        var document = e.Canvas.Document;
        var frame = e.Canvas.VisibleFrame.AdjustSides(100);
        var graphics = e.Graphics.Content;
        using var pen = new ec.Pen(Current.Colour, 1f);
        var sv = (float)sliderV.Values.Average;
        foreach (var attributes in document.Objects.Attributes)
        {
          if (!attributes.Snappable || !frame.Intersects(attributes.Bounds)) continue;
          var box = attributes.AggregateBounds;
          DrawTopList(new ec.RectangleF(box.Left, box.Top - sv, box.Width, sv));
          DrawBottomList(new ec.RectangleF(box.Left, box.Bottom, box.Width, sv));
        }
        void DrawTopList(ec.RectangleF box)
        {
          // Arrow heads are half the band height, capped at 3, so a 4-pixel gap gives 2 and a
          // 10-pixel gap gives 3.
          var arrowSize = Math.Min(box.Height / 2, 3);
          graphics.DrawLine(pen, box.TopLeft, box.TopRight);
          var x = (int)box.MiddleX;
          graphics.DrawArrow(pen, new LineF(x, box.Bottom, x, box.Top), arrowSize);
          // Arrow pairs step out from the middle every 15 units, at most 19 pairs, stopping once
          // the right arrow would pass Right - 1. For a width of 100 that gives the centre arrow
          // plus pairs at 15, 30 and 45; 60 breaks out.
          for (var i = 15; i < 300; i += 15)
          {
            if (x + i > box.Right - 1) break;
            graphics.DrawArrow(pen, new LineF(x - i, box.Bottom, x - i, box.Top), arrowSize);
            graphics.DrawArrow(pen, new LineF(x + i, box.Bottom, x + i, box.Top), arrowSize);
          }
        }
        // Mirror of DrawTopList: the line sits at the band's far bottom edge and arrows point
        // downward, away from the object.
        void DrawBottomList(ec.RectangleF box)
        {
          var arrowSize = Math.Min(box.Height / 2, 3);
          graphics.DrawLine(pen, box.BottomLeft, box.BottomRight);
          var x = (int)box.MiddleX;
          graphics.DrawArrow(pen, new LineF(x, box.Top, x, box.Bottom), arrowSize);
          for (var i = 15; i < 300; i += 15)
          {
            if (x + i > box.Right - 1) break;
            graphics.DrawArrow(pen, new LineF(x - i, box.Top, x - i, box.Bottom), arrowSize);
            graphics.DrawArrow(pen, new LineF(x + i, box.Top, x + i, box.Bottom), arrowSize);
          }
        }
      }

      // Same scheme as VerticalGapPreview, turned sideways: sv-wide bands sit left and right of
      // each object, with arrows pointing away from it.
      void HorizontalGapPreview(object sender, CanvasPaintEventArgs e)
      {
        var document = e.Canvas.Document;
        var frame = e.Canvas.VisibleFrame.AdjustSides(100);
        var graphics = e.Graphics.Content;
        using var pen = new ec.Pen(Current.Colour, 1f);
        var sv = (float)sliderH.Values.Average;
        foreach (var attributes in document.Objects.Attributes)
        {
          if (!attributes.Snappable || !frame.Intersects(attributes.Bounds)) continue;
          var box = attributes.AggregateBounds;
          DrawLeftList(new ec.RectangleF(box.Left - sv, box.Top, sv, box.Height));
          DrawRightList(new ec.RectangleF(box.Right, box.Top, sv, box.Height));
        }
        void DrawLeftList(ec.RectangleF box)
        {
          var arrowSize = Math.Min(box.Width / 2, 3);
          graphics.DrawLine(pen, box.TopLeft, box.BottomLeft);
          var y = (int)box.MiddleY;
          graphics.DrawArrow(pen, new LineF(box.Right, y, box.Left, y), arrowSize);
          for (var i = 15; i < 300; i += 15)
          {
            // The stop test uses the lower arrow against Bottom - 1; the upper arrow of each pair
            // is placed symmetrically above the middle.
            if (y + i > box.Bottom - 1) break;
            graphics.DrawArrow(pen, new LineF(box.Right, y - i, box.Left, y - i), arrowSize);
            graphics.DrawArrow(pen, new LineF(box.Right, y + i, box.Left, y + i), arrowSize);
          }
        }
        void DrawRightList(ec.RectangleF box)
        {
          var arrowSize = Math.Min(box.Width / 2, 3);
          graphics.DrawLine(pen, box.TopRight, box.BottomRight);
          var y = (int)box.MiddleY;
          graphics.DrawArrow(pen, new LineF(box.Left, y, box.Right, y), arrowSize);
          for (var i = 15; i < 300; i += 15)
          {
            if (y + i > box.Bottom - 1) break;
            graphics.DrawArrow(pen, new LineF(box.Left, y - i, box.Right, y - i), arrowSize);
            graphics.DrawArrow(pen, new LineF(box.Left, y + i, box.Right, y + i), arrowSize);
          }
        }
      }

      // Seeds the controls before any handler is attached, so none of these assignments reach
      // build.
      draw.Checked = settings.Feedback;
      alignL.Checked = settings.AlignLeftEdges;
      alignR.Checked = settings.AlignRightEdges;
      alignT.Checked = settings.AlignTopEdges;
      alignB.Checked = settings.AlignBottomEdges;
      alignM.Checked = settings.AlignMiddles;
      alignW.Checked = settings.AlignWires;
      spaceV.Checked = settings.SpaceVerticalGaps;
      spaceH.Checked = settings.SpaceHorizontalGaps;
      // WithValue keeps the slider's range and only replaces its current value.
      sliderV.SetLimits(sliderV.Limits.WithValue(settings.VerticalGapSize));
      sliderH.SetLimits(sliderH.Limits.WithValue(settings.HorizontalGapSize));

      draw.CheckedChanged += build;
      colour.ColourChanged += build;
      alignL.CheckedChanged += build;
      alignR.CheckedChanged += build;
      alignT.CheckedChanged += build;
      alignB.CheckedChanged += build;
      alignM.CheckedChanged += build;
      alignW.CheckedChanged += build;
      spaceV.CheckedChanged += build;
      spaceH.CheckedChanged += build;
      sliderV.SliderValueChanged += build;
      sliderH.SliderValueChanged += build;
      // Slider changes also repaint the canvas so an active gap preview follows the drag; check
      // boxes draw no preview and need no repaint.
      sliderV.SliderValueChanged += (_, __) => Editor.Instance.Canvas.InvalidateSafe();
      sliderH.SliderValueChanged += (_, __) => Editor.Instance.Canvas.InvalidateSafe();

      // Create the layout.
      var panel = new ef.StackLayout
      {
        Spacing = 8,
        Orientation = ef.Orientation.Vertical,
        HorizontalContentAlignment = ef.HorizontalAlignment.Stretch,
        Items =
        {
          _drawControl,
          _colourControl,
          NewSeparator(),
          _alignLControl,
          _alignRControl,
          _alignTControl,
          _alignBControl,
          _alignMControl,
          NewSeparator(),
          _spaceVControl,
          sliderVControl,
          NewSeparator(),
          _spaceHControl,
          sliderHControl,
          NewSeparator(),
          _alignWControl,
        }
      };
      // Tag works as a flag marking that the preview hook is attached. Removing the handler before
      // adding it keeps it from being attached twice, and the invalidate shows the preview at
      // once.
      sliderVControl.GotFocus += (_, __) =>
      {
        if (sliderVControl.Tag is bool) return;
        sliderVControl.Tag = true;
        Editor.Instance.Canvas.AfterPaintObjects -= VerticalGapPreview;
        Editor.Instance.Canvas.AfterPaintObjects += VerticalGapPreview;
        Editor.Instance.Canvas.Invalidate();
      };
      // Clears the flag and removes the hook, then repaints so the preview disappears.
      sliderVControl.LostFocus += (_, __) =>
      {
        sliderVControl.Tag = null;
        Editor.Instance.Canvas.AfterPaintObjects -= VerticalGapPreview;
        Editor.Instance.Canvas.Invalidate();
      };

      sliderHControl.GotFocus += (_, __) =>
      {
        if (sliderHControl.Tag is bool) return;
        sliderHControl.Tag = true;
        Editor.Instance.Canvas.AfterPaintObjects -= HorizontalGapPreview;
        Editor.Instance.Canvas.AfterPaintObjects += HorizontalGapPreview;
        Editor.Instance.Canvas.Invalidate();
      };
      sliderHControl.LostFocus += (_, __) =>
      {
        sliderHControl.Tag = null;
        Editor.Instance.Canvas.AfterPaintObjects -= HorizontalGapPreview;
        Editor.Instance.Canvas.Invalidate();
      };
      // Detaches both previews when the panel unloads, so closing it while a slider has focus
      // leaves nothing drawing on the canvas.
      panel.UnLoad += (_, __) =>
      {
        Editor.Instance.Canvas.AfterPaintObjects -= VerticalGapPreview;
        Editor.Instance.Canvas.AfterPaintObjects -= HorizontalGapPreview;
        Editor.Instance.Canvas.Invalidate();
      };
      return panel;
    }

    /// <summary>
    /// A 4-pixel strip with a dark line over a light one, inset 3 pixels at each end. Width is read
    /// at paint time, so a stretched layout draws full-width lines.
    /// </summary>
    static ef.Control NewSeparator()
    {
      var control = new ef.Drawable { Height = 4, Width = 200 };
      control.Paint += (_, e) =>
      {
        e.Graphics.Clear(OsColours.WindowBackground);
        e.Graphics.DrawLine(ec.Colors.Black.WithA(0.2f), 3, 2, control.Width - 3, 2);
        e.Graphics.DrawLine(ec.Colors.White.WithA(0.3f), 3, 3, control.Width - 3, 3);
      };
      return control;
    }

    /// <summary>
    /// Builds an icon-plus-check-box row and returns the check box through out so the caller can
    /// read and subscribe to it. With a null icon the 20x20 panel is never painted; the tooltip is
    /// on both parts.
    /// </summary>
    static ef.Control CheckboxEntry(string name, string info, IIcon icon, out ef.CheckBox check)
    {
      check = new ef.CheckBox { Text = name, ToolTip = info };
      var iconPanel = new ef.Drawable { Width = 20, Height = 20, ToolTip = info };
      if (icon != null) iconPanel.Paint += (_, e) =>
      {
        var background = OsColours.WindowBackground;
        e.Graphics.Clear(background);
        var context = new IconContext(Context.CreateFromGraphics(e.Graphics, background), new ec.RectangleF(0, 0, 20, 20), background);
        icon.Draw(context);
      };
      return new ef.StackLayout
      {
        Spacing = 5,
        Orientation = ef.Orientation.Horizontal,
        VerticalContentAlignment = ef.VerticalAlignment.Stretch,
        Items =
        {
          new ef.StackLayoutItem(iconPanel, false), new ef.StackLayoutItem(check, true),
        }
      };
    }

    /// <summary>
    /// Wraps a SliderControl built from the limit pair and exposes its inner Slider through out.
    /// The format string and yellow grip are set on the inner slider, the tooltip on the wrapper.
    /// </summary>
    static ef.Control SliderEditControl(string format, string info, (int, int) limit, out Slider.Slider slider)
    {
      var c = new SliderControl(new UiNumber(0, (decimal)limit.Item1, (decimal)limit.Item1, (decimal)limit.Item2));
      slider = c.Slider;
      slider.GripColour = OpenColor.Yellow6;
      slider.Format = format;
      c.ToolTip = info;
      return c;
    }

    /// <summary>
    /// Like CheckboxEntry but with a ColourLabel. The icon is fitted into the inner square of the
    /// panel's current size rather than a fixed 20x20 rectangle.
    /// </summary>
    static ef.Control ColourEntry(string info, IIcon icon, ec.Color colour, out ColourLabel label)
    {
      label = new ColourLabel(colour);
      var iconPanel = new ef.Drawable { Width = 20, Height = 20, ToolTip = info };
      if (icon != null) iconPanel.Paint += (_, e) =>
      {
        var background = OsColours.WindowBackground;
        e.Graphics.Clear(background);
        var r = new ec.Rectangle(0, 0, iconPanel.Width, iconPanel.Height);
        r = r.ToInnerSquare();
        var context = new IconContext(Context.CreateFromGraphics(e.Graphics, background), r, background);
        icon.Draw(context);
      };
      return new ef.StackLayout
      {
        Spacing = 5,
        Orientation = ef.Orientation.Horizontal,
        VerticalContentAlignment = ef.VerticalAlignment.Stretch,
        Items =
        {
          new ef.StackLayoutItem(iconPanel, false), new ef.StackLayoutItem(label, true),
        }
      };
    }
    #endregion
  }
}
