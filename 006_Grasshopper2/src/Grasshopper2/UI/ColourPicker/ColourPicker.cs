/*
 * Implements a self-drawn colour picker that lays out and paints its regions into a context the
 * host supplies: a toolbar of colour models, a diagram for the active model, a formatted colour
 * readout, channel and alpha sliders, and accept/revert buttons. Seven model objects are built
 * once from the initial colour, and one of them is the active model that the diagram, sliders and
 * mouse handling read and write. Every edit flows back as CurrentColour, which raises events,
 * resolves the palette-snapped ImpliedColour again and asks the host to redraw. PerformLayout must
 * run before hit testing, and Draw repeats it on every paint. The nested responder turns mouse
 * gestures into model edits, space switches, screen sampling, context menus and accept/revert
 * clicks, while the last used palette, space, format and snapping state come from a shared
 * settings file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.ColourPicker.Models;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Expressions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Typography;
using GrasshopperIO;
using Color=Eto.Drawing.Color;
using Family=Grasshopper2.Eto.Drawing.OpenColor.Family;

namespace Grasshopper2.UI.ColourPicker
{
  /// <summary>
  /// Provides a control and manager for colour picking.
  /// </summary>
  public sealed class ColourPicker : IResponsive
  {
    /// <summary>
    /// Default diagram size (always a square, usually 300 px).
    /// </summary>
    public const int DiagramSize = 300;

    /// <summary>
    /// Height of the model toolbar.
    /// </summary>
    public const int ToolbarSize = 24;

    /// <summary>
    /// Slider height.
    /// </summary>
    public const int SliderSize = 22;

    /// <summary>
    /// Label height (model name and colour code).
    /// </summary>
    public const int LabelSize = 20;

    /// <summary>
    /// Color sampler box size.
    /// </summary>
    public const int SamplerSize = 24;

    /// <summary>
    /// Button size (swatches, toolbar, etc.).
    /// </summary>
    public const int ButtonSize = 32;

    /// <summary>
    /// Dead space between buttons.
    /// </summary>
    public const int ButtonSpacing = 5;

    internal const int PivotSize = 8;
    
    /// <summary>
    /// Shared by every picker instance, so a choice saved by one picker becomes the default for the
    /// next picker created.
    /// </summary>
    private static readonly SettingsFile _settings = SettingsFile.InDefaultFolder("colourpicker");
    private static readonly Bitmap _oneByOnePixel = new Bitmap(1, 1, PixelFormat.Format32bppRgba);

    /// <summary>
    /// Holds the colour expressed in the current space. Only the constructor assigns it directly;
    /// everywhere else it goes through CurrentColour so that events fire.
    /// </summary>
    private Colour _currentColour;
    /// <summary>
    /// Holds the sRGB result shown on the accept button and used by the copy commands and most
    /// readout formats. It is snapped to a palette entry when DisplayDiscrete is on.
    /// </summary>
    private Color _impliedColour;
    private Space _currentSpace;

    /// <summary>
    /// There is one instance per supported model, each created once. Switching spaces reuses the
    /// same object and its state instead of rebuilding it.
    /// </summary>
    private readonly RgbCube _modelRgb;
    private readonly HsvCube _modelHsv;
    private readonly CmyCube _modelCmy;
    private readonly HspBall _modelHsp;
    private readonly LabCube _modelLab;
    private readonly YxyGram _modelYxy;
    private readonly IconTable _modelIcon;

    /// <summary>
    /// Always refers to one of the seven model fields above; only LoadActiveSpace chooses it, based
    /// on the current space.
    /// </summary>
    private IColourSpace ActiveModel;

    /// <summary>
    /// Paired with _cachedPaletteName; holds the palette that the Palette getter resolved last.
    /// </summary>
    private NamedPalette _cachedPalette;

    /// <summary>
    /// Sliders 0 to 2 follow the three channels of the active model. The alpha slider is filled
    /// from CurrentColour.Alpha in UpdateSliders.
    /// </summary>
    private readonly Slider.Slider _slider0 = new Slider.Slider(new UiNumber(3, 0m));
    private readonly Slider.Slider _slider1 = new Slider.Slider(new UiNumber(3, 0m));
    private readonly Slider.Slider _slider2 = new Slider.Slider(new UiNumber(3, 0m));
    private readonly Slider.Slider _sliderA = new Slider.Slider(new UiNumber(3, 0m));

    /// <summary>
    /// Starts empty, so an empty palette name counts as a cache hit on the first lookup.
    /// </summary>
    private string _cachedPaletteName = String.Empty;

    /// <summary>
    /// Non-null only while a screen sampling gesture is in progress. MouseDrag and MouseUp both
    /// check it before anything else.
    /// </summary>
    private ScreenSampler _screenSampler;
    private readonly IIcon _iconSampler = StandardIcons.ColourPipette((Kel)SpecialColour.Foreground);

    /// <summary>
    /// Press animations of the accept and revert buttons, created finished at value 0.
    /// </summary>
    private Animated<float> _acceptDown = Animators.Finished(0f, Duration.Brief, Motion.Linear);
    private Animated<float> _revertDown = Animators.Finished(0f, Duration.Brief, Motion.Linear);
    private readonly IIcon _undoIcon = new StandardIcons.UndoRedoIcon(true);




    /// <summary>
    /// Create a new picker given the characteristics required.
    /// </summary>
    /// <param name="layout">Layout characteristics.</param>
    /// <param name="colour">Initial colour.</param>
    public ColourPicker(PickerLayout layout, Color colour)
      : this(layout, Colour.FromEto(colour), SuggestSpace(colour), MostRecentPalette, MostRecentDiscrete) { }

    /// <summary>
    /// Colours that parse as a special contextual colour open in the Icon space; all other colours
    /// open in the space used last.
    /// </summary>
    private static Space SuggestSpace(Color colour)
    {
      bool contextual = colour.TryParseSpecialColour() != SpecialColour.None;
      return contextual ? Space.Icon : MostRecentSpace;
    }

    /// <summary>
    /// Create a new picker given the characteristics required.
    /// </summary>
    /// <param name="layout">Layout characteristics.</param>
    /// <param name="colour">Initial colour.</param>
    public ColourPicker(PickerLayout layout, Colour colour)
      : this(layout, colour, colour.Space, MostRecentPalette, MostRecentDiscrete) { }

    /// <summary>
    /// Create a new picker with internal constructor.
    /// </summary>
    /// <param name="layout">Layout characteristics.</param>
    /// <param name="colour">Initial colour.</param>
    /// <param name="space">Initial space.</param>
    /// <param name="palette">Initial palette.</param>
    /// <param name="discrete">Initial state of palette snapping.</param>
    public ColourPicker(PickerLayout layout, Colour colour, Space space, string palette, bool discrete)
    {
      // An alpha slider has no place without channel sliders, so its flag is cleared.
      // ComputeBounds and the layout code then reserve no row for it.
      if (!layout.HasFlag(PickerLayout.ChannelSliders))
        layout &= ~PickerLayout.AlphaSlider;

      // Example: a colour in Cmyk opens in the Cmy model, and a colour in Oklab opens in Lab.
      space = ToSupportedSpace(space);

      Layout = layout;
      InitialColour = colour ?? throw new ArgumentNullException(nameof(colour));
      Format = MostRecentFormat;
      PaletteName = palette;
      DisplayDiscrete = discrete;

      Responder = new PickerResponsive(this);

      // Every model is seeded with InitialColour as given, before any conversion to the chosen
      // space.
      _modelRgb = new RgbCube(InitialColour);
      _modelCmy = new CmyCube(InitialColour);
      _modelHsv = new HsvCube(InitialColour);
      _modelLab = new LabCube(InitialColour);
      _modelHsp = new HspBall(InitialColour);
      _modelYxy = new YxyGram(InitialColour);
      _modelIcon = new IconTable(InitialColour);

      // The field is assigned directly rather than through the Space setter, so no SpaceChanged
      // event fires. That is why LoadActiveSpace must be called here, to pick the model before
      // UpdateSliders reads it.
      _currentSpace = space;
      LoadActiveSpace();
      _currentColour = colour.WithSpace(space);

      // Links all four sliders through the first slider's bundle.
      _slider0.Bundle.Associate(_slider1);
      _slider0.Bundle.Associate(_slider2);
      _slider0.Bundle.Associate(_sliderA);
      UpdateSliders();

      // Computes every region once at the origin, so hit tests work even before the first Draw
      // call.
      PerformLayout(new PointF(0f, 0f));
      AcceptButtonText = "Accept & Close";
      AcceptButtonInfo = "Close the colour picker and keep the currently selected colour.";

      // Runs last because it needs the palette name, snapping flag and current colour that are set
      // above.
      ResolveImpliedColour();
    }
    /// <summary>
    /// Gets a space option based on some other space (used for models without mutable axis weights).
    /// </summary>
    private static Space ToSupportedSpace(Space space)
    {
      // Spaces without a model here fall back to a related supported one; any other value passes
      // through unchanged. As a result, LoadActiveSpace can still meet a space it has no model
      // for.
      switch (space)
      {
        case Space.Hsl:
          return Space.Hsv;

        case Space.Cmyk:
          return Space.Cmy;

        case Space.Xyz:
        case Space.Oklab:
          return Space.Lab;

        case Space.RgbLinear:
          return Space.Rgb;

        default:
          return space;
      }
    }

    /// <summary>
    /// Gets or sets the name of the most recently selected palette.
    /// If no palette has been selected yet (first time running colour picker or palette not found) returns "Standard Full".
    /// </summary>
    public static string MostRecentPalette
    {
      // Stored in the shared settings file under the property's name. When nothing is stored the
      // getter yields "Standard Full".
      get => _settings.Get(nameof(MostRecentPalette), "Standard Full");
      set => _settings.Set(nameof(MostRecentPalette), value);
    }

    /// <summary>
    /// Gets or sets whether colours should be snapped to discrete palette entries,
    /// or flexibly displayed all across the value range.
    /// </summary>
    public static bool MostRecentDiscrete
    {
      get => _settings.Get(nameof(MostRecentDiscrete), false);
      set => _settings.Set(nameof(MostRecentDiscrete), value);
    }

    /// <summary>
    /// Gets or sets the most recently selected colour space.
    /// </summary>
    public static Space MostRecentSpace
    {
      // Stored as an integer and cast back to the enum. A stored value with no matching model
      // reaches LoadActiveSpace and throws there.
      get => (Space)_settings.Get(nameof(MostRecentSpace), 3);
      set => _settings.Set(nameof(MostRecentSpace), (int)value);
    }

    /// <summary>
    /// Gets or sets the most recently selected display format.
    /// </summary>
    public static ColourPickerFormat MostRecentFormat
    {
      // Also stored as an integer; the readout steps through four values in
      // RespondToMouseDownCode.
      get => (ColourPickerFormat)_settings.Get(nameof(MostRecentFormat), 3);
      set => _settings.Set(nameof(MostRecentFormat), (int)value);
    }

    /// <summary>
    /// Raised whenever an event in the sub-content triggers the need for a redraw.
    /// </summary>
    public event EventHandler<EventArgs> DisplayExpired;
    /// <summary>
    /// Hosts repaint on this event, and nearly every state change in the picker ends by raising it.
    /// </summary>
    private void OnDisplayExpired()
    {
      DisplayExpired?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets raised after the currently selected space is modified.
    /// </summary>
    public event EventHandler<BeforeAfterEventArgs<ColourPicker, Space>> SpaceChanged;

    /// <summary>
    /// Gets raised after the current implied colour is modified.
    /// </summary>
    public event EventHandler<BeforeAfterEventArgs<ColourPicker, Color>> ImpliedColourChanged;

    /// <summary>
    /// Gets raised after a colour component is altered in any space.
    /// </summary>
    public event EventHandler<BeforeAfterEventArgs<ColourPicker, Colour>> SpatialColourChanged;

    /// <summary>
    /// Gets raised when the user indicates they want to accept the current colour
    /// and close the (user's) colour picker.
    /// </summary>
    public event EventHandler<EventArgs> ColourAccepted;

    /// <summary>
    /// Gets the layout configuration of this control.
    /// </summary>
    public PickerLayout Layout { get; }

    /// <summary>
    /// Decides whether contextual colour option are displayed in the upper toolbar.
    /// </summary>
    public bool IncludeContextuals => Layout.HasFlag(PickerLayout.ContextualModel);

    /// <summary>
    /// Gets or sets the way in which colour formating appears below the diagram (if this is enabled via <see cref="PickerLayout"/>).
    /// </summary>
    public ColourPickerFormat Format { get; set; }

    /// <summary>
    /// Gets or sets the text to display on the Accept button.
    /// </summary>
    public string AcceptButtonText { get; set; }

    /// <summary>
    /// Gets or sets the info to describe the Accept button.
    /// </summary>
    public string AcceptButtonInfo { get; set; }

    /// <summary>
    /// Gets the colour that was present when the colour picker was initialised.
    /// </summary>
    public Colour InitialColour { get; }

    /// <summary>
    /// Gets the colour as displayed in the current model space.
    /// </summary>
    public Colour CurrentColour
    {
      get => _currentColour;
      private set
      {
        // An equal colour is ignored, so no event or redraw fires when nothing has changed.
        if (_currentColour == value) return;
        var args = new BeforeAfterEventArgs<ColourPicker, Colour>(this, _currentColour, value);
        _currentColour = value;
        // Subscribers run before ResolveImpliedColour. During this event, ImpliedColour therefore
        // still holds the value for the old colour.
        SpatialColourChanged?.Invoke(this, args);

        ResolveImpliedColour();
        OnDisplayExpired();
      }
    }
    private void AssignCurrentColour(Color colour)
    {
      // Converts the Eto colour and defers to the overload below.
      AssignCurrentColour(Colour.FromEto(colour));
    }
    private void AssignCurrentColour(Colour colour)
    {
      // The incoming colour is converted to the current space and pushed into the active model and
      // sliders before CurrentColour is set. The closing OnDisplayExpired call repaints even when
      // the setter returns early because the colour is unchanged.
      colour = colour.WithSpace(Space);
      ActiveModel.SetColour(colour);
      UpdateSliders();

      CurrentColour = colour;

      OnDisplayExpired();
    }

    /// <summary>
    /// Gets the currently implied colour, derived according to the current display mode and selected palette.
    /// In general, the implied colour for snapping will be a named colour from the Palette,
    /// whilst the implied colour for non-snapping will be the same as if the current colour had been translated into sRGB.
    /// Sometimes snapping won't yield an implied colour if the colour in space couldn't be snapped, so the sRGB form can be used.
    /// </summary>
    public Color ImpliedColour
    {
      get => _impliedColour;
      private set
      {
        // ImpliedColourChanged is raised only for a real change.
        if (_impliedColour == value) return;
        var args = new BeforeAfterEventArgs<ColourPicker, Color>(this, _impliedColour, value);
        _impliedColour = value;
        ImpliedColourChanged?.Invoke(this, args);
      }
    }

    /// <summary>
    /// Updates <see cref="ImpliedColour"/> according to selected mode. Must be called any time space, color model or active palette changes.
    /// </summary>
    private void ResolveImpliedColour()
    {
      // Starts from the plain sRGB form of the current colour.
      var impliedColour = CurrentColour.ToEto();

      if (DisplayDiscrete)
      {
        // With snapping on, the palette's matching entry replaces that value; if Find returns
        // null, the sRGB value is kept.
        var snapResult = Palette.Find(impliedColour);
        if (snapResult != null) impliedColour = snapResult.Colour;
      }

      ImpliedColour = impliedColour;
    }
    
    /// <summary>
    /// Gets all colour spaces supported.
    /// </summary>
    public IEnumerable<Space> AvailableSpaces
    {
      // The order here matches the slot positions in ModelButton, and DrawToolbar draws the
      // buttons in this order. Icon appears only when contextual colours are enabled.
      get
      {
        yield return Space.Rgb;
        yield return Space.Hsv;
        yield return Space.Cmy;
        yield return Space.Hsp;
        yield return Space.Lab;
        yield return Space.Yxy;
        if (IncludeContextuals)
          yield return Space.Icon;
      }
    }

    /// <summary>
    /// Grabs an instance of a space based of the Space in question.
    /// </summary>
    public IColourSpace SpaceInstance(Space space)
    {
      // Returns null for a space without a model, whereas LoadActiveSpace throws in that case.
      switch (space)
      {
        case Space.Rgb:
          return _modelRgb;
        
        case Space.Hsv:
          return _modelHsv;
        
        case Space.Cmy:
          return _modelCmy;
        
        case Space.Hsp:
          return _modelHsp;
        
        case Space.Lab:
          return _modelLab;
        
        case Space.Yxy:
          return _modelYxy;
        
        case Space.Icon:
          return _modelIcon;

        default:
          return null;
      }
    }

    /// <summary>
    /// Gets or sets the colour space of thing.
    /// </summary>
    public Space Space
    {
      get => _currentSpace;
      private set
      {
        // Setting the same space again is a no-op and raises nothing.
        if (value == _currentSpace) return;
        var args = new BeforeAfterEventArgs<ColourPicker, Space>(this, _currentSpace, value);
        _currentSpace = value;
        // The newly active model is seeded with the current colour so its diagram shows the same
        // colour. CurrentColour itself is not converted here.
        LoadActiveSpace();
        ActiveModel.SetColour(CurrentColour);

        // In the Icon space, a chosen special colour becomes the current colour. This raises
        // SpatialColourChanged before SpaceChanged.
        if (_currentSpace == Space.Icon && _modelIcon.Special != SpecialColour.None)
          CurrentColour = _modelIcon.Colour;

        UpdateSliders();

        SpaceChanged?.Invoke(this, args);
        OnDisplayExpired();
      }
    }
    /// <summary>
    /// Maps the current space to its model field, then reapplies the palette filter so the new
    /// model honours DisplayDiscrete at once.
    /// </summary>
    private void LoadActiveSpace()
    {
      switch (Space)
      {
        case Space.Rgb:
          ActiveModel = _modelRgb;
          break;
        
        case Space.Hsv:
          ActiveModel = _modelHsv;
          break;
        
        case Space.Cmy:
          ActiveModel = _modelCmy;
          break;
        
        case Space.Lab:
          ActiveModel = _modelLab;
          break;
        
        case Space.Hsp:
          ActiveModel = _modelHsp;
          break;
        
        case Space.Yxy:
          ActiveModel = _modelYxy;
          break;
        
        case Space.Icon:
          ActiveModel = _modelIcon;
          break;

        default:
          // Reached for any space outside the seven supported ones, for instance an integer read
          // back from settings.
          throw new LoggedException("ColourPicker.Space", $"Invalid colour space in picker: {Space}");
      }

      UpdateActiveModelFilter();
    }

    /// <summary>
    /// Reloads the three channel sliders from the active model's channels, and the alpha slider
    /// from CurrentColour.
    /// </summary>
    private void UpdateSliders()
    {
      ActiveModel.GetChannels(out var ch0, out var ch1, out var ch2);
      if (ch0.Ticks < 2 || ch0.Ticks < 2 || ch2.Ticks < 2) return; // ModelIcon's ColourTable doesn't support sliders
      // Handlers are detached while limits are reloaded, so a value change raised during this step
      // cannot feed back into the model.
      _slider0.SliderValueChanged -= SliderValueChanged;
      _slider1.SliderValueChanged -= SliderValueChanged;
      _slider2.SliderValueChanged -= SliderValueChanged;
      _sliderA.SliderValueChanged -= AlphaValueChanged;

      _slider0.SetLimits(ch0);
      _slider1.SetLimits(ch1);
      _slider2.SetLimits(ch2);
      _sliderA.SetLimits(_sliderA.Limits.WithValue((decimal)CurrentColour.Alpha));
      UpdateSliderVisuals();

      _slider0.SliderValueChanged += SliderValueChanged;
      _slider1.SliderValueChanged += SliderValueChanged;
      _slider2.SliderValueChanged += SliderValueChanged;
      _sliderA.SliderValueChanged += AlphaValueChanged;
    }

    /// <summary>
    /// Sets grip shape, grip colour and label format for each space; the alpha slider looks the
    /// same in every space.
    /// </summary>
    private void UpdateSliderVisuals()
    {
      _sliderA.GripDisplay = GripShape.Bar;
      _sliderA.GripColour = SystemColors.Control;
      _sliderA.Format = "α:{0}";
      switch (Space)
      {
        case Space.Rgb:
          _slider0.GripDisplay = GripShape.Bar;
          _slider1.GripDisplay = GripShape.Bar;
          _slider2.GripDisplay = GripShape.Bar;
          
          _slider0.GripColour = Colors.Crimson;
          _slider1.GripColour = Colors.SeaGreen;
          _slider2.GripColour = Colors.Blue;

          _slider0.Format = "R:{0}";
          _slider1.Format = "G:{0}";
          _slider2.Format = "B:{0}";
          break;
        
        case Space.Hsv:
          _slider0.GripDisplay = GripShape.Label;
          _slider1.GripDisplay = GripShape.Bar;
          _slider2.GripDisplay = GripShape.Bar;
          
          _slider0.GripColour = Colors.BlueViolet;
          _slider1.GripColour = Colors.Gold;
          _slider2.GripColour = Colors.DarkGray;

          _slider0.Format = "H:{0}°";
          _slider1.Format = "S:{0}";
          _slider2.Format = "V:{0}";
          break;
        
        case Space.Cmy:
          _slider0.GripDisplay = GripShape.Bar;
          _slider1.GripDisplay = GripShape.Bar;
          _slider2.GripDisplay = GripShape.Bar;
          
          _slider0.GripColour = Colors.DarkTurquoise;
          _slider1.GripColour = Colors.DeepPink;
          _slider2.GripColour = Colors.Gold;

          _slider0.Format = "C:{0}%";
          _slider1.Format = "M:{0}%";
          _slider2.Format = "Y:{0}%";
          break;
        
        case Space.Lab:
          _slider0.GripDisplay = GripShape.Bar;
          _slider1.GripDisplay = GripShape.Label;
          _slider2.GripDisplay = GripShape.Label;
          
          _slider0.GripColour = Colors.DarkGray;
          _slider1.GripColour = Colors.YellowGreen;
          _slider2.GripColour = Colors.Thistle;

          _slider0.Format = "L:{0}";
          _slider1.Format = "A:{0}";
          _slider2.Format = "B:{0}";
          break;
        
        case Space.Hsp:
          _slider0.GripDisplay = GripShape.Label;
          _slider1.GripDisplay = GripShape.Bar;
          _slider2.GripDisplay = GripShape.Bar;
          
          _slider0.GripColour = Colors.BlueViolet;
          _slider1.GripColour = Colors.Gold;
          _slider2.GripColour = Colors.DarkGray;

          _slider0.Format = "H:{2:0.0}°";
          _slider1.Format = "S:{2:0.000}";
          _slider2.Format = "P:{2:0.0}%";
          break;
        
        case Space.Yxy:
          _slider0.GripDisplay = GripShape.Label;
          _slider1.GripDisplay = GripShape.Label;
          _slider2.GripDisplay = GripShape.Bar;
          
          _slider0.GripColour = Colors.YellowGreen;
          _slider1.GripColour = Colors.Thistle;
          _slider2.GripColour = Colors.DarkGray;

          _slider0.Format = "x:{0}";
          _slider1.Format = "y:{0}";
          _slider2.Format = "Y:{0}";
          break;
        
        // Covers the Icon space and any other value; Draw shows no sliders in the Icon space.
        default:
          _slider0.GripDisplay = GripShape.Label;
          _slider1.GripDisplay = GripShape.Label;
          _slider2.GripDisplay = GripShape.Label;
          
          _slider0.GripColour = Colors.DeepPink;
          _slider1.GripColour = Colors.HotPink;
          _slider2.GripColour = Colors.DarkMagenta;

          _slider0.Format = "A:{0}";
          _slider1.Format = "B:{0}";
          _slider2.Format = "C:{0}";
          break;
      }
    }

    /// <summary>
    /// Passes all three channel limits to the model, not only the moved slider's, then reads the
    /// model's colour back as CurrentColour.
    /// </summary>
    private void SliderValueChanged(object sender, SliderEventArgs e)
    {
      var decsig0 = _slider0.Limits;
      var decsig1 = _slider1.Limits;
      var decsig2 = _slider2.Limits;

      ActiveModel.SetChannels(decsig0, decsig1, decsig2);
      CurrentColour = ActiveModel.Colour;
      OnDisplayExpired();
    }
    /// <summary>
    /// Alpha enters through SetColour, using the current colour with its alpha replaced. The
    /// model's resulting colour then becomes current.
    /// </summary>
    private void AlphaValueChanged(object sender, SliderEventArgs e)
    {
      float alpha = (float)_sliderA.Limits.Value;
      ActiveModel.SetColour(CurrentColour.WithAlpha(alpha));
      CurrentColour = ActiveModel.Colour;
      OnDisplayExpired();
    }

    /// <summary>
    /// Gets the palette name configured for this picker.
    /// </summary>
    public string PaletteName
    {
      get;
      private set;
    }
    
    /// <summary>
    /// Gets the currently selected colour palette.
    /// </summary>
    public NamedPalette Palette
    {
      get
      {
        // A null name is treated as an empty one.
        string name = PaletteName ?? String.Empty;

        // Compares against the name resolved last. A hit with nothing cached yet yields the
        // standard core palette.
        if (String.Equals(name, _cachedPaletteName)) // Cache hit!
          return _cachedPalette ?? NamedPalette.StandardCorePalette;
        
        var result = NamedPalette.ImpliedPalette(name);
        // An unknown name returns the core palette without being cached, so it is looked up again
        // on the next call.
        if (result == null) return NamedPalette.StandardCorePalette;

        _cachedPaletteName = name;
        _cachedPalette = result;
        return result;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the colour picker model data is produced by snapping everything to a palette.
    /// </summary>
    public bool DisplayDiscrete { get; set; }

    /// <summary>
    /// Gets the responder object for this colour picker.
    /// </summary>
    public Responses Responder { get; }

    /// <summary>
    /// Gets all child responses.
    /// </summary>
    public IEnumerable<IResponsive> ChildResponsives
    {
      get
      {
        // The four sliders are the picker's only child responders, listed in their vertical layout
        // order.
        yield return _slider0;
        yield return _slider1;
        yield return _slider2;
        yield return _sliderA;
      }
    }

    /// <summary>
    /// Builds one submenu per group of palette colours; clicking an item assigns that colour
    /// through AssignCurrentColour.
    /// </summary>
    private void AppendPaletteToMenu(MenuItemCollection items, NamedPalette palette)
    {
      var colours = palette.Colours.ToArrayUnsafe();
      // Sorts the colour array by name, using the converted names as sort keys for the matching
      // items.
      Array.Sort(colours.Convert(c => c.Name), colours);
      DetermineCategoryLimits(out int hint, out int max);
      // The hint steers the group size, and the maximum computed from the screen height caps it.
      foreach (var group in Prose.GroupValues(colours, c => c.Name, hint, max))
      {
        if (group.IsNullOrEmpty()) continue;

        var childMenu = new ButtonMenuItem { Text = GroupCategoryName(group) };

        // Tracks the initial letter within a group so that a separator is inserted wherever the
        // initial changes.
        char groupCategory = Char.ToUpperInvariant(group[0].Name[0]);

        foreach (var colourEntry in group)
        {
          string visibleName = colourEntry.Name;
          string message = CreateTooltipFriendlyString(colourEntry.Footnote);
          // Secondary and obscure colours get a subscript 2 or 3 on their label and a note in the
          // tooltip; other colours are left unmarked.
          switch (colourEntry.Importance)
          {
            case ColourImportance.Secondary:
              visibleName += "₂";
              message += Environment.NewLine + "(This is a secondary colour.)";
              break;
            case ColourImportance.Obscure:
              visibleName += "₃";
              message += Environment.NewLine + "(This is an obscure colour.)";
              break;
          }

          var colourMenu = new ButtonMenuItem(Cmd.Create(visibleName, message,
            (menuItem, e) => AssignCurrentColour(colourEntry.Colour)))
          {
            Image = CreateColourImage(colourEntry.Colour)
          };

          // The subscript suffix never alters the first character, so the visible name and the
          // plain name share the same initial.
          char nameCategory = Char.ToUpperInvariant(visibleName[0]);
          if (nameCategory != groupCategory)
          {
            childMenu.Items.AddSeparator();
            groupCategory = nameCategory;
          }

          childMenu.Items.Add(colourMenu);
        }

        items.Add(childMenu);
      }
    }

    /// <summary>
    /// Some colour palettes are very long. This prevents them from taking up too much screen space.
    /// </summary>
    private void DetermineCategoryLimits(out int hint, out int max)
    {
      // These fallbacks are used when no screen is found under the mouse.
      hint = 50;
      max = 100;

      var screen = Screen.FromPoint(Mouse.Position);
      if (screen == null) return;

      int screenHeight = (int)screen.WorkingArea.Height;
      // Example: a working area 1080 px high gives max = 1080 / 22 - 3 = 49 - 3 = 46 items, and
      // hint = 23.
      max = screenHeight / ColourPicker.SliderSize - 3;
      hint = (int)(0.5 * max);
    }

    /// <summary>
    /// Builds a "first - last" label for a group. An empty group gives an empty string, and a
    /// single-colour group gives that colour's name.
    /// </summary>
    private static string GroupCategoryName(NamedColour[] colours)
    {
      if (colours.Length == 0) return String.Empty;
      if (colours.Length == 1) return colours[0].Name;

      // The label height constant doubles here as a limit of 20 characters.
      const int maxLen = ColourPicker.LabelSize;
      string first = colours[0].Name;
      string last = colours.Last().Name;

      var font = SystemFonts.Menu();
      // The pixel width of two 12-character words around the separator serves as the width budget
      // for the label.
      float wavgLen = font.MeasureString("XXXXXXXXXXXX - YYYYYYYYYYYY").Width; // Use a sensible measure
      
      while (true)
      {
        string combo = first + " - " + last;
        
        // Labels shorter than 20 characters are accepted without being measured.
        if (combo.Length < maxLen) return combo;

        float wlen = font.MeasureString(combo).Width;
        if (wlen <= wavgLen) return combo; // ← general textual representation does not exceed an average combo length of prefix and suffix

        // Otherwise the longer name loses its last two characters and gains an ellipsis, one
        // character shorter per pass, until one of the two tests passes. Example: "Aquamarine"
        // becomes "Aquamari…".
        if (first.Length > last.Length)
          first = first.Substring(0, first.Length - 2) + "…";
        else
          last = last.Substring(0, last.Length - 2) + "…";
      }
    }

    /// <summary>
    /// The Open Color palette gets a fixed menu instead of the grouping used for other palettes: 13
    /// families, each with shades 0 to 9 built by OpenColor.Create.
    /// </summary>
    private void AppendOpenColorNamesToMenu(MenuItemCollection items)
    {
      var families = new[]
      {
        Family.Gray,
        Family.Red,
        Family.Pink,
        Family.Grape,
        Family.Violet,
        Family.Indigo,
        Family.Blue,
        Family.Cyan,
        Family.Teal,
        Family.Green,
        Family.Lime,
        Family.Yellow,
        Family.Orange
      };

      foreach (var family in families)
      {
        var childMenu = new ButtonMenuItem { Text = family.ToString() };
        for (int i = 0; i < 10; ++i)
        {
          var colour = OpenColor.Create(family, i);
          // The colour variable is declared inside the loop, so each click handler captures its
          // own shade. Example label: "Red 4".
          var colourMenu = new ButtonMenuItem(Cmd.Create($"{family} {i}", null, (menuItem, e) =>
            AssignCurrentColour(colour)))
          {
            Image = CreateColourImage(colour)
          };

          childMenu.Items.Add(colourMenu);
        }

        items.Add(childMenu);
      }
    }

    private static Image CreateColourImage(Color colour)
    {
      // Every menu image gets its own bitmap, so each keeps its own colour.
      var bmp = new Bitmap(1, 1, PixelFormat.Format32bppRgba);
      bmp.SetPixel(0,0, colour);
      return bmp;
    }

    /// <summary>
    /// Rewraps text into lines. Words split on spaces are rejoined with single spaces, and a line
    /// break follows any word that pushes the running count past 80 characters or that already
    /// contains a line break.
    /// </summary>
    private static string CreateTooltipFriendlyString(string text)
    {
      var result = new StringBuilder(text.Length + 20);
      var fragments = text.Split(
        new[] {' '},
        StringSplitOptions.RemoveEmptyEntries);

      int length = 0;
      foreach (var fragment in fragments)
      {
        result.Append(fragment);
        // The count includes the space added after each word and resets to 0 after each break.
        // Example: at a running count of 78, a 5-letter word brings it to 83, so the next word
        // starts a new line.
        length += fragment.Length;

        if (length > 80 || fragment.Contains('\n') || fragment.Contains('\r'))
        {
          result.AppendLine();
          length = 0;
        }
        else
        {
          result.Append(" ");
          length++;
        }
      }

      // Removes the space or line break left after the last word.
      return result.ToString().Trim();
    }

    /// <summary>
    /// Copies exactly the text shown in the readout, in the current format.
    /// </summary>
    private void CopyCurrent(object sender, EventArgs eventArgs)
    {
      Clipboard.Instance.SetString(FormatColour(), String.Empty);
    }
    private void CopyAsHtml(object sender, EventArgs eventArgs)
    {
      // Uses the implied colour; the flag requests alpha in the hex string only when the current
      // colour is not fully opaque.
      string hex = ImpliedColour.ToHex(CurrentColour.Alpha < 1f);
      Clipboard.Instance.SetString(hex, String.Empty);
    }
    private void CopyEtoColor(object sender, EventArgs eventArgs)
    {
      // Uses the unsnapped current colour, so palette snapping has no effect on this copy.
      string cs = CodeBuilder.Cs(CurrentColour.ToEto());
      Clipboard.Instance.SetString(cs, String.Empty);
    }
    private void CopyAsRgba(object sender, EventArgs eventArgs)
    {
      // Uses the byte components of the implied colour, and drops alpha when it is fully opaque.
      // Example: opaque red gives "(255, 0, 0)".
      string red = ImpliedColour.Rb.ToString();
      string green = ", " + ImpliedColour.Gb.ToString();
      string blue = ", " + ImpliedColour.Bb.ToString();
      string alpha = ", " + ImpliedColour.Ab.ToString();
      if (ImpliedColour.A >= 1f) alpha = String.Empty;

      string text = $"({red}{green}{blue}{alpha})";
      Clipboard.Instance.SetString(text, String.Empty);
    }

    /// <summary>
    /// Both display handlers flip snapping, resolve the implied colour again and reapply the model
    /// filter. Neither writes the choice to settings.
    /// </summary>
    private void DisplayContinuousHandler(object sender, EventArgs eventArgs)
    {
      DisplayDiscrete = false;
      ResolveImpliedColour();
      UpdateActiveModelFilter();
      OnDisplayExpired();
    }

    private void DisplayDiscreteHandler(object sender, EventArgs eventArgs)
    {
      DisplayDiscrete = true;
      ResolveImpliedColour();
      UpdateActiveModelFilter();
      OnDisplayExpired();
    }

    /// <summary>
    /// Saves the palette so the next picker opens with it, then refreshes the same way a snapping
    /// change does.
    /// </summary>
    private void SelectNewPalette(string name)
    {
      PaletteName = name;
      MostRecentPalette = name;
      ResolveImpliedColour();
      UpdateActiveModelFilter();
      OnDisplayExpired();
    }
    /// <summary>
    /// The palette filters the model only in discrete mode; otherwise the filter is cleared to
    /// null.
    /// </summary>
    private void UpdateActiveModelFilter()
    {
      if (ActiveModel == null) return;
      var filter = DisplayDiscrete ? Palette : null;
      // Assigns only when the reference differs, so repeated calls leave the model's filter
      // untouched.
      if (!ReferenceEquals(ActiveModel.Filter, filter)) ActiveModel.Filter = filter;
    }

    /// <summary>
    /// Extension/convenience method that allows a display with a given layout to be used independently.
    /// </summary>
    public static Size ComputeBounds(PickerLayout layout)
    {
      // Stacks region heights from top to bottom in the same order as PerformLayout. Example with
      // every flag set: 300 + 29 + 20 + 20 + 66 + 22 + 5 + 32 = 494 px high, and the width is
      // always 300 px.
      int h = ColourPicker.DiagramSize;
      if (layout.HasFlag(PickerLayout.ModelButtons)) h += ColourPicker.ToolbarSize + ColourPicker.ButtonSpacing;
      if (layout.HasFlag(PickerLayout.ModelName)) h += ColourPicker.LabelSize;
      if (layout.HasFlag(PickerLayout.ColourCode)) h += ColourPicker.LabelSize;

      if (layout.HasFlag(PickerLayout.ChannelSliders)) h += 3 * ColourPicker.SliderSize;
      if (layout.HasFlag(PickerLayout.AlphaSlider)) h += ColourPicker.SliderSize;

      if (layout.HasFlag(PickerLayout.AcceptRevert))
      {
        if (layout.HasFlag(PickerLayout.ChannelSliders)) h += ColourPicker.ButtonSpacing;
        h += ColourPicker.ButtonSize;
      }

      return new(ColourPicker.DiagramSize, h);
    }

    /// <summary>
    /// Width of the whole picker in <see cref="Content" /> coordinates.
    /// </summary>
    public int Width => (int)Math.Ceiling(Bounds.Width);
    /// <summary>
    /// Height of the whole picker in <see cref="Content" /> coordinates.
    /// </summary>
    public int Height => (int)Math.Ceiling(Bounds.Height);

    /// <summary>
    /// Gets the bounds of the complete display in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF Bounds { get; private set; }

    /// <summary>
    /// Gets the bounds of the toolbar in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF ModelToolbar { get; private set; }

    /// <summary>
    /// Gets the bounds of a toolbar button for a specific colour model in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF ModelButton(Space space)
    {
      // Splits the toolbar into six equal slots, or seven when contextual colours are shown. For a
      // 300 px toolbar that gives slots of 50 px or about 42.9 px.
      int divider = this.IncludeContextuals ? 7 : 6;

      var area = ModelToolbar;
      area.Width /= divider;

      // Slot indices follow the AvailableSpaces order. Each slot is inset by 3 px, or by 2 px for
      // Icon, and Icon yields an empty rectangle when contextuals are off.
      switch (space)
      {
        case Space.Rgb:
          area.X += 0f * area.Width;
          break;

        case Space.Hsv:
          area.X += 1f * area.Width;
          break;

        case Space.Cmy:
          area.X += 2f * area.Width;
          break;

        case Space.Hsp:
          area.X += 3f * area.Width;
          break;

        case Space.Lab:
          area.X += 4f * area.Width;
          break;

        case Space.Yxy:
          area.X += 5f * area.Width;
          break;

        case Space.Icon:
          if (!this.IncludeContextuals) return RectangleF.Empty;

          area.X += 6f * area.Width;
          area = area.AdjustSides(-2f);
          return area;

        default:
          throw new ArgumentOutOfRangeException(nameof(space), space, null);
      }
      area = area.AdjustSides(-3f);
      return area;
    }

    /// <summary>
    /// Gets the diagram's bounds in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF Diagram { get; private set; }

    /// <summary>
    /// Gets the bounds of the field containing the model name in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF ModelName { get; private set; }

    /// <summary>
    /// Gets the bounds of the field containing the colour data text in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF ColourInfo { get; private set; }

    /// <summary>
    /// Gets the bounds Channel1 slider in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF Channel1 { get; private set; }
    /// <summary>
    /// Gets the bounds Channel2 slider in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF Channel2 { get; private set; }
    /// <summary>
    /// Gets the bounds Channel3 slider in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF Channel3 { get; private set; }
    /// <summary>
    /// Gets the area where the alpha slider resides in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF ChannelA { get; private set; }

    /// <summary>
    /// Gets the bounds of the Accept colour + close button in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF AcceptButton { get; private set; }

    /// <summary>
    /// Gets the bounds of the Revert to initial colour button in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF RevertButton { get; private set; }

    /// <summary>
    /// Gets the bounds of the colour sampler button in <see cref="Content"/> coordinates.
    /// </summary>
    public RectangleF SamplerButton { get; private set; }

    /// <summary>
    /// The area where the magnified screen sample is drawn; it shares its top-left corner with the
    /// sampler button.
    /// </summary>
    private RectangleF SamplerPreview { get; set; }


    /// <summary>
    /// Recalculates locations of boundaries starting at an anchor location.
    /// </summary>
    /// <param name="anchor">Top-left corner.</param>
    public void PerformLayout(PointF anchor)
    {
      // The total size comes from ComputeBounds. Each layout step places its region at y and then
      // advances y, so the call order fixes the vertical order of the regions.
      Bounds = new RectangleF(anchor, ComputeBounds(Layout));
      Responder.RegionBoundary = Bounds;

      float x = Bounds.X;
      float y = Bounds.Y;
      float w = Bounds.Width;

      // A region whose flag is off gets zero height at the current y, and the draw methods use
      // that zero height to skip it.
      LayoutToolbar(x, ref y, w);
      LayoutModelName(x, ref y, w);
      LayoutDiagram(x, ref y, w);
      LayoutColourCode(x, ref y, w);
      LayoutChannelSliders(x, ref y, w);
      LayoutAlphaSlider(x, ref y, w);
      LayoutAcceptButtons(x, ref y, w);
      LayoutPostProcessRegions();
    }

    private void LayoutToolbar(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.ModelButtons))
      {
        // ButtonSpacing / 2 is integer division, so the toolbar sits 2 px below the top while y
        // advances by the full 29 px.
        ModelToolbar = new RectangleF(x, y + ButtonSpacing / 2, w, ToolbarSize);
        y += ToolbarSize + ButtonSpacing;
      }
      else
      {
        ModelToolbar = new RectangleF(x, y, w, 0f);
      }
    }

    private void LayoutModelName(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.ModelName))
      {
        ModelName = new RectangleF(x, y, w, LabelSize);
        y += LabelSize;
      }
      else
      {
        ModelName = new RectangleF(x, y, w, 0f);
      }
    }

    private void LayoutDiagram(float x, ref float y, float w)
    {
      Diagram = new RectangleF(x, y, w, DiagramSize);
      y += DiagramSize;

      // There is no sampler button in the Yxy or Icon spaces; the empty rectangle makes
      // DrawModelDiagram skip the pipette icon.
      if (Space == Space.Yxy || Space == Space.Icon)
      {
        SamplerButton = RectangleF.Empty;
        SamplerPreview = RectangleF.Empty;
      }
      else
      {
        SamplerButton = new RectangleF(x + 5, Diagram.Y + 5, SamplerSize, SamplerSize);
        // The preview is 49 px square (2 × 24 + 1), an odd size.
        SamplerPreview = new RectangleF(x + 5, Diagram.Y + 5, 2 * SamplerSize + 1, 2 * SamplerSize + 1);
      }
    }

    private void LayoutColourCode(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.ColourCode))
      {
        ColourInfo = new RectangleF(x, y, w, LabelSize);
        y += LabelSize;
      }
      else
      {
        ColourInfo = new RectangleF(x, y, w, 0f);
      }
    }

    private void LayoutChannelSliders(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.ChannelSliders))
      {
        Channel1 = new RectangleF(x, y + 0 * SliderSize, w, SliderSize);
        Channel2 = new RectangleF(x, y + 1 * SliderSize, w, SliderSize);
        Channel3 = new RectangleF(x, y + 2 * SliderSize, w, SliderSize);
        y += 3 * SliderSize;
      }
      else
      {
        Channel1 = new RectangleF(x, y, w, 0f);
        Channel2 = new RectangleF(x, y, w, 0f);
        Channel3 = new RectangleF(x, y, w, 0f);
      }
    }

    private void LayoutAlphaSlider(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.AlphaSlider))
      {
        ChannelA = new RectangleF(x, y, w, SliderSize);
        y += SliderSize;
      }
      else
      {
        ChannelA = new RectangleF(x, y, w, 0f);
      }
    }

    private void LayoutAcceptButtons(float x, ref float y, float w)
    {
      if (Layout.HasFlag(PickerLayout.AcceptRevert))
      {
        float left = x;
        // Example with x = 0 and w = 300: right = 299 and pivot = 267, so Accept spans 0 to 267
        // and Revert takes the 32 px at the right. Both buttons are 32 px tall.
        float right = x + w - 1f;
        float pivot = right - ButtonSize;

        // The spacing gap above the buttons is added only when the buttons sit below sliders.
        float top = Layout.HasFlag(PickerLayout.ChannelSliders) ? y + ButtonSpacing : y;
        float bottom = top + ButtonSize - 1f;

        AcceptButton = RectangleF.FromSides(left, top, pivot, bottom);
        RevertButton = RectangleF.FromSides(pivot, top, right, bottom);

        y += ButtonSpacing;
        y += ButtonSize;
      }
      else
      {
        AcceptButton = RectangleF.Empty;
        RevertButton = RectangleF.Empty;
      }
    }

    /// <summary>
    /// Some of the fields stretch right up to the edge of the picker, even though they should be contained in a nested box.
    /// </summary>
    private void LayoutPostProcessRegions()
    {
      // Insets the diagram by 5 px on every side, and each slider row by 2 px on one side only.
      const float edgeRadius = -5f;

      if (Diagram.Height > 0) Diagram = Diagram.AdjustSides(edgeRadius);
      if (Channel1.Height > 0) Channel1 = Channel1.AdjustSides(0, -2f, 0, 0);
      if (Channel2.Height > 0) Channel2 = Channel2.AdjustSides(0, -2f, 0, 0);
      if (Channel3.Height > 0) Channel3 = Channel3.AdjustSides(0, -2f, 0, 0);
      if (ChannelA.Height > 0) ChannelA = ChannelA.AdjustSides(0, -2f, 0, 0);
    }

    private string FormatColour()
    {
      // Every format except model coordinates reads the snapped implied colour.
      var impliedColour = ImpliedColour;

      switch (Format)
      {
        case ColourPickerFormat.ModelCoordinates:
            return ActiveModel.Format;
            
        case ColourPickerFormat.RgbByte:
            return $"sRGB: {impliedColour.Rb:0}, {impliedColour.Gb:0}, {impliedColour.Bb:0}";
            
        case ColourPickerFormat.Hexadecimal:
            return "hex: " + impliedColour.ToHex().Replace("#FF","#"); // ← Assumes alpha 100%
            
        case ColourPickerFormat.Linguistic:
            // Describe returns a distance and writes a code; the code is left-padded to 5
            // characters with non-breaking spaces.
            var distance = Palette.Describe(impliedColour, out string lingcode);
            return distance + " " + lingcode.PadLeft(5, '\u00A0');
            
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Draws all geometry.
    /// </summary>
    /// <param name="context">Context to draw in.</param>
    /// <param name="anchor">Top-left corner.</param>
    public void Draw(Context context, PointF anchor)
    {
      // Layout is recomputed on every paint, so moving the anchor moves the whole picker.
      PerformLayout(anchor);

      var fill = Bounds.AdjustSides(2f); // ← Outset a little
      context.Graphics.FillRectangle(SystemColors.Control, fill);

      DrawToolbar(context);
      DrawModelName(context);
      DrawModelDiagram(context);
      DrawColourCode(context);

      // In the Icon space the slider area shows a help text instead of sliders.
      if (Space == Space.Icon)
      {
        DrawContextualInfo(context);
      }
      else
      {
        DrawChannelSlider(context, Channel1, _slider0);
        DrawChannelSlider(context, Channel2, _slider1);
        DrawChannelSlider(context, Channel3, _slider2);
        DrawChannelSlider(context, ChannelA, _sliderA);
      }

      DrawAcceptButton(context);
      DrawRevertButton(context);
    }

    /// <summary>
    /// Calculates information on how the model should be displayed.
    /// </summary>
    private ColourModelVisuals ModelVisuals()
    {
      // Hsp and Yxy get the full visual treatment; every other space gets the default one.
      if (Space == Space.Hsp || Space == Space.Yxy) return ColourModelVisuals.Full;
        
      return ColourModelVisuals.Default;
    }

    private void DrawToolbar(Context context)
    {
      if (ModelToolbar.Height <= 0) return;
      // The 24 px frame is only a starting value; it is replaced for each button through Modify
      // below.
      var iconContext = new IconContext(context, new RectangleF(0, 0, 24, 24), SystemColors.Control);

      foreach (var space in AvailableSpaces)
      {
        var button = ModelButton(space);
        // Each slot is reduced to a 24 px square around its centre.
        button = RectangleF.FromCenter(button.Center.ToPoint(), new SizeF(ToolbarSize, ToolbarSize));

        // The active space's button gets a translucent grey backer 2 px larger than the icon
        // square.
        if (space == Space)
        {
          var backer = button.AdjustSides(2);
          context.Graphics.FillRectangle(new Color(0, 0, 0, 0.2f), backer);
          context.Graphics.DrawRectangle(new Color(0, 0, 0, 0.4f), backer);
        }

        iconContext = iconContext.Modify(newFrame: button);
        SpaceInstance(space).Icon.Draw(iconContext);
      }
    }

    private void DrawModelName(Context context)
    {
      if (ModelName.Height <= 0) return;
      context.Graphics.DrawCenteredText(ModelName.Center, StandardFonts.Sans(), SystemColors.ControlText.WithA(0.6f), ActiveModel.Nomen.Name);
    }

    private void DrawModelDiagram(Context context)
    {
      if (Diagram.Height <= 0) return;
      var visuals = ModelVisuals();

      // A width over 4 px means the sampler button exists for this space. While sampling is
      // active, the live preview replaces the pipette icon.
      if (SamplerButton.Width > 4f)
      {
        if (_screenSampler == null)
        {
          var iconContext = new IconContext(context, SamplerButton, SystemColors.Control);
          _iconSampler.Draw(iconContext);
        }
        else
        {
          DrawSamplerPreview(context);
        }
      }

      ActiveModel.Draw(context, Diagram, visuals);

      // When the model's visuals report that another frame is needed, the control is asked to
      // schedule a repaint.
      if (visuals.RedrawRequired)
        context.Control?.ScheduleRedraw();
    }

    private void DrawSamplerPreview(Context context)
    {
      var preview = SamplerPreview;
      // Skips the preview when there is no preview area or sampling has just ended.
      if (preview.IsEmpty) return;

      var sampler = _screenSampler;
      if (sampler == null) return;

      Bitmap bmp;
      // Any failure while sampling or drawing skips the preview for this frame, including the
      // border and crosshair below.
      try
      {
        sampler.Sample(Mouse.Position, out bmp);
        context.Graphics.DrawImage(bmp, SamplerPreview);
      }
      catch
      {
        return;
      }

      context.Graphics.DrawRectangle(Colors.Black, SamplerPreview);
      float midX = preview.MiddleX;
      float midY = preview.MiddleY;
      // Draws a crosshair through the centre of the preview, with dots at 1/6, 2/6, 4/6 and 5/6
      // along each line.
      context.Graphics.DrawLine(Colors.Black, midX, preview.Top, midX, preview.Bottom);
      context.Graphics.DrawLine(Colors.Black, preview.Left, midY, preview.Right, midY);

      for (int i = 1; i < 6; ++i)
      {
        if (i == 3) continue; // Don't cover the central crosshair

        float ratio = i / 6f;

        var tL = preview.PointAt(ratio, 0.5f);
        context.Graphics.FillCircle(Colors.Black, new CircleF(tL, 1.2f));

        var lT = preview.PointAt(0.5f, ratio);
        context.Graphics.FillCircle(Colors.Black, new CircleF(lT, 1.2f));
      }
    }

    private void DrawColourCode(Context context)
    {
      var boundary = ColourInfo;
      if (boundary.Height <= 0f) return;

      string text = FormatColour();
      // Text containing 'Δ' is split at that character: the part before it is centred on the left,
      // and the part from Δ onward is drawn dimmer on the right.
      int dim = text.IndexOf('Δ');
      if (dim < 0)
      {
        context.Graphics.DrawCenteredText(ColourInfo.Center, StandardFonts.Sans(),
          SystemColors.ControlText.WithA(0.5f), text);
      }
      else
      {
        string dimension = text.Substring(dim).Trim();
        text = text.Substring(0, dim).Trim();

        var font = StandardFonts.Sans(style: FontStyle.Italic);
        var measureText = ColourInfo;
        boundary = ColourInfo;
        RectangleF left, right;
        // The right part is as wide as the measured Δ text plus 4 px.
        measureText.SplitHorizontal(measureText.Width - font.MeasureString(dimension).Width - 4, out left, out right);

        context.Graphics.DrawCenteredText(left.Center, font,
          SystemColors.ControlText.WithA(0.6f), text);
        context.Graphics.DrawCenteredText(right.Center, font,
          SystemColors.ControlText.WithA(0.3f), dimension);
      }
    }

    /// <summary>
    /// Shows help for the chosen special colour, or a prompt when none is chosen, laid out over the
    /// slider rows.
    /// </summary>
    private void DrawContextualInfo(Context context)
    {
      string text;
      var special = _modelIcon.Special;

      if (special == SpecialColour.None)
        text = "Click on a button to set a contextual colour.";
      else
        text = special.UiInfo();

      // The text area spans from the first channel row to the alpha row, inset by 10 px.
      var field = RectangleF.Union(Channel1, ChannelA).AdjustSides(-10);

      var cache = TeXCache.CreateFromPlainText(text, field, StandardFonts.Sans(), Colors.Black, null, null, null, true);
      cache.RenderTextBoxes(context);
    }

    private void DrawChannelSlider(Context context, RectangleF bounds, Slider.Slider slider)
    {
      if (bounds.Height <= 0f) return;

      // Bounds are assigned on every draw, so each slider follows layout changes.
      slider.Bounds = bounds;
      slider.Draw(context);
    }

    private void DrawAcceptButton(Context context)
    {
      if (AcceptButton.Height <= 0f) return;

      // The two buttons use complementary corner radii. The press animation depresses this slab.
      var boundary = new SlabF(AcceptButton, 6f, new CornerRadii(2, 2, 0, 0)); // Change shape when down
      boundary = boundary.Depress(context.Animate(_acceptDown));

      // The button is shaded with the implied colour, so it shows the colour that accepting will
      // keep.
      var style = new Shade(ImpliedColour.ToUiColour());
      context.Graphics.DrawShape(boundary, style);
      context.Graphics.DrawCenteredText(boundary.Apex.Center, StandardFonts.Sans(), style.Text, AcceptButtonText);
    }

    private void DrawRevertButton(Context context)
    {
      if (RevertButton.Height <= 0f) return;

      var boundary = new SlabF(RevertButton, 6f, new CornerRadii(0, 0, 2, 2)); // Change shape when down
      boundary = boundary.Depress(context.Animate(_revertDown));

      // Revert is shaded with the initial colour that it restores.
      var style = new Shade(InitialColour.ToEto().ToUiColour());
      context.Graphics.DrawShape(boundary, style);
      var iconContext = new IconContext(context, boundary.Apex.AdjustSides(-2), style.Apex);
      _undoIcon.Draw(iconContext);
    }

    /// <summary>
    /// Mouse state machine for the picker, working in content coordinates. A press picks a mode
    /// from the region it hits and captures the mouse, drags act on that mode, and the release
    /// completes the gesture and returns the mode to None.
    /// </summary>
    private sealed class PickerResponsive : Responses
    {
      private enum Mode
      {
        None,
        SamplerDown,
        SamplerMove,
        DiagramDown,
        DiagramMove,
        AcceptDown,
        RevertDown,
      }

      private Mode _mode;
      private readonly ColourPicker Owner;
      /// <summary>
      /// Opaque data that the active model returns on press and that is handed back to it on move
      /// and release.
      /// </summary>
      private object _mouseDownDiagramData;
      private Colour _mouseDownColour;

      public PickerResponsive(ColourPicker owner) 
        : base(CoordinateSystem.Content) => Owner = owner;

      public override Response MouseDown(ResponseMouseArgs e)
      {
        // The alternate button opens menus and the primary button acts; any other button is
        // ignored.
        if (e.Buttons == MouseButtons.Alternate)
          return RespondToMouseDownAlternate(e);

        if (e.Buttons == MouseButtons.Primary)
          return RespondToMouseDownPrimary(e);

        return Response.Ignored;
      }
      private Response RespondToMouseDownAlternate(ResponseMouseArgs e)
      {
        ContextMenu menu = null;
        // Over the readout, the menu offers copy commands. Over the diagram (with a 5 px outset),
        // it offers snapping toggles, a palette choice and the colours of the current palette.
        if (Owner.ColourInfo.Contains(e.ContentLocation))
        {
          menu = new ContextMenu
          {
            Items =
                    {
                        Cmd.Create("Copy current text", "Copy the currently displayed descriptor.", Owner.CopyCurrent),
                        Cmd.Create("Copy as sRGB(A) values", "Copy the current colour as integral (r,g,b[,a]) values.", Owner.CopyAsRgba),
                        Cmd.Create("Copy as C# constructor", "Copy the current colour as an Eto Color constructor.", Owner.CopyEtoColor),
                        Cmd.Create("Copy as HTML hex colour", "Copy the current colour as an HTML hex colour format.", Owner.CopyAsHtml)
                    }
          };
        }
        else if (Owner.Diagram.AdjustSides(5f).Contains(e.ContentLocation))
        {
          menu = new ContextMenu();
          menu.Items.Add(Cmd.CreateCheck("Smooth Colours", "Expose all colours in the model space gamut.", !Owner.DisplayDiscrete, Owner.DisplayContinuousHandler));
          menu.Items.Add(Cmd.CreateCheck("Discrete Colours", "Limit colours to the currently loaded palette.", Owner.DisplayDiscrete, Owner.DisplayDiscreteHandler));
          menu.Items.AddSeparator();

          foreach (var pal in NamedPalette.KnownPaletteNames)
          {
            // The current palette is ticked by a case-insensitive name match.
            menu.Items.Add(Cmd.CreateCheck(pal.Name, pal.Description, String.Equals(pal.Name, Owner.PaletteName, StringComparison.OrdinalIgnoreCase),
              (_, _) => Owner.SelectNewPalette(pal.Name)));
          }

          menu.Items.AddSeparator();
          // Open Color gets its fixed family and shade menu; the check compares by reference
          // against the shared palette instance.
          if (ReferenceEquals(Owner.Palette, NamedPalette.OpenColorPalette))
            Owner.AppendOpenColorNamesToMenu(menu.Items);
          else
            Owner.AppendPaletteToMenu(menu.Items, Owner.Palette);
        }

        // Returns Handled even when the click hit neither region and no menu is shown.
        menu?.Show(null);
        return Response.Handled;
      }
      private Response RespondToMouseDownPrimary(ResponseMouseArgs e)
      {
        // The checks run in this order, so where the outset diagram overlaps a neighbouring
        // region, the earlier check wins.
        if (Owner.ModelToolbar.Contains(e.ContentLocation))
          return RespondToMouseDownSpace(e);

        if (Owner.ColourInfo.Contains(e.ContentLocation))
          return RespondToMouseDownCode();

        if (Owner.Diagram.AdjustSides(5f).Contains(e.ContentLocation))
          return RespondToMouseDownDiagram(e);

        if (Owner.RevertButton.Contains(e.ContentLocation))
          return RespondToMouseDownRevert();

        if (Owner.AcceptButton.Contains(e.ContentLocation))
          return RespondToMouseDownAccept();

        return Response.Ignored;
      }
      private Response RespondToMouseDownSpace(ResponseMouseArgs e)
      {
        // A click between buttons leaves the space unchanged, but the space is still saved below.
        if (Owner.ModelButton(Space.Rgb).Contains(e.ContentLocation))
          Owner.Space = Space.Rgb;
        else if (Owner.ModelButton(Space.Hsv).Contains(e.ContentLocation))
          Owner.Space = Space.Hsv;
        else if (Owner.ModelButton(Space.Cmy).Contains(e.ContentLocation))
          Owner.Space = Space.Cmy;
        else if (Owner.ModelButton(Space.Lab).Contains(e.ContentLocation))
          Owner.Space = Space.Lab;
        else if (Owner.ModelButton(Space.Hsp).Contains(e.ContentLocation))
          Owner.Space = Space.Hsp;
        else if (Owner.ModelButton(Space.Yxy).Contains(e.ContentLocation))
          Owner.Space = Space.Yxy;
        else if (Owner.ModelButton(Space.Icon).Contains(e.ContentLocation))
          Owner.Space = Space.Icon;

        MostRecentSpace = Owner.Space;
        return Response.Handled;
      }
      private Response RespondToMouseDownDiagram(ResponseMouseArgs e)
      {
        // The sampler button lies inside the diagram, so it is tested first; a press on it starts
        // sampling instead of a diagram drag.
        if (Owner.SamplerButton.Contains(e.ContentLocation))
        {
          // Halves the preview size and makes each dimension odd if it comes out even. Example: if
          // halving the 49 px preview yields 24, the size becomes 25.
          var size = (Owner.SamplerPreview.Size * 0.5f).ToSize();
          if (size.Width % 2 == 0) size.Width++;
          if (size.Height % 2 == 0) size.Height++;
          Owner._screenSampler = new ScreenSampler(size);
          return Response.Capture;
        }

        // The model handles the press first, and the data it returns is kept for the drag and
        // release calls.
        _mouseDownDiagramData = Owner.ActiveModel.RespondToMouseDown(e.ContentLocation, e.Buttons);
        _mouseDownColour = Owner.CurrentColour;
        _mode = Mode.DiagramDown;
        Owner.OnDisplayExpired();
        return Response.Capture;
      }
      private Response RespondToMouseDownCode()
      {
        // Each click advances the readout format by one, wrapping from 3 back to 0, and saves the
        // choice.
        int code = (int)Owner.Format + 1;
        if (code > 3) code = 0;

        Owner.Format = (ColourPickerFormat)code;
        MostRecentFormat = Owner.Format;

        Owner.OnDisplayExpired();
        return Response.Handled;
      }
      private Response RespondToMouseDownRevert()
      {
        // Shows the button as pressed; the drag and release handlers later press or lift it again.
        Owner._revertDown += 1;
        _mode = Mode.RevertDown;
        Owner.OnDisplayExpired();
        return Response.Capture;
      }
      private Response RespondToMouseDownAccept()
      {
        Owner._acceptDown += 1;
        _mode = Mode.AcceptDown;
        Owner.OnDisplayExpired();
        return Response.Capture;
      }

      public override Response MouseDrag(ResponseMouseArgs e)
      {
        // An active sampler takes over every drag; otherwise a press on the diagram turns into a
        // move on its first drag.
        if (Owner._screenSampler != null) return RespondToMouseMoveSampler(e);
        if (_mode == Mode.DiagramDown) _mode = Mode.DiagramMove;
        if (_mode == Mode.DiagramMove) return RespondToMouseMoveDiagram(e);
        if (_mode == Mode.AcceptDown || _mode == Mode.RevertDown) return RespondToMouseMoveButtons(e);
        return Response.Ignored;
      }
      private Response RespondToMouseMoveSampler(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          // Samples the screen under the pointer while the primary button is held. Any other
          // button state ends sampling and releases the capture.
          Color colour = Owner._screenSampler.Sample(Mouse.Position, out _);

          Owner.AssignCurrentColour(Colour.FromEto(colour));

          return Response.Handled;
        }

        Owner._screenSampler = null;
        return Response.Release;
      }
      private Response RespondToMouseMoveDiagram(ResponseMouseArgs e)
      {
        Owner.ActiveModel.RespondToMouseMove(_mouseDownDiagramData, e.ContentLocation, e.Buttons, Keyboard.Modifiers);

        // Each drag reads the model's colour back as current and refreshes the sliders.
        Owner.CurrentColour = Owner.ActiveModel.Colour;
        Owner.UpdateSliders();
        Owner.OnDisplayExpired();
        return Response.Handled;
      }
      private Response RespondToMouseMoveButtons(ResponseMouseArgs e)
      {
        // The pressed look follows the pointer: 1 while it is over the button that was pressed, 0
        // when it is dragged off.
        if (_mode == Mode.AcceptDown)
        {
          if (Owner.AcceptButton.Contains(e.ContentLocation))
            Owner._acceptDown += 1f;
          else
            Owner._acceptDown += 0f;
        }

        if (_mode == Mode.RevertDown)
        {
          if (Owner.RevertButton.Contains(e.ContentLocation))
            Owner._revertDown += 1f;
          else
            Owner._revertDown += 0f;
        }

        return Response.Handled;
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        // A release ends sampling first, and the last sampled colour stays current.
        if (Owner._screenSampler != null)
        {
          _mode = Mode.None;
          Owner._screenSampler = null;
          return Response.Release;
        }

        if (_mode == Mode.DiagramDown || _mode == Mode.DiagramMove) return RespondToMouseUpDiagram(e);
        if (_mode == Mode.AcceptDown || _mode == Mode.RevertDown) return RespondToMouseUpButtons(e);
        _mode = Mode.None;

        return Response.Ignored;
      }
      private Response RespondToMouseUpDiagram(ResponseMouseArgs e)
      {
        // The model finishes the gesture before its colour becomes current.
        Owner.ActiveModel.RespondToMouseUp(
          _mouseDownDiagramData,
          e.ContentLocation,
          e.Buttons,
          Keyboard.Modifiers);
        // The gesture data is cleared so the next press starts fresh.
        _mouseDownDiagramData = null;

        _mode = Mode.None;

        Owner.CurrentColour = Owner.ActiveModel.Colour;
        Owner.UpdateSliders();
        Owner.OnDisplayExpired();
        return Response.Release;
      }
      private Response RespondToMouseUpButtons(ResponseMouseArgs e)
      {
        // Both buttons are lifted on every release.
        Owner._acceptDown += 0f;
        Owner._revertDown += 0f;

        // The click fires only if the release happens over the same button the press began on, so
        // dragging off cancels it. The sender is the responder, not the picker.
        if (_mode == Mode.AcceptDown && Owner.AcceptButton.Contains(e.ContentLocation))
          Owner.ColourAccepted?.Invoke(this, EventArgs.Empty);

        // Revert goes through AssignCurrentColour, so the initial colour is converted to the
        // current space and the sliders update.
        if (_mode == Mode.RevertDown && Owner.RevertButton.Contains(e.ContentLocation))
          Owner.AssignCurrentColour(Owner.InitialColour);

        _mode = Mode.None;
        return Response.Release;
      }

      /// <summary>
      /// Keyboard input is never handled.
      /// </summary>
      public override Response KeyDown(KeyEventArgs e) => Response.Ignored;
    }
  }
}
