/*
 * Offers the special, context-aware icon colours as a fixed grid of toggle buttons rather than a
 * continuous range of colours. IconTable holds the chosen Colour and its Special value. A nested
 * layout class owns each button's rectangle and an animated offset that shows whether the button
 * is off, on or pressed. The layout is only built on the first Draw, so mouse down and mouse move
 * do nothing before then. Mouse down returns the index of the button it hit, and that index is
 * passed to move and up; after mouse up the table reads the layout's selection back into Special
 * and Colour.
 */
using System;
using System.Linq;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.ColourPicker.Models
{
  public sealed class IconTable : IColourSpace
  {
    private static readonly Nomen _nomen =
      "Colour.Models.Icon Context//Contextual and thematic icon colours." + Environment.NewLine +
      Environment.NewLine +
      "This colour table provides access to the special, context-aware colours used in Grasshopper icon display. " +
      "Unlike the other colour spaces, it does not expose a colour continuum from which colours may be picked manually. " +
      "Rather, each pre-defined special colour is available via a specific toggle button.";

    private static readonly IIcon _icon = StandardIcons.ColourModelIcon();

    /// <summary>
    /// Colours, _boxes and _states are parallel arrays that share one index. Each state is a button
    /// offset: ButtonOn (2) when selected, ButtonOff (5) when not, and ButtonDown (0) while
    /// pressed.
    /// </summary>
    private sealed class ContextualGridLayout
    {
      private readonly RectangleF[] _boxes;
      private readonly Animated<float>[] _states;
      private const float ButtonOn = 2f;
      private const float ButtonOff = 5f;
      private const float ButtonDown = 0f;
      private RectangleF _cachedFrame;
      /// <summary>
      /// Built on first use and shared by every layout instance.
      /// </summary>
      private static IIcon _on;
      private static IIcon _off;

      public ContextualGridLayout(RectangleF frame)
      {
        string[] names = Enum.GetNames(typeof(SpecialColour));
        names = names.RemoveAll($"{SpecialColour.None}");
        names = names.RemoveAll($"{SpecialColour.Selected}");
        names = names.RemoveAll($"{SpecialColour.Unselected}");
        // The remaining values keep the order in which Enum.GetNames returns them. LayoutBoxes
        // writes slots 0 to 34 by position, so this order fixes which colour sits in which cell,
        // and at least 35 values must remain.
        Colours = names.Convert(name => (SpecialColour)Enum.Parse(typeof(SpecialColour), name));
        _boxes = new RectangleF[Colours.Length];
        _states = new Animated<float>[Colours.Length];

        LayoutBoxes(frame);
        // None has been removed from Colours, so no entry matches it and every button starts at
        // ButtonOff. Animators.Finished creates states that are already at rest, so nothing
        // animates on the first frame.
        SetupStates(SpecialColour.None);
      }

      public SpecialColour[] Colours
      { get; }

      public void SetupStates(SpecialColour colour)
      {
        for (int i = 0; i < _states.Length; i++)
          _states[i] = Animators.Finished(Colours[i] == colour ? ButtonOn : ButtonOff, Duration.Brief, Motion.EaseOut);
      }

      public void LayoutBoxes(RectangleF frame)
      {
        // _cachedFrame starts as the default rectangle, so a first frame equal to that default
        // leaves every box unset.
        if (frame.Equals(_cachedFrame))
          return;

        _cachedFrame = frame;
        // The columns sit at 0, 1/8, 1/4, 1/2, 5/8, 3/4 and 1 of the width; for Left 0 and Width
        // 400 that gives 0, 50, 100, 200, 250, 300 and 400.
        int x0 = (int)(frame.Left + 0.000f * frame.Width);
        int x1 = (int)(frame.Left + 0.125f * frame.Width);
        int x2 = (int)(frame.Left + 0.250f * frame.Width);
        int x3 = (int)(frame.Left + 0.500f * frame.Width);
        int x4 = (int)(frame.Left + 0.625f * frame.Width);
        int x5 = (int)(frame.Left + 0.750f * frame.Width);
        int x6 = (int)(frame.Left + 1.000f * frame.Width);
        // With Height 240, h6 is 20 and h5 is 25, and the rows start at y 0, 40, 80, 120, 160,
        // 180, 200 and 220. The bottom four rows are 20 apart but 25 tall, so each one overlaps
        // the row below it by 5.
        int h6 = (int)(frame.Height / 12f);
        int h5 = h6 + 5;
        int y0 = (int)(frame.Top + 0);
        int y1 = (int)(frame.Top + 2 * h6);
        int y2 = (int)(frame.Top + 4 * h6);
        int y3 = (int)(frame.Top + 6 * h6);
        int y4 = (int)(frame.Top + 8 * h6);
        int y5 = (int)(frame.Top + 9 * h6);
        int y6 = (int)(frame.Top + 10 * h6);
        int y7 = (int)(frame.Top + 11 * h6);
        // Rows 0 to 2 hold four quarter-width cells. Row 3 holds a quarter, a half and a quarter.
        // Rows 4 to 7 hold cells of 1/8, 1/8, 3/8, 1/8 and 1/4 of the width.
        _boxes[0] = RectangleF.FromSides(x0, y0, x2, y0 + h5);
        _boxes[1] = RectangleF.FromSides(x2, y0, x3, y0 + h5);
        _boxes[2] = RectangleF.FromSides(x3, y0, x5, y0 + h5);
        _boxes[3] = RectangleF.FromSides(x5, y0, x6, y0 + h5);
        _boxes[4] = RectangleF.FromSides(x0, y1, x2, y1 + h5);
        _boxes[5] = RectangleF.FromSides(x2, y1, x3, y1 + h5);
        _boxes[6] = RectangleF.FromSides(x3, y1, x5, y1 + h5);
        _boxes[7] = RectangleF.FromSides(x5, y1, x6, y1 + h5);
        _boxes[8] = RectangleF.FromSides(x0, y2, x2, y2 + h5);
        _boxes[9] = RectangleF.FromSides(x2, y2, x3, y2 + h5);
        _boxes[10] = RectangleF.FromSides(x3, y2, x5, y2 + h5);
        _boxes[11] = RectangleF.FromSides(x5, y2, x6, y2 + h5);
        _boxes[12] = RectangleF.FromSides(x0, y3, x2, y3 + h5);
        _boxes[13] = RectangleF.FromSides(x2, y3, x5, y3 + h5);
        _boxes[14] = RectangleF.FromSides(x5, y3, x6, y3 + h5);
        _boxes[15] = RectangleF.FromSides(x0, y4, x1, y4 + h6 + 5);
        _boxes[16] = RectangleF.FromSides(x1, y4, x2, y4 + h6 + 5);
        _boxes[17] = RectangleF.FromSides(x2, y4, x4, y4 + h6 + 5);
        _boxes[18] = RectangleF.FromSides(x4, y4, x5, y4 + h6 + 5);
        _boxes[19] = RectangleF.FromSides(x5, y4, x6, y4 + h6 + 5);
        _boxes[20] = RectangleF.FromSides(x0, y5, x1, y5 + h6 + 5);
        _boxes[21] = RectangleF.FromSides(x1, y5, x2, y5 + h6 + 5);
        _boxes[22] = RectangleF.FromSides(x2, y5, x4, y5 + h6 + 5);
        _boxes[23] = RectangleF.FromSides(x4, y5, x5, y5 + h6 + 5);
        _boxes[24] = RectangleF.FromSides(x5, y5, x6, y5 + h6 + 5);
        _boxes[25] = RectangleF.FromSides(x0, y6, x1, y6 + h6 + 5);
        _boxes[26] = RectangleF.FromSides(x1, y6, x2, y6 + h6 + 5);
        _boxes[27] = RectangleF.FromSides(x2, y6, x4, y6 + h6 + 5);
        _boxes[28] = RectangleF.FromSides(x4, y6, x5, y6 + h6 + 5);
        _boxes[29] = RectangleF.FromSides(x5, y6, x6, y6 + h6 + 5);
        _boxes[30] = RectangleF.FromSides(x0, y7, x1, y7 + h6 + 5);
        _boxes[31] = RectangleF.FromSides(x1, y7, x2, y7 + h6 + 5);
        _boxes[32] = RectangleF.FromSides(x2, y7, x4, y7 + h6 + 5);
        _boxes[33] = RectangleF.FromSides(x4, y7, x5, y7 + h6 + 5);
        _boxes[34] = RectangleF.FromSides(x5, y7, x6, y7 + h6 + 5);
      }

      /// <summary>
      /// Linear search; None, Selected, Unselected, or any colour not kept in Colours, throws.
      /// </summary>
      public RectangleF Box(SpecialColour colour)
      {
        for (int i = 0; i < Colours.Length; i++)
          if (Colours[i] == colour)
            return _boxes[i];
        throw new ArgumentException(nameof(colour));
      }

      public Animated<float> State(SpecialColour colour)
      {
        for (int i = 0; i < Colours.Length; i++)
          if (Colours[i] == colour)
            return _states[i];
        throw new ArgumentException(nameof(colour));
      }

      private int _selected = -1;

      public SpecialColour Selected
      {
        // _selected is -1 when nothing is chosen, and that reads back as None.
        get => (_selected >= 0 && _selected < Colours.Length) ? Colours[_selected] : SpecialColour.None;
        // An unknown value (such as None) turns every button off and clears _selected.
        set
        {
          _selected = -1;
          for (int i = 0; i < Colours.Length; i++)
          {
            if (Colours[i] == value)
            {
              _selected = i;
              _states[i] += ButtonOn;
            }
            else
            {
              _states[i] += ButtonOff;
            }
          }
        }
      }

      public SlabF Slab(Eto.Drawing.Context context, SpecialColour colour)
      {
        // The current animated offset moves the box edge by offset - ButtonOff. That is 0 for an
        // unselected button, -3 for a selected one and -5 for a pressed one, applied through the
        // second AdjustSides argument.
        float offset = context.Animate(State(colour));
        var rectangle = Box(colour).AdjustSides(0, offset - ButtonOff, 0, 0);
        var cornerRadii = Radii(colour);
        return new SlabF(rectangle, offset, cornerRadii);
      }

      /// <summary>
      /// Background, Foreground, Hint and Shine open the four bracketed groups, while the Stark
      /// colours, Error and Bland close them (see DrawContextualLabel), so each of those two sets
      /// rounds a pair of corners. Four other colours round a single corner each, and all remaining
      /// colours get square corners.
      /// </summary>
      private static CornerRadii Radii(SpecialColour colour)
      {
        switch (colour)
        {
          case SpecialColour.Background:
          case SpecialColour.Foreground:
          case SpecialColour.Hint:
          case SpecialColour.Shine:
            return new CornerRadii(2f, 2f, 0f, 0f);
          case SpecialColour.BackgroundStark:
          case SpecialColour.ForegroundStark:
          case SpecialColour.Error:
          case SpecialColour.Bland:
            return new CornerRadii(0f, 0f, 2f, 2f);
          case SpecialColour.AnalysisShine:
            return new CornerRadii(2f, 0f, 0f, 0f);
          case SpecialColour.AnalysisEdge:
            return new CornerRadii(0, 0, 2f, 0f);
          case SpecialColour.SymbolicShine:
            return new CornerRadii(0, 2f, 0, 0);
          case SpecialColour.SymbolicEdge:
            return new CornerRadii(0, 0, 0, 2f);
          default:
            return CornerRadii.Zero;
        }
      }

      /// <summary>
      /// The search runs from last to first, so where the bottom rows overlap by 5 the later box
      /// takes the press. The boxed index becomes the motion data; null means nothing was hit.
      /// </summary>
      public object RespondToMouseDown(PointF mouse)
      {
        for (int i = Colours.Length - 1; i >= 0; i--)
        {
          if (_boxes[i].Contains(mouse, 0f))
          {
            _states[i] += ButtonDown;
            return i;
          }
        }
        return null;
      }

      /// <summary>
      /// The button stays pressed only while the pointer is inside it. Once the pointer leaves, the
      /// button shows on or off again according to _selected.
      /// </summary>
      public void RespondToMouseMove(object motionData, PointF mouse)
      {
        if (motionData is int index)
        {
          if (_boxes[index].Contains(mouse, 0f))
            _states[index] += ButtonDown;
          else if (_selected == index)
            _states[index] += ButtonOn;
          else
            _states[index] += ButtonOff;
        }
      }

      public void RespondToMouseUp(object motionData, PointF mouse)
      {
        if (motionData is int index)
        {
          // Releasing outside the pressed button changes neither _selected nor any state.
          if (!_boxes[index].Contains(mouse, 0f))
            return;

          // Selection is exclusive: clicking a button switches every other button off. Clicking
          // the button that is already selected keeps it on rather than toggling it.
          for (int i = 0; i < _states.Length; i++)
            if (i == index)
              _states[i] += ButtonOn;
            else
              _states[i] += ButtonOff;

          _selected = index;
        }
      }

      /// <summary>
      /// Base colours get a text label. The Shine, Light and Dark variants of the four groups get a
      /// dot icon instead: a hollow ring when the state's Value1 equals ButtonOff, a filled dot
      /// otherwise. Colours not listed return both values as null.
      /// </summary>
      public void ButtonContent(SpecialColour colour, out string label, out IIcon icon)
      {
        label = null;
        icon = null;

        switch (colour)
        {
          case SpecialColour.Background:
            label = "Back";
            break;
          case SpecialColour.Foreground:
            label = "Fore";
            break;
          case SpecialColour.BackgroundWeak:
          case SpecialColour.ForegroundWeak:
            label = "Weak";
            break;
          case SpecialColour.BackgroundFirm:
          case SpecialColour.ForegroundFirm:
            label = "Firm";
            break;
          case SpecialColour.Hint:
            label = "Info";
            break;
          case SpecialColour.Success:
            label = "Success";
            break;
          case SpecialColour.Warning:
            label = "Warning";
            break;
          case SpecialColour.Error:
            label = "Error";
            break;
          case SpecialColour.Shine:
            label = "Shine";
            break;
          case SpecialColour.Bland:
            label = "Bland";
            break;
          case SpecialColour.Shade:
            label = "Shade";
            break;
          case SpecialColour.BackgroundStark:
          case SpecialColour.ForegroundStark:
            label = "Stark";
            break;
          case SpecialColour.Analysis:
            label = "Analysis";
            break;
          case SpecialColour.Input:
            label = "Input";
            break;
          case SpecialColour.Output:
            label = "Output";
            break;
          case SpecialColour.Symbolic:
            label = "Symbolic";
            break;
          case SpecialColour.AnalysisEdge:
          case SpecialColour.InputEdge:
          case SpecialColour.OutputEdge:
          case SpecialColour.SymbolicEdge:
            label = "Edge";
            break;
          case SpecialColour.AnalysisShine:
          case SpecialColour.AnalysisLight:
          case SpecialColour.AnalysisDark:
          case SpecialColour.InputShine:
          case SpecialColour.InputLight:
          case SpecialColour.InputDark:
          case SpecialColour.OutputShine:
          case SpecialColour.OutputLight:
          case SpecialColour.OutputDark:
          case SpecialColour.SymbolicShine:
          case SpecialColour.SymbolicLight:
          case SpecialColour.SymbolicDark:
            icon = State(colour).Value1.Equals(ButtonOff) ? OffIcon : OnIcon;
            break;
        }

      }


      /// <summary>
      /// A filled circle of radius 4 centred on a 24-unit canvas, built once and reused.
      /// </summary>
      private static IIcon OnIcon
      {
        get
        {
          if (_on != null)
            return _on;

          var builder = new Builder(24);
          using (builder.WithFill(SpecialColour.Foreground)) { builder.Circle(12, 12, 4); }
          _on = new VectorIcon(builder);
          return _on;
        }
      }

      private static IIcon OffIcon
      {
        get
        {
          if (_off != null)
            return _off;

          var builder = new Builder(24);
          using (builder.WithEdge(SpecialColour.Foreground, 2)) { builder.Circle(12, 12, 3); }
          _off = new VectorIcon(builder);
          return _off;
        }
      }
    }

    /// <summary>
    /// Null until the first Draw, because the layout needs the drawing bounds.
    /// </summary>
    private ContextualGridLayout _layout = null;

    public IconTable(Colour colour)
    {
      SetColour(colour);
    }

    #region IColourSpace

    Nomen IColourSpace.Nomen => _nomen;

    public IIcon Icon => _icon;

    NamedPalette IColourSpace.Filter
    { get; set; }

    string IColourSpace.Format => Special.UiName();

    public void SetColour(Colour colour)
    {
      Colour = colour ?? throw new ArgumentNullException(nameof(colour));
      Special = SpecialColour.None;

      // A fourth channel whose integer value matches a defined SpecialColour is taken as that
      // colour's code. A value of 0 fails the later checks whenever 0 is None.
      int code = (int)colour[3];
      if (Enum.IsDefined(typeof(SpecialColour), code))
        Special = (SpecialColour)code;

      // Next, the colour is tried as an encoded special colour in its Eto form.
      if (Special == SpecialColour.None)
        Special = colour.ToEto().TryParseSpecialColour();

      // Last, the code looks for a special colour whose UI colour lies within 0.005 in standard
      // RGB distance. The first match in enum order wins.
      if (Special == SpecialColour.None)
      {
        var c0 = Colour.ToEto();
        foreach (SpecialColour name in Enum.GetValues(typeof(SpecialColour)))
          if (name != SpecialColour.None)
          {
            var c1 = name.UiColour();
            if (Maths.Distance(Maths.ColourMetric.RgbStandard, c1, c0) < 0.005)
            {
              Special = name;
              break;
            }
          }
      }

      // A recognised special colour replaces the incoming one with its canonical form.
      if (Special != SpecialColour.None)
        Colour = Colour.FromSpecial(Special);

      // If the layout does not exist yet, Draw applies Special when it creates one.
      if (_layout != null)
        _layout.Selected = Special;
    }

    public SpecialColour Special
    { get; private set; }

    public Colour Colour
    { get; private set; }

    object IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
    {
      return _layout?.RespondToMouseDown(mouse);
    }

    void IColourSpace.RespondToMouseMove(object motionData, PointF mouse, MouseButtons buttons, Keys keys)
    {        
      _layout?.RespondToMouseMove(motionData, mouse);
    }

    void IColourSpace.RespondToMouseUp(object motionData, PointF mouse, MouseButtons buttons, Keys keys)
    {
      _layout?.RespondToMouseUp(motionData, mouse);
      // Special is read back from the layout even when the release fell outside the button, in
      // which case the previous selection stays. When no button is selected, Colour keeps its last
      // value.
      Special = _layout.Selected;
      if (Special != SpecialColour.None)
        Colour = Colour.FromSpecial(Special);
    }

    /// <summary>
    /// This space has no numeric channels, so it reports zeros and ignores any values it is given.
    /// </summary>
    void IColourSpace.GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
    {
      channel1 = new UiNumber(0, 0, 0, 0);
      channel2 = new UiNumber(0, 0, 0, 0);
      channel3 = new UiNumber(0, 0, 0, 0);
    }

    void IColourSpace.SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
    {
    }

    public void Draw(Eto.Drawing.Context context, RectangleF bounds, ColourModelVisuals visuals)
    {
      // Unchanged bounds on later frames make LayoutBoxes return early, so steady redraws do not
      // rebuild the grid.
      bounds = bounds.AdjustSides(-5f, 0f);
      if (_layout == null)
      {
        _layout = new ContextualGridLayout(bounds);
        // Setting Selected here moves the button for an already-chosen colour from its finished
        // off state towards on.
        _layout.Selected = Special;
      }
      else
        _layout.LayoutBoxes(bounds);

      DrawContextualPalette(context);
    }

    private void DrawContextualPalette(Eto.Drawing.Context context)
    {
      if (_layout == null)
        return;

      var colours = _layout.Colours;

      // Each bracket spans from the first to the last box of a group, matching the rounded corners
      // that Radii returns.
      DrawContextualLabel(context, "Background", SpecialColour.Background, SpecialColour.BackgroundStark);
      DrawContextualLabel(context, "Foreground", SpecialColour.Foreground, SpecialColour.ForegroundStark);
      DrawContextualLabel(context, "Messaging", SpecialColour.Hint, SpecialColour.Error);
      DrawContextualLabel(context, "Shading", SpecialColour.Shine, SpecialColour.Bland);

      for (int i = 0; i < colours.Length; i++)
      {
        var slab = _layout.Slab(context, colours[i]);
        // The slab is filled with the special colour's own UI colour and given a black edge. The
        // label uses the shade's Text colour and the icon uses its Apex colour.
        var colour = new Shade(colours[i].UiColour());
        colour = colour.WithEdge(Colors.Black);

        context.Graphics.DrawShape(slab, colour);

        _layout.ButtonContent(colours[i], out string label, out IIcon icon);

        if (label != null)
          context.Graphics.DrawCenteredText(slab.Apex.Center, StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), colour.Text, label);

        if (icon != null)
        {
          var iconContext = new IconContext(context, slab.Apex, colour.Apex);
          icon.Draw(iconContext);
        }
      }
    }

    private void DrawContextualLabel(Eto.Drawing.Context context, string text, SpecialColour c0, SpecialColour c1)
    {
      // The bracket runs along the bottom of the group, inset 10 from each corner and moved 2
      // along y.
      var total = RectangleF.Union(_layout.Box(c0), _layout.Box(c1));
      var left = total.BottomLeft.Move(10, 2);
      var right = total.BottomRight.Move(-10, 2);

      context.Graphics.DrawBracketLabel(OsFonts.Label(8f, FontDecoration.None), Colors.Black.WithA(0.5f), left, right, text);
    }

    #endregion

  }
}
