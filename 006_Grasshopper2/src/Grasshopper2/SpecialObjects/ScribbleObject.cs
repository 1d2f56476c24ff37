/*
 * A text-only canvas object that takes no part in solving and keeps every setting in the
 * CustomValues store under the key constants below, with defaults supplied on read and some values
 * deleted instead of stored. The input panel is built from toolbars whose toggles and slider call
 * private setters. Each setter skips unchanged values, records undo before changing the property,
 * then invalidates the attributes' layout and raises a layout change. Colour swatches go through
 * AssignColour, which groups up to three property actions into one undo step. The font helpers
 * turn the stored font choice and style into fonts for drawing and typesetting.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// Scribble object is a bit of inert text, no connections.
  /// </summary>
  [IoId("00000000-8a6e-46ef-8fbd-f7be5aaee57c")]
  [Author("PatM")]
  public sealed class ScribbleObject : DocumentObject
  {
    #region Constructor
    /// <summary>Text key for CustomValueSet</summary>
    public const string TextKey = "ScribbleText";

    /// <summary>Font key for CustomValueSet</summary>
    public const string FontKey = "ScribbleFont";

    /// <summary>Style key for CustomValueSet</summary>
    public const string StyleKey = "ScribbleFontStyle";

    /// <summary>Align key for CustomValueSet</summary>
    public const string AlignKey = "ScribbleAlign";

    /// <summary>Angle key for CustomValueSet</summary>
    public const string AngleKey = "ScribbleAngle";

    /// <summary>Colour key for CustomValueSet</summary>
    public const string ColourKey = "ScribbleColour";

    /// <summary>Math colour key for CustomValueSet</summary>
    public const string MathColourKey = "ScribbleMath";

    /// <summary>Code colour key for CustomValueSet</summary>
    public const string CodeColourKey = "ScribbleCode";

    /// <summary>Wrap key for CustomValueSet</summary>
    public const string WrapKey = "ScribbleWrap";

    /// <summary>Default text</summary>
    public const string DefaultText = "Double click to edit";

    /// <summary>
    /// Smallest wrap width allowed. Narrower values are clamped up.
    /// </summary>
    public const float MinimumWrapWidth = 20f;

    /// <summary>Wrap width used when the user turns wrapping on.</summary>
    public const float DefaultWrapWidth = 380f;

    /// <summary>
    /// Initialises a new instance of the <see cref="ScribbleObject"/> class.
    /// </summary>
    public ScribbleObject() : this(string.Empty) { }

    /// <summary>
    /// Initialises a new instance of the <see cref="ScribbleObject"/> class.
    /// </summary>
    /// <param name="text">Text inside the scribble.</param>
    public ScribbleObject(string text)
    : base(new Nomen("Scribble",
                     "A bit of inert text on the canvas.",
                     "Params", "Util", 3, Rank.Obscure))
    {
      // The parameterless constructor passes an empty string, which the Text setter turns into a
      // key deletion, so a new blank scribble reads back DefaultText.
      Text = text;
      // Flat is stored explicitly here; without it the getter would fall back to the enum value
      // -1.
      TextColour = OpenColor.Family.Flat;
      // Centre is written here even though the getter's fallback is Left, so new scribbles are
      // centred while records lacking the key read as Left.
      TextAlign = ScribbleAlignment.Centre;
      TextFont = ScribbleFont.Mono;
      TextAngle = 0;
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="ScribbleObject"/> class.
    /// </summary>
    /// <param name="reader">Record to read data from.</param>
    public ScribbleObject(IReader reader) : base(reader) { }

    /// <summary>
    /// Creates the default ScribbleAttributes for this object.
    /// </summary>
    /// <returns></returns>
    protected override IAttributes CreateAttributes()
    {
      return new ScribbleAttributes(this);
    }
    #endregion

    #region Public properties
    /// <summary>Text inside this panel.</summary>
    public string Text
    {
      // When the key is absent the getter returns DefaultText, so null, empty or whitespace text,
      // which the setter deletes, reads back as the default.
      get { return CustomValues.Get(TextKey, DefaultText); }
      set
      {
        if (string.IsNullOrWhiteSpace(value))
          CustomValues.Delete(TextKey);
        else
          CustomValues.Set(TextKey, value);
      }
    }

    /// <summary>Angle the text slopes at (degrees).</summary>
    public int TextAngle
    {
      get { return CustomValues.Get(AngleKey, 0); }
      // The value is wrapped into a range bounded by -180 and 180 + 1 before storing, so
      // out-of-range angles are never kept as given.
      set { CustomValues.Set(AngleKey, Maths.Wrap(value, -180, 180 + 1)); }
    }

    /// <summary>Font used to draw the text.</summary>
    public ScribbleFont TextFont
    {
      // Stored as an int and cast back with no check, so an unknown number becomes an undefined
      // enum value, which CreateFont(ScribbleFont, FontStyle) draws as Sans.
      get { return (ScribbleFont)CustomValues.Get(FontKey, (int)ScribbleFont.Mono); }
      set { CustomValues.Set(FontKey, (int)value); }
    }

    /// <summary>Font style used to draw the text.</summary>
    public FontStyle TextStyle
    {
      // With no stored style the text is italic by default.
      get { return (FontStyle)CustomValues.Get(StyleKey, (int)FontStyle.Italic); }
      set { CustomValues.Set(StyleKey, (int)value); }
    }

    /// <summary>Colour of the text.</summary>
    public OpenColor.Family TextColour
    {
      get { return (OpenColor.Family)CustomValues.Get(ColourKey, -1); }
      set { CustomValues.Set(ColourKey, (int)value); }
    }

    /// <summary>
    /// Colour for math spans.
    /// </summary>
    public OpenColor.Family MathColour
    {
      get { return (OpenColor.Family)CustomValues.Get(MathColourKey, -1); }
      set
      {
        // Flat is never stored: the key is deleted, so the getter then returns the -1 fallback
        // instead of Flat.
        if (value == OpenColor.Family.Flat)
          CustomValues.Delete(MathColourKey);
        else
          CustomValues.Set(MathColourKey, (int)value);
      }
    }

    /// <summary>
    /// Colour for code spans.
    /// </summary>
    public OpenColor.Family CodeColour
    {
      get { return (OpenColor.Family)CustomValues.Get(CodeColourKey, -1); }
      set
      {
        if (value == OpenColor.Family.Flat)
          CustomValues.Delete(CodeColourKey);
        else
          CustomValues.Set(CodeColourKey, (int)value);
      }
    }

    /// <summary>Alignment of the text.</summary>
    public ScribbleAlignment TextAlign
    {
      get { return (ScribbleAlignment)CustomValues.Get(AlignKey, (int)ScribbleAlignment.Left); }
      set { CustomValues.Set(AlignKey, (int)value); }
    }

    /// <summary>
    /// Width to wrap the text into, in canvas units. Zero (or NaN) means no wrapping.
    /// </summary>
    public float WrapWidth
    {
      // Stored as a double and narrowed to float on read; the 0.0 fallback means no wrapping.
      get { return (float)CustomValues.Get(WrapKey, 0.0); }
      set
      {
        // Non-positive and NaN widths delete the key, while positive widths are clamped up to the
        // minimum, e.g. 5 is stored as 20 and 400 stays 400.
        if (value <= 0 || float.IsNaN(value))
          CustomValues.Delete(WrapKey);
        else
          CustomValues.Set(WrapKey, (double)Math.Max(value, MinimumWrapWidth));
      }
    }

    /// <summary>True when this scribble wraps its text at a set width.</summary>
    public bool Wrapped
    { get { return WrapWidth > 0; } }
    #endregion

    #region Obligations
    /// <inherited/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Font"))
      {
        panel.Add(new BarControl(CreateFontToolbar()));
        panel.Add(new BarControl(CreateStyleToolbar()));
      }

      using (panel.BeginCategory("Alignment"))
      {
        panel.Add(new BarControl(CreateAlignmentToolbar()));
      }

      using (panel.BeginCategory("Colour"))
      {
        // Three swatch rows for the colour families, plus a bar holding the single Standard
        // swatch.
        var (textBar, codeBar, mathBar, compBar) = CreateColourBars();
        panel.Add(new BarControl(textBar));
        panel.Add(new BarControl(codeBar));
        panel.Add(new BarControl(mathBar));
        panel.Add(new BarControl(compBar));
      }

      using (panel.BeginCategory("Angle"))
      {
        panel.Add(new BarControl(CreateAngleToolbar()));
      }
    }

    internal Bar CreateAlignmentToolbar()
    {
      var iconL = AbstractIcon.FromName("TextAlignLeft");
      var iconC = AbstractIcon.FromName("TextAlignCentre");
      var iconR = AbstractIcon.FromName("TextAlignRight");
      var iconJ = AbstractIcon.FromName("TextJustify");
      var iconWrap = AbstractIcon.FromName("TextWrap");

      var optionL = new Nomen("Left", "Lines in the scribble text are left aligned.", "Alignment", "Alignment", 0);
      var optionC = new Nomen("Centre", "Lines in the scribble text are centre aligned.", "Alignment", "Alignment", 0);
      var optionR = new Nomen("Right", "Lines in the scribble text are right aligned.", "Alignment", "Alignment", 0);
      var optionJ = new Nomen("Justify", "Lines in the scribble text are stretched to the wrap width. This switches wrapping on if it was off.", "Alignment", "Alignment", 0);
      var optionW = new Nomen("Wrap", "Automatically wrap the lines into the target width. Drag the grips on either side of a selected scribble to adjust the width.", "Wrap", "Wrap", 0);

      // Declared before the alignment toggles so their delegates capture the variable; it is
      // assigned below before any click can run them.
      RadioToggle wrap = null;
      // Only the switch-on notification acts, so the toggle being switched off when another is
      // chosen does nothing.
      var alignL = new RadioToggle(iconL, optionL, TextAlign == ScribbleAlignment.Left, delegate (bool on) { if (on) SetAlignment(ScribbleAlignment.Left, wrap); });
      var alignC = new RadioToggle(iconC, optionC, TextAlign == ScribbleAlignment.Centre, delegate (bool on) { if (on) SetAlignment(ScribbleAlignment.Centre, wrap); });
      var alignR = new RadioToggle(iconR, optionR, TextAlign == ScribbleAlignment.Right, delegate (bool on) { if (on) SetAlignment(ScribbleAlignment.Right, wrap); });
      var alignJ = new RadioToggle(iconJ, optionJ, TextAlign == ScribbleAlignment.Justify, delegate (bool on) { if (on) SetAlignment(ScribbleAlignment.Justify, wrap); });
      // Unlike the alignment toggles, wrap reacts to both states, turning wrapping on or off.
      wrap = new RadioToggle(iconWrap, optionW, Wrapped, delegate (bool on) { SetWrap(on); });

      alignL.OnColour = OpenColor.Lime4;
      alignC.OnColour = OpenColor.Lime4;
      alignR.OnColour = OpenColor.Lime4;
      alignJ.OnColour = OpenColor.Lime4;
      wrap.OnColour = OpenColor.Blue4;

      var bar = new Bar(new BarItem[] { alignL, alignC, alignR, alignJ, Spacer.Default(), wrap });
      bar.ElementHeight = 23;
      bar.Style = bar.Style.WithoutCategories();
      return bar;
    }

    internal Bar CreateFontToolbar()
    {
      var optionS = new Nomen("Sans", "Use a Sans-Serif font to draw the scribble text.", "Font", "Font", 0);
      var optionM = new Nomen("Mono", "Use a Monospaced font to draw the scribble text.", "Font", "Font", 0);
      var optionT = new Nomen("Script", "Use a Handwritten Script font to draw the scribble text.", "Font", "Font", 0);

      // Font options have no icons and show only their names.
      var fontS = new RadioToggle(null, optionS, TextFont == ScribbleFont.Sans, delegate (bool on) { if (on) SetFont(ScribbleFont.Sans); });
      var fontM = new RadioToggle(null, optionM, TextFont == ScribbleFont.Mono, delegate (bool on) { if (on) SetFont(ScribbleFont.Mono); });
      var fontT = new RadioToggle(null, optionT, TextFont == ScribbleFont.Script, delegate (bool on) { if (on) SetFont(ScribbleFont.Script); });

      fontS.OnColour = OpenColor.Blue4;
      fontM.OnColour = OpenColor.Blue4;
      fontT.OnColour = OpenColor.Blue4;

      var bar = new Bar(new BarItem[] { fontS, fontM, fontT });
      bar.Style = bar.Style.WithoutCategories();
      return bar;
    }

    internal Bar CreateStyleToolbar()
    {
      var optionStandard = new Nomen("Standard", "Use the standard font.", "Style", "Style", 0);
      var optionBold = new Nomen("Bold", "Use a bold version of the font.", "Style", "Style", 0);
      var optionItalic = new Nomen("Italic", "Use an italic version of the font.", "Style", "Style", 0);

      var iconStandard = AbstractIcon.FromName("FontStyleNone");
      var iconBold = AbstractIcon.FromName("FontStyleBold");
      var iconItalic = AbstractIcon.FromName("FontStyleItalic");

      var fontStandard = new RadioToggle(iconStandard, optionStandard, TextStyle == FontStyle.None, delegate (bool on) { if (on) SetStyle(FontStyle.None); });
      var fontBold = new RadioToggle(iconBold, optionBold, TextStyle == FontStyle.Bold, delegate (bool on) { if (on) SetStyle(FontStyle.Bold); });
      var fontItalic = new RadioToggle(iconItalic, optionItalic, TextStyle == FontStyle.Italic, delegate (bool on) { if (on) SetStyle(FontStyle.Italic); });

      fontStandard.OnColour = OpenColor.Teal4;
      fontBold.OnColour = OpenColor.Teal4;
      fontItalic.OnColour = OpenColor.Teal4;

      var bar = new Bar(new BarItem[] { fontStandard, fontBold, fontItalic });
      bar.ElementHeight = 23;
      bar.Style = bar.Style.WithoutCategories();
      return bar;
    }

    internal Bar CreateAngleToolbar()
    {
      // The slider spans -90 to 90 degrees, a narrower range than the TextAngle setter accepts.
      var uiNumber = new UiNumber(0, TextAngle, -90, 90);
      var slider = new NumberSlider(
        new Nomen("Angle", "Angle of text.", null, null, 0),
        uiNumber,
        delegate (decimal degrees)
        {
          // Decimal Math.Round uses banker's rounding, so 12.6 becomes 13 but 12.5 becomes 12; an
          // unchanged whole angle returns early and adds no undo entry.
          int t = (int)Math.Round(degrees);
          if (TextAngle == t) return;

          // The undo record is added before the property changes, the same order every setter here
          // follows.
          AddUndoRecord("Scribble Angle", new PropertyAction(this, nameof(TextAngle), Effects.ExpireLayout));
          TextAngle = t;
          Attributes.InvalidateLayout();
          OnLayoutChanged();
        });

      slider.Slider.Format = "{0}°";
      slider.Slider.GripColour = OpenColor.Red8;
      // A preset at zero gives the slider a quick way back to level text.
      slider.Slider.AddPreset(decimal.Zero);

      var bar = new Bar(new BarItem[] { slider });
      bar.Style = bar.Style.WithoutCategories();
      return bar;
    }

    internal (Bar text, Bar code, Bar math, Bar computed) CreateColourBars()
    {
      var textBar = CreateColourRow(OpenColor.Family.Lime, OpenColor.Family.Green, OpenColor.Family.Teal, OpenColor.Family.Cyan);
      var codeBar = CreateColourRow(OpenColor.Family.Blue, OpenColor.Family.Indigo, OpenColor.Family.Violet, OpenColor.Family.Grape);
      var mathBar = CreateColourRow(OpenColor.Family.Pink, OpenColor.Family.Red, OpenColor.Family.Orange, OpenColor.Family.Yellow);

      // The single Flat swatch is associated with the three rows through its bundle.
      var compBar = new Bar(new BarItem[]
      {
        new ScribbleColourSwatch(this, OpenColor.Family.Flat, "Standard")
      });
      compBar.Style = compBar.Style.WithoutCategories();
      compBar.Bundle.Associate(textBar);
      compBar.Bundle.Associate(codeBar);
      compBar.Bundle.Associate(mathBar);

      return (textBar, codeBar, mathBar, compBar);
    }

    internal void AssignColour(OpenColor.Family family, bool text, bool code, bool math)
    {
      // An action is built only for each flagged target whose colour differs; if none differs, the
      // method returns with no undo entry and no layout change.
      var actions = new List<Undo.Action>();
      if (text && TextColour != family)
        actions.Add(new PropertyAction(this, nameof(TextColour), Effects.InvalidateLayout));
      if (code && CodeColour != family)
        actions.Add(new PropertyAction(this, nameof(CodeColour), Effects.InvalidateLayout));
      if (math && MathColour != family)
        actions.Add(new PropertyAction(this, nameof(MathColour), Effects.InvalidateLayout));
      if (actions.Count == 0)
        return;

      // All actions go into one undo step; with no document the properties still change but
      // nothing is recorded.
      Document?.Undo.Do(new VerbNoun("Colour", "Scribble"), actions);

      // Every flagged target is assigned, including those that already matched and got no action.
      if (text) TextColour = family;
      if (code) CodeColour = family;
      if (math) MathColour = family;
      OnLayoutChanged();
    }

    internal Font CreateFont()
    {
      return CreateFont(TextFont, TextStyle);
    }

    /// <summary>
    /// Every font is made at the Large size; any value outside the three known fonts falls back to
    /// Sans.
    /// </summary>
    internal static Font CreateFont(ScribbleFont font, FontStyle style)
    {
      switch (font)
      {
        case ScribbleFont.Sans: return StandardFonts.Sans(FontSize.Large, style);
        case ScribbleFont.Mono: return StandardFonts.Mono(FontSize.Large, style);
        case ScribbleFont.Script: return StandardFonts.Script(FontSize.Large, style);
        default: return StandardFonts.Sans(FontSize.Large, style);
      }
    }

    /// <summary>
    /// Bundles the typography font set for this scribble. Text is the user's font, the
    /// 'dark' companion has the italic flag flipped, code is monospace sized to match the
    /// text x-height unless the text is already monospaced.
    /// </summary>
    internal UI.Typography.TeXFonts CreateTypesetFonts()
    {
      var textFamily = CreateFont();

      // The italic flag is flipped and other flags are kept, e.g. Italic becomes None and Bold
      // becomes Bold plus Italic.
      FontStyle darkStyle = TextStyle;
      if (darkStyle.HasFlag(FontStyle.Italic)) darkStyle &= ~FontStyle.Italic;
      else darkStyle |= FontStyle.Italic;
      var darkFamily = CreateFont(TextFont, darkStyle);

      Font codeFamily;
      // Mono text reuses its own font for code; otherwise a mono font in the same style is scaled
      // to the text's x-height.
      if (TextFont == ScribbleFont.Mono)
        codeFamily = textFamily;
      else
        codeFamily = UI.Typography.TeX.FontMatchXHeight(StandardFonts.Mono(FontSize.Large, TextStyle), textFamily.XHeight);

      // All three fonts get black; the order is dark, text, then code.
      return new UI.Typography.TeXFonts(
        darkFamily, Colors.Black,
        textFamily, Colors.Black,
        codeFamily, Colors.Black
      );
    }

    /// <summary>
    /// Natural width the scribble would take at its widest line, in canvas units.
    /// </summary>
    internal float NaturalWidth
    {
      get
      {
        // When the attributes are not ScribbleAttributes, the minimum wrap width stands in as the
        // width.
        var attrs = Attributes as ScribbleAttributes;
        return attrs != null ? attrs.NaturalWidth : MinimumWrapWidth;
      }
    }

    /// <inherited/>
    public override void Expire()
    {
      // Don't expire, doesn't have anything to do!
    }

    /// <inherited/>
    public override Phase Phase
    {
      // The next members make the scribble inert: an irrelevant phase and state, empty solution
      // data and connectivity carrying only its instance id.
      get { return Phase.Irrelevant; }
    }

    /// <inherited/>
    public override SolutionData Compute(Solution solution, CallStack stack)
    {
      // Returns empty data tagged with the solution's id, so the solution still receives a result
      // for this object.
      return SolutionData.Empty(solution.Id);
    }

    /// <inherited/>
    public override ObjectSolutionState State
    {
      get { return ObjectSolutionState.Irrelevant; }
    }

    /// <inherited/>
    public override IObjectConnectivity Connectivity
    {
      get { return new ObjectConnectivity(InstanceId); }
    }
    #endregion

    private void SetFont(ScribbleFont font)
    {
      // Choosing the current font again adds no undo entry and no relayout.
      if (TextFont == font) return;

      AddUndoRecord("Scribble Font", new PropertyAction(this, nameof(TextFont), Effects.ExpireLayout));

      TextFont = font;
      // The cached layout is invalidated before the layout-changed notification is raised.
      Attributes.InvalidateLayout();
      OnLayoutChanged();
    }

    private void SetStyle(FontStyle style)
    {
      if (TextStyle == style) return;

      AddUndoRecord("Scribble Style", new PropertyAction(this, nameof(TextStyle), Effects.ExpireLayout));

      TextStyle = style;
      Attributes.InvalidateLayout();
      OnLayoutChanged();
    }

    /// <summary>
    /// Builds one row with a swatch for each family given, at a height of 16.
    /// </summary>
    private Bar CreateColourRow(params OpenColor.Family[] families)
    {
      var bar = new Bar();
      foreach (var family in families)
      {
        bar.Add(new ScribbleColourSwatch(this, family));
      }

      bar.ElementHeight = 16;
      bar.Style = bar.Style.WithoutCategories();
      return bar;
    }

    private void SetAlignment(ScribbleAlignment alignment, RadioToggle optionW)
    {
      // Returns early even when Justify is chosen with wrapping off, as long as Justify is already
      // set.
      if (TextAlign == alignment) return;

      var actions = new List<Undo.Action>
      {
        new PropertyAction(this, nameof(TextAlign), Effects.ExpireLayout),
      };

      // Justify needs a wrap width, so choosing it while unwrapped also records the WrapWidth
      // change, and both actions share one undo step.
      bool wrapEngaged = alignment == ScribbleAlignment.Justify && !Wrapped;
      if (wrapEngaged)
        actions.Add(new PropertyAction(this, nameof(WrapWidth), Effects.ExpireLayout));

      // With no document the change still happens but no undo entry is recorded.
      Document?.Undo.Do(new VerbNoun("Align", "Scribble"), actions);

      TextAlign = alignment;
      if (wrapEngaged)
      {
        WrapWidth = DefaultWrapWidth;
        // Sets the wrap toggle on to match the new width; the null check allows a missing toggle.
        optionW?.SetState(true);
      }

      Attributes.InvalidateLayout();
      OnLayoutChanged();
    }

    private void SetWrap(bool on)
    {
      // Asking for the current wrap state does nothing, so no empty undo entry is added.
      if (on == Wrapped) return;

      AddUndoRecord("Scribble Wrap", new PropertyAction(this, nameof(WrapWidth), Effects.ExpireLayout));
      // Turning wrap on sets 380; turning it off sets 0, which the setter turns into deleting the
      // key.
      WrapWidth = on ? DefaultWrapWidth : 0f;

      Attributes.InvalidateLayout();
      OnLayoutChanged();
    }
  }
}
