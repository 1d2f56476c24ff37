/*
 * An interactive colour picker, drawn into a host context and driven by mouse events passed in
 * from outside. It holds one model object per supported colour space and points ActiveModel at the
 * selected one. Slider drags, diagram drags, screen sampling and menu picks all push a colour into
 * that model. The model's colour then becomes CurrentColour, which works out ImpliedColour
 * (snapped to a palette in discrete mode) and raises change events plus DisplayExpired so the host
 * repaints. Draw calls PerformLayout on every paint, and the mouse handlers hit-test against the
 * rectangles from that last layout. Choices of space, palette, discrete mode and text format are
 * kept through static properties backed by a shared settings file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Slider;
using Grasshopper.UI.ColourPicker.Models;
using static Eto.Drawing.OpenColor;
using Grasshopper.Expressions;
using Eto.Typesetting;

namespace Grasshopper.UI.ColourPicker
{
    /// <summary>
    /// User interface for selecting colours.
    /// </summary>
    public sealed class ColourPicker : AbstractInteraction
    {
        internal const int PivotSize = 8;
        /// <summary>
        /// Shared by every picker instance. The static MostRecent* properties read and write their
        /// keys here, so a choice made in one picker becomes the default for the next one created.
        /// </summary>
        private static readonly SettingsFile _settings = SettingsFile.InDefaultFolder("colourpicker");
        private static readonly Bitmap _oneByOnePixel = new Bitmap(1, 1, PixelFormat.Format32bppRgba);

        /// <summary>
        /// Tracks which press is in progress, so that move and up events are sent to the handler
        /// that matches the earlier mouse down.
        /// </summary>
        private enum Mode
        {
            None,
            SamplerDown,
            SamplerMove,
            DiagramDown,
            DiagramMove,
            AcceptDown,
            RevertDown
        }

        /// <summary>
        /// The selected colour, tagged with the active space. After construction it changes only
        /// through the CurrentColour setter, so that change events and implied-colour resolution
        /// always run.
        /// </summary>
        private Colour _currentColour;
        /// <summary>
        /// The Eto colour shown to the user. ResolveImpliedColour sets it to CurrentColour, or to
        /// the nearest palette entry in discrete mode.
        /// </summary>
        private Color _impliedColour;
        private Space _currentSpace;
        private readonly RgbCube _modelRgb;
        private readonly HsvCube _modelHsv;
        private readonly CmyCube _modelCmy;
        private readonly HspBall _modelHsp;
        private readonly LabCube _modelLab;
        private readonly YxyGram _modelYxy;
        private readonly IconTable _modelIcon;
        /// <summary>
        /// Always refers to one of the seven model fields above. LoadActiveSpace chooses it from
        /// Space; it is never a separate instance.
        /// </summary>
        private IColourSpace ActiveModel;
        private NamedPalette _cachedPalette;
        private Mode _mode;
        /// <summary>
        /// An opaque object returned by ActiveModel.RespondToMouseDown when the diagram is pressed.
        /// It is handed back on every move and on release, then set to null.
        /// </summary>
        private object _mouseDownDiagramData;
        private Colour _mouseDownColour;
        /// <summary>
        /// The first three sliders follow the active model's channels in order. _sliderA carries
        /// alpha only: UpdateSliders replaces just its value and keeps its limits.
        /// </summary>
        private readonly Slider _slider0 = new Slider(new UiNumber(3, decimal.One, decimal.Zero, decimal.One));
        private readonly Slider _slider1 = new Slider(new UiNumber(3, decimal.One, decimal.Zero, decimal.One));
        private readonly Slider _slider2 = new Slider(new UiNumber(3, decimal.One, decimal.Zero, decimal.One));
        private readonly Slider _sliderA = new Slider(new UiNumber(3, decimal.One, decimal.Zero, decimal.One));
        private string _cachedPaletteName = string.Empty;
        /// <summary>
        /// Drawn in the sampler button corner of the diagram whenever no screen sampling is in
        /// progress.
        /// </summary>
        private readonly IIcon _iconSampler = StandardIcons.ColourPipette((Kel)SpecialColour.Foreground);
        /// <summary>
        /// Non-null only while a screen sampling drag is running. The move and up handlers test
        /// this field before they look at _mode.
        /// </summary>
        private ScreenSampler _screenSampler;
        /// <summary>
        /// Animated press depths for the two buttons. The mouse handlers add 1.0 or 0.0 to them,
        /// and the draw methods pass them to context.Animate to depress the button slabs.
        /// </summary>
        private Animated<float> _acceptDown = Animators.Finished(0.0F, Duration.Brief);
        private Animated<float> _revertDown = Animators.Finished(0.0F, Duration.Brief);
        private readonly IIcon _undoIcon = new StandardIcons.UndoRedoIcon(true);

        /// <summary>
        /// Create a colour picker based on the specified flags.
        /// </summary>
        /// <param name="layout">Layout-type flags.</param>
        /// <param name="colour">Initial colour.</param>
        [Pure]
        public ColourPicker([NotNull] PickerLayout layout, [NotNull] Color colour)
            : this(layout, Colour.FromEto(colour), SuggestSpace(colour), MostRecentPalette, MostRecentDiscrete)
        {
        }

        /// <summary>
        /// Colours that parse as a special contextual colour open in Icon space; all others open in
        /// the space the user chose most recently.
        /// </summary>
        private static Space SuggestSpace([NotNull] Color colour)
        {
            return colour.TryParseSpecialColour() == SpecialColour.None ? MostRecentSpace : Space.Icon;
        }

        [Pure]
        public ColourPicker([NotNull] PickerLayout layout, [NotNull] Colour colour)
            : this(layout, colour, colour.Space, MostRecentPalette, MostRecentDiscrete)
        {
        }

        /// <summary>
        /// The main constructor. The other two supply the space, palette name and discrete flag,
        /// using saved settings where they have no value of their own.
        /// </summary>
        [Pure]
        public ColourPicker
        (
            [NotNull] PickerLayout layout,
            [NotNull] Colour colour,
            Space space,
            [CanBeNull] string palette,
            bool discrete
        )
        : base("UI.Colour.ColourPicker//Colour picker interface")
        {
            // ComputeBounds reserves an alpha row whenever AlphaSlider is set. Clearing the flag
            // here keeps an alpha row from being reserved when there are no channel sliders.
            if (!layout.HasFlag(PickerLayout.ChannelSliders)) layout &= ~PickerLayout.AlphaSlider; // Shed irrelevant flags!

            // Special cases:
            space = ToSupportedSpace(space);

            Layout = layout;
            InitialColour = colour ?? throw new ArgumentNullException(nameof(colour));
            Format = MostRecentFormat;
            PaletteName = palette;
            DisplayDiscrete = discrete;

            // All seven models start from the initial colour, and all of them must exist before
            // LoadActiveSpace can point ActiveModel at one.
            _modelRgb = new RgbCube(InitialColour);
            _modelCmy = new CmyCube(InitialColour);
            _modelHsv = new HsvCube(InitialColour);
            _modelLab = new LabCube(InitialColour);
            _modelHsp = new HspBall(InitialColour);
            _modelYxy = new YxyGram(InitialColour);
            _modelIcon = new IconTable(InitialColour);
            _currentSpace = space;
            // Must run before UpdateSliders, which reads channels from ActiveModel. It also
            // applies the palette filter, which depends on PaletteName and DisplayDiscrete set
            // above.
            LoadActiveSpace();
            // Written to the field directly, not through the property, so no SpatialColourChanged
            // or DisplayExpired is raised during construction.
            _currentColour = colour.WithSpace(space);

            _slider0.Bundle.Associate(_slider1);
            _slider0.Bundle.Associate(_slider2);
            _slider0.Bundle.Associate(_sliderA);
            // Fills the sliders from the active model and attaches the value-changed handlers for
            // the first time.
            UpdateSliders();

            this.AddChild(_slider0);
            this.AddChild(_slider1);
            this.AddChild(_slider2);
            this.AddChild(_sliderA);
            // Lays out at the origin so hit rectangles exist before the first Draw, which lays out
            // again at the real anchor.
            PerformLayout(new PointF(0.0f, 0.0f));

            AcceptButtonText = "Accept & Close";
            AcceptButtonInfo = "Close the colour picker and keep the currently selected colour.";

            // ImpliedColour depends on CurrentColour, DisplayDiscrete and the palette, so it can
            // only be resolved after all of them are set.
            ResolveImpliedColour();
        }

        /// <summary>
        /// Maps spaces that have no model here to a related supported one, for example Hsl to Hsv
        /// and Cmyk to Cmy. Any other value passes through unchanged; a value with no model makes
        /// LoadActiveSpace throw.
        /// </summary>
        private static Space ToSupportedSpace(Space space)
        {
            switch (space)
            {
                case Space.Hsl: return Space.Hsv;
                case Space.Cmyk: return Space.Cmy;
                case Space.Xyz: return Space.Lab;
                case Space.RgbLinear: return Space.Rgb;
                default: return space;
            }
        }

        public static string MostRecentPalette
        {
            get
            {
                // Falls back to the "Standard Full" palette name when nothing has been saved yet.
                return _settings.Get("MostRecentPalette", "Standard Full");
            }
            set
            {
                _settings.Set("MostRecentPalette", value);
            }
        }

        public static bool MostRecentDiscrete
        {
            get
            {
                return _settings.Get("MostRecentDiscrete", false);
            }
            set
            {
                _settings.Set("MostRecentDiscrete", value);
            }
        }

        public static Space MostRecentSpace
        {
            get
            {
                // Saved as an integer and cast back to Space on read. The saved value is not
                // checked against the supported spaces here.
                return (Space)_settings.Get("MostRecentSpace", 3);
            }
            set
            {
                _settings.Set("MostRecentSpace", (int)value);
            }
        }

        public static ColourPickerFormat MostRecentFormat
        {
            get
            {
                // Saved as an integer, like MostRecentSpace. RespondToMouseDownCode keeps the
                // values it writes in the range 0 to 3.
                return (ColourPickerFormat)_settings.Get("MostRecentFormat", 3);
            }
            set
            {
                _settings.Set("MostRecentFormat", (int)value);
            }
        }

        /// <summary>
        /// Raised after every change that affects what Draw would produce: colour, space, format,
        /// palette, press state and diagram drags.
        /// </summary>
        public event EventHandler<EventArgs> DisplayExpired;
        private void OnDisplayExpired()
        {
            DisplayExpired?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Fired when the model space is changed.
        /// </summary>
        public event EventHandler<BeforeAfterEventArgs<ColourPicker, Space>> SpaceChanged;
        /// <summary>
        /// Fired when an accessible colour is changed.
        /// </summary>
        public event EventHandler<BeforeAfterEventArgs<ColourPicker, Color>> ImpliedColourChanged;
        /// <summary>
        /// Fired when the currently selected (hypothetical) colour is changed.
        /// </summary>
        public event EventHandler<BeforeAfterEventArgs<ColourPicker, Colour>> SpatialColourChanged;
        /// <summary>
        /// Fired when the user accepts the current selection.
        /// </summary>
        public event EventHandler<EventArgs> ColourAccepted;


        public PickerLayout Layout
        {
            get;
        }

        /// <summary>
        /// Gets whether or not the 'contextual' model is presented.
        /// </summary>
        public bool IncludeContextuals
        {
            get
            {
                return Layout.HasFlag(PickerLayout.ContextualModel);
            }
        }

        /// <summary>
        /// Gets or sets the textual formatting of the colour.
        /// </summary>
        public ColourPickerFormat Format { get; set; }

        public string AcceptButtonText { get; set; }
        public string AcceptButtonInfo { get; set; }

        /// <summary>
        /// Gets the initial colour set in the picker.
        /// </summary>
        public Colour InitialColour { get; }

        /// <summary>
        /// Gets the current colour of this picker.
        /// </summary>
        [Pure]
        public Colour CurrentColour
        {
            [DebuggerStepThrough]
            get
            {
                return _currentColour;
            }
            [DebuggerStepThrough]
            private
            set
            {
                // This guard means that repeated model read-backs during a drag raise no events
                // unless the colour actually changed.
                if (_currentColour == value)
                    return;

                // The args are built before the field is overwritten, so subscribers receive the
                // previous colour as the before value.
                var args = new BeforeAfterEventArgs<ColourPicker, Colour>(this, _currentColour, value);
                _currentColour = value;
                SpatialColourChanged?.Invoke(this, args);

                // Runs after SpatialColourChanged, so handlers of that event still see the
                // previous ImpliedColour.
                ResolveImpliedColour();

                OnDisplayExpired();
            }
        }

        /// <summary>
        /// Set the hypothetical colour and propagate the changes.
        /// </summary>
        private void AssignCurrentColour(Color colour)
        {
            AssignCurrentColour(Colour.FromEto(colour));
        }

        /// <summary>
        /// Entry point for colours that come from outside the active model: the screen sampler,
        /// palette menus and revert. The colour goes into the model first, so UpdateSliders can
        /// read the new channels before CurrentColour announces the change.
        /// </summary>
        private void AssignCurrentColour(Colour colour)
        {
            // Retagging with the current space keeps a sampled or palette colour from switching
            // the picker to another space.
            colour = colour.WithSpace(Space); // Preserve the current space when updating.
            ActiveModel.SetColour(colour);
            UpdateSliders();
            CurrentColour = colour; // This will propagate changes and display updates!
            // Still raised when the setter returned early because the colour was unchanged, so a
            // repaint is always requested.
            OnDisplayExpired();
        }

        /// <summary>
        /// Gets the representative Eto colour currently displayed to the user.
        /// In a continuous space, this will be the Eto representation for the
        /// current colour, but in a discrete space it will correspond to the
        /// colour that most closely matches the current colour selection.
        /// </summary>
        [Pure]
        public Color ImpliedColour
        {
            [DebuggerStepThrough]
            get
            {
                return _impliedColour;
            }
            [DebuggerStepThrough]
            private
            set
            {
                if (_impliedColour == value)
                    return;

                var args = new BeforeAfterEventArgs<ColourPicker, Color>(this, _impliedColour, value);
                _impliedColour = value;
                ImpliedColourChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Example: in discrete mode, if the current colour is close to a palette entry,
        /// Palette.Find returns that entry and its colour is shown. If Find returns null, the
        /// continuous colour is kept.
        /// </summary>
        private void ResolveImpliedColour()
        {
            Color c = CurrentColour.ToEto();

            if (DisplayDiscrete)
            {
                NamedColour matched = Palette.Find(c);
                if (matched != null)
                    c = matched.Colour;
            }

            ImpliedColour = c;
        }

        /// <summary>
        /// Enumerate the available spaces that this picker instance supports.
        /// </summary>
        [NotNull, ItemNotNull]
        public IEnumerable<Space> AvailableSpaces
        {
            // The order here matches the button order ModelButton uses. Icon is offered only when
            // the layout has the ContextualModel flag.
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
        /// Returns null for spaces without a model here, such as Hsl. DrawToolbar calls it only for
        /// spaces listed by AvailableSpaces.
        /// </summary>
        [CanBeNull]
        public IColourSpace SpaceInstance(Space space)
        {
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
        /// Gets the colour model currently active in this picker.
        /// </summary>
        public Space Space
        {
            get
            {
                return _currentSpace;
            }
            private set
            {
                if (value == _currentSpace)
                    return;

                var args = new BeforeAfterEventArgs<ColourPicker, Space>(this, _currentSpace, value);
                _currentSpace = value;
                // The new model is pointed at first and then synchronised with CurrentColour, so
                // it shows the current selection and not the colour it held when last active.
                LoadActiveSpace();

                ActiveModel.SetColour(CurrentColour);
                // After SetColour, if the icon model recognises the colour as a special contextual
                // colour, its own colour replaces CurrentColour so the special value is what gets
                // reported.
                if (_currentSpace == Space.Icon && _modelIcon.Special != SpecialColour.None)
                {
                    CurrentColour = _modelIcon.Colour;
                }
                UpdateSliders();

                // Raised only after the model, colour and sliders all reflect the new space.
                SpaceChanged?.Invoke(this, args);
                OnDisplayExpired();
            }
        }

        /// <summary>
        /// Throws for any space that has no model. It ends by reapplying the palette filter so the
        /// newly active model is filtered like the previous one.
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
                    throw new LoggedException(nameof(ColourPicker) + "." + nameof(Space),
                        string.Format("Invalid colour space in picker: {0}", Space));
            }
            UpdateActiveModelFilter();
        }

        private void UpdateSliders()
        {
            UiNumber ch0, ch1, ch2;
            // Channel values come from the active model; the sliders never keep their own copy of
            // the colour.
            ActiveModel.GetChannels(out ch0, out ch1, out ch2);

            // If any channel has fewer than two ticks, all four sliders, including alpha and the
            // visuals, keep their previous limits.
            if (ch0.Ticks < 2 || ch1.Ticks < 2 || ch2.Ticks < 2) return;

            // The handlers are detached while the limits are written, so these programmatic
            // updates are not handled as user edits that would push values back into the model.
            _slider0.SliderValueChanged -= SliderValueChanged;
            _slider1.SliderValueChanged -= SliderValueChanged;
            _slider2.SliderValueChanged -= SliderValueChanged;
            _sliderA.SliderValueChanged -= AlphaValueChanged;
            _slider0.SetLimits(ch0);
            _slider1.SetLimits(ch1);
            _slider2.SetLimits(ch2);
            // The alpha slider keeps its own range and takes only its value from the current
            // colour's alpha.
            _sliderA.SetLimits(_sliderA.Limits.WithValue((decimal)CurrentColour.Alpha));
            UpdateSliderVisuals();
            // The handlers are attached again only after every slider has its new limits.
            _slider0.SliderValueChanged += SliderValueChanged;
            _slider1.SliderValueChanged += SliderValueChanged;
            _slider2.SliderValueChanged += SliderValueChanged;
            _sliderA.SliderValueChanged += AlphaValueChanged;
        }

        /// <summary>
        /// Sets the grip shape, grip colour and label format per space. Icon space falls to the
        /// default branch.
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
        /// Shared by the three channel sliders. It reads all three sliders, whichever one moved,
        /// sets them together on the model, and reads the resulting colour back from the model.
        /// </summary>
        private void SliderValueChanged(object sender, SliderEventArgs e)
        {
            var ch0 = _slider0.Limits;
            var ch1 = _slider1.Limits;
            var ch2 = _slider2.Limits;

            ActiveModel.SetChannels(ch0, ch1, ch2);
            CurrentColour = ActiveModel.Colour;

            OnDisplayExpired();
        }

        private void AlphaValueChanged(object sender, SliderEventArgs e)
        {
            // Alpha is not one of the model's three channels, so it is applied by setting the
            // whole colour with the new alpha and then reading the model's colour back.
            var alpha = (float)_sliderA.Limits.Value;

            ActiveModel.SetColour(CurrentColour.WithAlpha(alpha));
            CurrentColour = ActiveModel.Colour;

            OnDisplayExpired();
        }

        /// <summary>
        /// Gets the named palette selected by the user in this picker.
        /// </summary>
        public string PaletteName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the collection of palette definitions known to this picker.
        /// </summary>
        [NotNull]
        public NamedPalette Palette
        {
            get
            {
                // The cache is keyed by name. A name that ImpliedPalette cannot resolve returns
                // the empty palette without being cached, so it is looked up again on the next
                // access.
                string name = PaletteName ?? string.Empty;
                // The cache starts with an empty name and a null palette, so an empty name returns
                // the empty palette here.
                if (string.Equals(name, _cachedPaletteName)) return _cachedPalette ?? NamedPalette.EmptyPalette;

                NamedPalette pal = NamedPalette.ImpliedPalette(name);
                if (pal == null) return NamedPalette.EmptyPalette;

                _cachedPaletteName = name;
                _cachedPalette = pal;
                return pal;
            }
        }

        /// <summary>
        /// Gets or sets whether only discrete colours are acceptable as inputs.
        /// </summary>
        public bool DisplayDiscrete
        {
            get;
            set;
        }

        /// <summary>
        /// Only a pure alternate or pure primary press is handled here; any other button
        /// combination goes to the base class.
        /// </summary>
        public override Response RespondToMouseDown(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Alternate) return RespondToMouseDownAlternate(e);
            if (e.Buttons == MouseButtons.Primary) return RespondToMouseDownPrimary(e);

            return base.RespondToMouseDown(e);
        }

        private Response RespondToMouseDownAlternate(MouseEventArgs e)
        {
            // The colour text row opens a menu of copy commands. The diagram area opens the
            // smooth/discrete toggle, the palette list and the current palette's colours.
            if (ColourInfo.Contains(e.Location))
            {
                var menu = new ContextMenu
                {
                    Items =
                    {
                        Cmd.Create("Copy current text", "Copy the currently displayed descriptor.", CopyCurrent),
                        Cmd.Create("Copy as sRGB(A) values", "Copy the current colour as integral (r,g,b[,a]) values.", CopyAsRgba),
                        Cmd.Create("Copy as C# constructor", "Copy the current colour as an Eto Color constructor.", CopyEtoColor),
                        Cmd.Create("Copy as HTML hex colour", "Copy the current colour as an HTML hex colour format.", CopyAsHtml)
                    }
                };

                menu.Show();
            }
            else if (Diagram.AdjustSides(5.0f).Contains(e.Location))
            {
                var menu = new ContextMenu();
                menu.Items.Add(Cmd.CreateCheck("Smooth Colours", "Expose all colours in the model space gamut.", !DisplayDiscrete, DisplayContinuousHandler));
                menu.Items.Add(Cmd.CreateCheck("Discrete Colours", "Limit colours to the currently loaded palette.", DisplayDiscrete, DisplayDiscreteHandler));
                menu.Items.AddSeparator();
                // The palette that matches PaletteName, ignoring case, is shown checked. Each
                // lambda captures its own pal because the foreach variable is fresh on every pass.
                foreach (var pal in NamedPalette.KnownPaletteNames)
                    menu.Items.Add(Cmd.CreateCheck(pal.Item1, pal.Item2, string.Equals(pal.Item1, PaletteName, StringComparison.OrdinalIgnoreCase), (s, a) => SelectNewPalette(pal.Item1)));
                menu.Items.AddSeparator();
                // Palette returns the cached instance, so a reference comparison finds the
                // OpenColor palette. That palette gets family submenus instead of name-sorted
                // groups.
                if (ReferenceEquals(Palette, NamedPalette.OpenColorPalette))
                {
                    AppendOpenColorNamesToMenu(menu.Items);
                }
                else
                {
                    AppendPaletteToMenu(menu.Items, Palette);
                }

                menu.Show();
            }

            // Reported as handled even when the click hit neither region and no menu was shown.
            return Response.Handled;
        }

        private Response RespondToMouseDownPrimary(MouseEventArgs e)
        {
            // The first region containing the point wins, so the order of these tests settles any
            // overlap, for example between the diagram and the sampler button inside it.
            if (ModelToolbar.Contains(e.Location)) return RespondToMouseDownSpace(e);
            if (ColourInfo.Contains(e.Location)) return RespondToMouseDownCode();
            if (Diagram.AdjustSides(5.0f).Contains(e.Location)) return RespondToMouseDownDiagram(e);
            if (RevertButton.Contains(e.Location)) return RespondToMouseDownRevert();
            if (AcceptButton.Contains(e.Location)) return RespondToMouseDownAccept();

            return base.RespondToMouseDown(e);
        }

        private Response RespondToMouseDownSpace(MouseEventArgs e)
        {
            // A click in a gap between buttons matches none of them and leaves Space unchanged,
            // but MostRecentSpace is still written below.
            if (ModelButton(Space.Rgb).Contains(e.Location))
                Space = Space.Rgb;
            else if (ModelButton(Space.Hsv).Contains(e.Location))
                Space = Space.Hsv;
            else if (ModelButton(Space.Cmy).Contains(e.Location))
                Space = Space.Cmy;
            else if (ModelButton(Space.Lab).Contains(e.Location))
                Space = Space.Lab;
            else if (ModelButton(Space.Hsp).Contains(e.Location))
                Space = Space.Hsp;
            else if (ModelButton(Space.Yxy).Contains(e.Location))
                Space = Space.Yxy;
            else if (ModelButton(Space.Icon).Contains(e.Location))
                Space = Space.Icon;

            MostRecentSpace = Space;
            return Response.Handled;
        }

        private Response RespondToMouseDownDiagram(MouseEventArgs e)
        {
            if (SamplerButton.Contains(e.Location))
            {
                // The sample size is half the preview size and is made odd in each dimension, so
                // the sample has a centre pixel. For example, a halved width of 24 becomes 25.
                var sampleSize = (SamplerPreview.Size * 0.5f).ToSize();
                if (sampleSize.Width % 2 == 0) ++sampleSize.Width;
                if (sampleSize.Height % 2 == 0) ++sampleSize.Height;
                _screenSampler = new ScreenSampler(sampleSize);
                // _mode is not changed for sampling; a non-null _screenSampler is what routes the
                // following move and up events.
                return Response.Capture;
            }

            // The model returns its own drag state, which is held here until release. _mode starts
            // at DiagramDown and turns into DiagramMove on the first move.
            _mouseDownDiagramData = ActiveModel.RespondToMouseDown(e.Location, e.Buttons);
            _mouseDownColour = CurrentColour;
            _mode = Mode.DiagramDown;

            OnDisplayExpired();
            return Response.Capture;
        }

        private Response RespondToMouseDownCode()
        {
            // Cycles through four format values. For example, 3 increments to 4, which wraps to 0,
            // and the new value is saved for future pickers.
            int z = (int)Format;
            ++z;
            if (z > 3)
                z = 0;
            Format = (ColourPickerFormat)z;
            MostRecentFormat = Format;
            OnDisplayExpired();
            return Response.Handled;
        }

        /// <summary>
        /// Pressing only depresses the button and captures the mouse; whether Revert or Accept acts
        /// is decided on release.
        /// </summary>
        private Response RespondToMouseDownRevert()
        {
            _revertDown += 1.0f;
            _mode = Mode.RevertDown;
            OnDisplayExpired();

            return Response.Capture;
        }

        private Response RespondToMouseDownAccept()
        {
            _acceptDown += 1.0f;
            _mode = Mode.AcceptDown;
            OnDisplayExpired();

            return Response.Capture;
        }

        public override Response RespondToMouseMove(MouseEventArgs e)
        {
            // The sampler is checked first because it is active without any _mode. A diagram press
            // turns into a drag on its first move.
            if (_screenSampler != null) return RespondToMouseMoveSampler(e);
            if (_mode == Mode.DiagramDown) _mode = Mode.DiagramMove;
            if (_mode == Mode.DiagramMove) return RespondToMouseMoveDiagram(e);
            if (_mode == Mode.AcceptDown || _mode == Mode.RevertDown) return RespondToMouseMoveButtons(e);

            return base.RespondToMouseMove(e);
        }

        private Response RespondToMouseMoveSampler(MouseEventArgs e)
        {
            // While the primary button is held, the pixel under the global screen mouse position,
            // not e.Location, becomes the current colour. A move without the primary button ends
            // sampling and releases capture.
            if (e.Buttons == MouseButtons.Primary)
            {
                Bitmap sample;
                // Only the single centre pixel is used here; DrawSamplerPreview takes its own
                // sample for the magnified view.
                var singlePixel = _screenSampler.Sample(Mouse.Position, out sample);
                AssignCurrentColour(Colour.FromEto(singlePixel));
                return Response.Handled;
            }

            _screenSampler = null;
            return Response.Release;
        }

        private Response RespondToMouseMoveDiagram(MouseEventArgs e)
        {
            // Keyboard modifiers are passed so the model can vary its drag behaviour. The colour
            // is read back and the sliders are refreshed on every move.
            ActiveModel.RespondToMouseMove(_mouseDownDiagramData, e.Location, e.Buttons, Keyboard.Modifiers);
            CurrentColour = ActiveModel.Colour;
            UpdateSliders();

            OnDisplayExpired();
            return Response.Handled;
        }

        /// <summary>
        /// Adds 1.0 while the pointer is over the pressed button and 0.0 once it leaves, so the
        /// drawn slab tracks whether releasing now would trigger the button.
        /// </summary>
        private Response RespondToMouseMoveButtons(MouseEventArgs e)
        {
            if (_mode == Mode.AcceptDown)
            {
                if (AcceptButton.Contains(e.Location))
                    _acceptDown += 1.0f;
                else
                    _acceptDown += 0.0f;
            }

            if (_mode == Mode.RevertDown)
            {
                if (RevertButton.Contains(e.Location))
                    _revertDown += 1.0f;
                else
                    _revertDown += 0.0f;
            }

            return Response.Handled;
        }

        public override Response RespondToMouseUp(MouseEventArgs e)
        {
            // Releasing during sampling keeps the colour taken on the last move and releases
            // capture.
            if (_screenSampler != null)
            {
                _mode = Mode.None;
                _screenSampler = null;
                return Response.Release;
            }

            if (_mode == Mode.DiagramDown || _mode == Mode.DiagramMove)
                return RespondToMouseUpDiagram(e);
            if (_mode == Mode.AcceptDown || _mode == Mode.RevertDown)
                return RespondToMouseUpButtons(e);

            // A release with no press in progress clears the mode and defers to the base class.
            _mode = Mode.None;
            return base.RespondToMouseUp(e);
        }

        private Response RespondToMouseUpDiagram(MouseEventArgs e)
        {
            // The model gets its drag state back one last time, then the state is cleared and the
            // final colour is read back.
            ActiveModel.RespondToMouseUp(_mouseDownDiagramData, e.Location, e.Buttons, Keyboard.Modifiers);
            _mouseDownDiagramData = null;
            _mode = Mode.None;
            CurrentColour = ActiveModel.Colour;
            UpdateSliders();
            OnDisplayExpired();

            return Response.Release;
        }

        private Response RespondToMouseUpButtons(MouseEventArgs e)
        {
            // Both buttons are set back to the released depth, whichever one was pressed.
            _acceptDown += 0.0f;
            _revertDown += 0.0f;

            // Each action fires only if the release point is still inside the button that was
            // pressed, so dragging off a button cancels it.
            if (_mode == Mode.AcceptDown && AcceptButton.Contains(e.Location))
            {
                ColourAccepted?.Invoke(this, System.EventArgs.Empty);
            }

            if (_mode == Mode.RevertDown && RevertButton.Contains(e.Location))
            {
                // Reverting goes through AssignCurrentColour, so the initial colour is retagged
                // with the current space and the sliders are updated.
                AssignCurrentColour(InitialColour);
            }

            _mode = Mode.None;
            return Response.Release;
        }

        public override Response RespondToKeyDown(KeyEventArgs e)
        {
            return base.RespondToKeyDown(e);
        }

        private void AppendPaletteToMenu(MenuItemCollection items, NamedPalette palette)
        {
            // The colours are sorted by name, grouped into submenus sized for the screen, and
            // separated inside each submenu wherever the first letter changes.
            var colours = palette.Colours.ToArrayUnsafe();
            // Array.Sort with a separate key array sorts the colours by a parallel array of their
            // names.
            Array.Sort(colours.Convert(c => c.Name), colours);

            int hint, max;
            DetermineCategoryLimits(out hint, out max);

            // hint and max from DetermineCategoryLimits control how many colours each grouped
            // submenu may hold.
            foreach (var category in colours.GroupValues(c => c.Name, hint, max))
            {
                if (category.IsNullOrEmpty()) continue;

                var entry = new ButtonMenuItem { Text = GroupCategoryName(category) };

                // The first letter is compared ignoring case, so names differing only in case sort
                // into the same run without a separator.
                var initial = char.ToUpperInvariant(category[0].Name[0]);
                foreach (var c in category)
                {
                    string text = c.Name;
                    string ttip = CreateTooltipFriendlyString(c.Footnote);
                    // A subscript 2 or 3 after the name marks secondary or obscure colours, and
                    // the tooltip gains a line saying so.
                    switch (c.Importance)
                    {
                        case ColourImportance.Secondary:
                            text += "₂";
                            ttip += Environment.NewLine;
                            ttip += "(This is a secondary colour.)";
                            break;
                        case ColourImportance.Obscure:
                            text += "₃";
                            ttip += Environment.NewLine;
                            ttip += "(This is an obscure colour.)";
                            break;
                    }
                    // Each lambda captures its own c because the foreach variable is fresh on
                    // every pass, so every item assigns its own colour.
                    var b = new ButtonMenuItem(Cmd.Create(text, ttip, (menuItem, e) => AssignCurrentColour(c.Colour)))
                    {
                        Image = CreateColourImage(c.Colour)
                    };
                    var f = char.ToUpperInvariant(c.Name[0]);
                    // A separator goes in before the first colour whose initial differs from the
                    // one before it.
                    if (f != initial)
                    {
                        entry.Items.AddSeparator();
                        initial = f;
                    }

                    entry.Items.Add(b);
                }

                items.Add(entry);
            }
        }

        /// <summary>
        /// Work out the expected number of helps to display singular lists depending on the screen
        /// height, so that the menu doesn't require scroll bars if at all possible.
        /// </summary>
        private void DetermineCategoryLimits(out int hint, out int max)
        {
            // These defaults hold when no screen contains the mouse position.
            hint = 50;
            max = 100;

            var screen = Screen.FromPoint(Mouse.Position);
            if (screen == null) return;

            var area = screen.WorkingArea;
            int height = (int)area.Height;
            // Example: a working area 1080 high gives 1080 / 22 = 49, minus 3 is a max of 46
            // items, and a hint of 23.
            max = (height / SliderSize) - 3;
            hint = (int)(max * 0.5);
        }

        /// <summary>
        /// Take the first and last elements in the group, and if they're short enough, concatenate
        /// them with a -, alternating between truncating these ends.
        /// </summary>
        private static string GroupCategoryName(NamedColour[] colours)
        {
            // An empty group gets an empty title and a single colour gets its own name; only
            // larger groups build a "first - last" range.
            if (colours.Length == 0) return string.Empty;
            if (colours.Length == 1) return colours[0].Name;

            string head = colours[0].Name;
            string tail = colours.Last().Name;

            // Okay. Measure the title with a notional character cut.
            const int c = LabelSize;
            const string approx = "XXXXXXXXXXXX - YYYYYYYYYYYY";
            var font = SystemFonts.Menu();
            // The target width is that of a fixed sample title of twelve characters on each side
            // of the dash, measured in the menu font.
            float target = font.MeasureString(approx).Width;

            // Each pass shortens the longer end by two characters and adds an ellipsis, a net loss
            // of one character. The loop stops once the title is under LabelSize characters or
            // fits the target width. Example: a 15-character head and 10-character tail give a
            // 28-character title, so the head shrinks first.
            while (true)
            {
                string title = head + " - " + tail;
                if (title.Length < c)
                    return title;
                float w = font.MeasureString(title).Width;
                if (w <= target) return title;

                if (head.Length > tail.Length)
                    head = head.Substring(0, head.Length - 2) + "…";
                else
                    tail = tail.Substring(0, tail.Length - 2) + "…";
            }
        }

        private void AppendOpenColorNamesToMenu(MenuItemCollection items)
        {
            // Thirteen families, each given a submenu of ten shades indexed 0 to 9.
            foreach (var family in new[] { Family.Gray, Family.Red, Family.Pink, Family.Grape, Family.Violet, Family.Indigo, Family.Blue, Family.Cyan, Family.Teal, Family.Green, Family.Lime, Family.Yellow, Family.Orange })
            {
                var entry = new ButtonMenuItem { Text = family.ToString() };

                for (int i = 0; i < 10; ++i)
                {
                    // The colour is declared inside the loop body, so each closure captures its
                    // own value rather than the shared loop index i.
                    Color colour = OpenColor.Create(family, i);
                    var child = new ButtonMenuItem(Cmd.Create(string.Format("{0} {1}", family, i), (string)null,
                        (menuItem, e) => AssignCurrentColour(colour)))
                    {
                        Image = CreateColourImage(colour)
                    };

                    entry.Items.Add(child);
                }

                items.Add(entry);
            }
        }

        private static Image CreateColourImage(Color colour)
        {
            // Every swatch gets its own bitmap, so each menu image keeps its own colour.
            Bitmap swatch = new Bitmap(1, 1, PixelFormat.Format32bppRgba);
            swatch.SetPixel(0, 0, colour);
            return swatch;
        }

        private static string CreateTooltipFriendlyString(string text)
        {
            const int c = LabelSize;
            // Words are split on spaces only. A line break follows any word that takes the running
            // column past 80 or that contains a line break; otherwise a space follows it. Example:
            // a 6-letter word added at column 78 brings col to 84 and ends the line.
            var s = new StringBuilder(text.Length + c);
            var words = text.Split(new[] { ' ', }, StringSplitOptions.RemoveEmptyEntries);
            int col = 0;
            foreach (var w in words)
            {
                s.Append(w);
                col += w.Length;
                if (col > 80 || w.Contains("\n") || w.Contains("\r"))
                {
                    s.AppendLine();
                    col = 0;
                }
                else
                {
                    s.Append(" ");
                    col += 1;
                }
            }
            // Trim removes the trailing space or line break left after the last word.
            return s.ToString().Trim();
        }

        private void CopyCurrent(object sender, EventArgs eventArgs)
        {
            // Copies exactly the text the colour code row is showing in the current format.
            Clipboard.Instance.SetString(FormatColour(), string.Empty);
        }

        private void CopyAsHtml(object sender, EventArgs eventArgs)
        {
            // The hex string includes alpha only when the current colour is not fully opaque.
            string s = ImpliedColour.ToHex(CurrentColour.Alpha < 1.0f);
            Clipboard.Instance.SetString(s, string.Empty);
        }

        private void CopyEtoColor(object sender, EventArgs eventArgs)
        {
            string s = CodeBuilder.Cs(CurrentColour.ToEto());
            Clipboard.Instance.SetString(s, string.Empty);
        }

        private void CopyAsRgba(object sender, EventArgs eventArgs)
        {
            // Example: opaque orange copies as "(255, 128, 0)"; at half alpha a fourth byte is
            // added as "(255, 128, 0, 128)".
            string r = ImpliedColour.Rb.ToString();
            string g = ", " + ImpliedColour.Gb.ToString();
            string b = ", " + ImpliedColour.Bb.ToString();
            string a = ", " + ImpliedColour.Ab.ToString();
            if (ImpliedColour.A >= 1.0f) a = string.Empty;
            string s = String.Format("({0}{1}{2}{3})", r, g, b, a);
            Clipboard.Instance.SetString(s, string.Empty);
        }

        private void DisplayContinuousHandler(object sender, EventArgs eventArgs)
        {
            // The implied colour and the model filter both depend on DisplayDiscrete, so both are
            // refreshed right after it changes.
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

        private void SelectNewPalette(string name)
        {
            // The Palette getter picks up the new name on its next access; the choice is also
            // saved for future pickers.
            PaletteName = name;
            MostRecentPalette = name;
            ResolveImpliedColour();
            UpdateActiveModelFilter();
            OnDisplayExpired();
        }

        private void UpdateActiveModelFilter()
        {
            // Returns without doing anything when no model has been loaded yet.
            if (ActiveModel == null)
                return;

            // The model is filtered by the palette only in discrete mode and gets null otherwise.
            // It is only assigned when the value differs.
            NamedPalette filter = DisplayDiscrete ? Palette : null;

            if (ActiveModel.Filter != filter)
                ActiveModel.Filter = filter;
        }

        /// <summary>
        /// Pixel sizes shared by ComputeBounds, the layout methods and the drawing code.
        /// DiagramSize also sets the fixed picker width.
        /// </summary>
        public const int DiagramSize = 300;
        public const int ToolbarSize = 24;
        public const int SliderSize = 22;
        public const int LabelSize = 20;
        public const int SamplerSize = 24;
        public const int ButtonSpacing = 5;
        public const int ButtonSize = 32;

        /// <summary>
        /// Compute the bounds required for the given layout.
        /// </summary>
        [Pure]
        public static Size ComputeBounds(PickerLayout layout)
        {
            // Example with every flag set: 300 + 28 + 20 + 20 + 66 + 22 + 5 + 32 = 493 high, at a
            // fixed width of 300.
            int height = DiagramSize;
            if (layout.HasFlag(PickerLayout.ModelButtons)) height += ToolbarSize + 4;
            if (layout.HasFlag(PickerLayout.ModelName)) height += LabelSize;
            if (layout.HasFlag(PickerLayout.ColourCode)) height += LabelSize;
            if (layout.HasFlag(PickerLayout.ChannelSliders)) height += SliderSize * 3;
            if (layout.HasFlag(PickerLayout.AlphaSlider)) height += SliderSize;
            if (layout.HasFlag(PickerLayout.AcceptRevert))
            {
                if (layout.HasFlag(PickerLayout.ChannelSliders)) height += ButtonSpacing;
                height += ButtonSize;
            }

            return new Size(DiagramSize, height);
        }

        public int Width
        {
            [DebuggerStepThrough]
            get
            {
                // Rounded up so a host sizing a control from Width and Height never clips a
                // fractional edge.
                return (int)Math.Ceiling(Bounds.Width);
            }
        }

        public int Height
        {
            [DebuggerStepThrough]
            get
            {
                return (int)Math.Ceiling(Bounds.Height);
            }
        }

        public RectangleF Bounds
        {
            get;
            private set;
        }

        public RectangleF ModelToolbar
        {
            get;
            private set;
        }

        public RectangleF ModelButton(Space space)
        {
            // The toolbar is split into six or seven equal cells, in the same order
            // AvailableSpaces yields. Example: a 300 wide toolbar with contextuals gives cells
            // about 42.9 wide, so Lab's cell starts about 171.4 from the left.
            int buttons = IncludeContextuals ? 7 : 6;
            var bounds = ModelToolbar;
            bounds.Width /= buttons;
            switch (space)
            {
                case Space.Rgb:
                    bounds.X += bounds.Width * 0;
                    break;
                case Space.Hsv:
                    bounds.X += bounds.Width * 1;
                    break;
                case Space.Cmy:
                    bounds.X += bounds.Width * 2;
                    break;
                case Space.Hsp:
                    bounds.X += bounds.Width * 3;
                    break;
                case Space.Lab:
                    bounds.X += bounds.Width * 4;
                    break;
                case Space.Yxy:
                    bounds.X += bounds.Width * 5;
                    break;
                case Space.Icon:
                    // With no contextual model, Icon gets an empty rectangle, so it cannot be hit.
                    // When present, its cell is inset by 2 instead of 3.
                    if (!IncludeContextuals) return RectangleF.Empty;
                    bounds.X += bounds.Width * 6;
                    bounds = bounds.AdjustSides(-2.0f);
                    return bounds;

                default:
                    // Any space without a toolbar cell throws here instead of returning a
                    // rectangle.
                    throw new ArgumentOutOfRangeException(nameof(space), space, null);
            }
            bounds = bounds.AdjustSides(-3.0f);
            return bounds;
        }

        public RectangleF Diagram
        {
            get;
            private set;
        }

        public RectangleF ModelName
        {
            get;
            private set;
        }

        public RectangleF ColourInfo
        {
            get;
            private set;
        }

        public RectangleF Channel1
        {
            get;
            private set;
        }

        public RectangleF Channel2
        {
            get;
            private set;
        }

        public RectangleF Channel3
        {
            get;
            private set;
        }

        public RectangleF ChannelA
        {
            get;
            private set;
        }

        public RectangleF AcceptButton
        {
            get;
            private set;
        }

        public RectangleF RevertButton
        {
            get;
            private set;
        }

        public RectangleF SamplerButton
        {
            get;
            private set;
        }

        private RectangleF SamplerPreview
        {
            get;
            set;
        }

        public void PerformLayout(PointF anchor)
        {
            // Each section is stacked below the previous one by advancing y. A section whose flag
            // is off gets a zero-height rectangle, which the draw methods check for and skip.
            Bounds = new RectangleF(anchor, ComputeBounds(Layout));

            float x = Bounds.X;
            float y = Bounds.Y;
            float w = Bounds.Width;

            LayoutToolbar(x, ref y, w);
            LayoutModelName(x, ref y, w);
            LayoutDiagram(x, ref y, w);
            LayoutColourCode(x, ref y, w);
            LayoutChannelSliders(x, ref y, w);
            LayoutAlphaSlider(x, ref y, w);
            LayoutAcceptButtons(x, ref y, w);
            // Insets are applied only after stacking, so they shrink regions without shifting the
            // ones below them.
            LayoutPostProcessRegions();
        }

        private void LayoutToolbar(float x, ref float y, float w)
        {
            if (Layout.HasFlag(PickerLayout.ModelButtons))
            {
                // The toolbar sits 2 below the top inside a band 4 taller than itself, matching
                // the ToolbarSize + 4 that ComputeBounds reserves.
                ModelToolbar = new RectangleF(x, y + 2.0f, w, ToolbarSize);
                y += ToolbarSize + 4;
            }
            else
            {
                ModelToolbar = new RectangleF(x, y, w, 0.0f);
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
                ModelName = new RectangleF(x, y, w, 0.0f);
            }
        }

        private void LayoutDiagram(float x, ref float y, float w)
        {
            Diagram = new RectangleF(x, y, w, DiagramSize);
            y += DiagramSize;

            // Yxy and Icon get no sampler. The empty button fails the width test in
            // DrawModelDiagram, so no sampler is drawn there.
            if (Space == Space.Yxy || Space == Space.Icon)
            {
                SamplerButton = RectangleF.Empty;
                SamplerPreview = RectangleF.Empty;
            }
            else
            {
                SamplerButton = new RectangleF(x + ButtonSpacing, Diagram.Y + ButtonSpacing, SamplerSize, SamplerSize);
                // The preview starts at the same corner as the button and is 49 by 49, covering it
                // while sampling.
                SamplerPreview = new RectangleF(x + ButtonSpacing, Diagram.Y + ButtonSpacing, SamplerSize * 2 + 1, SamplerSize * 2 + 1);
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
                ColourInfo = new RectangleF(x, y, w, 0.0f);
            }
        }

        private void LayoutChannelSliders(float x, ref float y, float w)
        {
            if (Layout.HasFlag(PickerLayout.ChannelSliders))
            {
                Channel1 = new RectangleF(x, y + (SliderSize * 0), w, SliderSize);
                Channel2 = new RectangleF(x, y + (SliderSize * 1), w, SliderSize);
                Channel3 = new RectangleF(x, y + (SliderSize * 2), w, SliderSize);
                y += SliderSize * 3;
            }
            else
            {
                Channel1 = new RectangleF(x, y, w, 0.0f);
                Channel2 = new RectangleF(x, y, w, 0.0f);
                Channel3 = new RectangleF(x, y, w, 0.0f);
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
                ChannelA = new RectangleF(x, y, w, 0.0f);
            }
        }

        private void LayoutAcceptButtons(float x, ref float y, float w)
        {
            if (Layout.HasFlag(PickerLayout.AcceptRevert))
            {
                // Example: at x 0 and width 300, x1 is 299 and x2 is 267, so Accept spans 0 to 267
                // and Revert is a 32-wide square from 267 to 299.
                float x0 = x;
                float x1 = x + w - 1.0f;
                float x2 = x1 - ButtonSize;
                float y0 = Layout.HasFlag(PickerLayout.ChannelSliders) ? y + ButtonSpacing : y;
                float y1 = y0 + ButtonSize - 1.0f;
                AcceptButton = RectangleF.FromSides(x0, y0, x2, y1);
                RevertButton = RectangleF.FromSides(x2, y0, x1, y1);
                y += ButtonSpacing;
                y += ButtonSize;
            }
            else
            {
                AcceptButton = RectangleF.Empty;
                RevertButton = RectangleF.Empty;
            }
        }

        private void LayoutPostProcessRegions()
        {
            // The diagram is inset by 5 on every side. Each slider row loses 2 on one side only,
            // leaving a gap between rows.
            if (Diagram.Height > 0.0f) Diagram = Diagram.AdjustSides(-5, -5, -5, -5);
            if (Channel1.Height > 0.0f) Channel1 = Channel1.AdjustSides(0, -2, 0, 0);
            if (Channel2.Height > 0.0f) Channel2 = Channel2.AdjustSides(0, -2, 0, 0);
            if (Channel3.Height > 0.0f) Channel3 = Channel3.AdjustSides(0, -2, 0, 0);
            if (ChannelA.Height > 0.0f) ChannelA = ChannelA.AdjustSides(0, -2, 0, 0);
        }

        private string FormatColour()
        {
            var rgb = ImpliedColour;
            switch (Format)
            {
                case ColourPickerFormat.ModelCoordinates:
                    // The model supplies its own coordinate text.
                    return ActiveModel.Format;

                case ColourPickerFormat.RgbByte:
                    return string.Format("sRGB: {0:0}, {1:0}, {2:0}", rgb.Rb, rgb.Gb, rgb.Bb);

                case ColourPickerFormat.Hexadecimal:
                    // Replace removes a "#FF" pair that directly follows the hash.
                    return "hex: " + rgb.ToHex(true).Replace("#FF", "#");

                case ColourPickerFormat.Linguistic:
                    string delta;
                    // The palette supplies a name and a delta string. The delta is left-padded to
                    // five characters with non-breaking spaces so the column width stays steady.
                    string name = Palette.Describe((Color)rgb, out delta);
                    return name + " " + delta.PadLeft(5, '\u00A0');

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Draw([NotNull] Context context, PointF anchor)
        {
            // Layout runs on every paint at the given anchor, so later hit tests use the position
            // from the most recent draw.
            PerformLayout(anchor);

            var bounds = Bounds.AdjustSides(2.0f);
            context.Graphics.FillRectangle(SystemColors.Control, bounds);

            DrawToolbar(context);
            DrawModelName(context);
            DrawModelDiagram(context);
            DrawColourCode(context);
            // Icon space shows explanatory text across the slider area instead of the sliders.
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

        private ColourModelVisuals ModelVisuals()
        {
            // Hsp and Yxy diagrams are drawn with full visuals; every other space uses the
            // defaults.
            if (Space == Space.Hsp || Space == Space.Yxy)
                return ColourModelVisuals.Full;

            return ColourModelVisuals.Default;
        }

        private void DrawToolbar([NotNull] Context context)
        {
            if (ModelToolbar.Height <= 0.0f)
            {
                return;
            }

            // One icon context is reused and moved to each button. Each cell is recentred to a
            // ToolbarSize square whatever the cell width, and the active space gets a translucent
            // highlight behind its icon.
            var iconContext = new IconContext(context, new RectangleF(0, 0, ToolbarSize, ToolbarSize), SystemColors.Control);
            foreach (Space space in AvailableSpaces)
            {
                var button = ModelButton(space);
                button = RectangleF.FromCenter(button.Center.ToPoint(), new SizeF(ToolbarSize, ToolbarSize));
                if (space == Space)
                {
                    var bg = button.AdjustSides(2.0f);
                    context.Graphics.FillRectangle(new Color(0.0f, 0.0f, 0.0f, 0.2f), bg);
                    context.Graphics.DrawRectangle(new Color(0.0f, 0.0f, 0.0f, 0.4f), bg);
                }

                iconContext = iconContext.Modify(button);
                SpaceInstance(space).Icon.Draw(iconContext);
            }
        }

        private void DrawModelName([NotNull] Context context)
        {
            if (ModelName.Height <= 0.0f)
                return;

            var font = StandardFonts.Sans(FontSize.Normal);
            var color = SystemColors.ControlText.WithA(0.6f);
            context.Graphics.DrawCenteredText(ModelName.Center, font, color, ActiveModel.Nomen.Name);
        }

        private void DrawModelDiagram([NotNull] Context context)
        {
            if (Diagram.Height <= 0.0f)
                return;

            var visuals = ModelVisuals();

            // The width test skips the empty sampler rectangle used in Yxy and Icon space.
            if (SamplerButton.Width > 4)
            {
                if (_screenSampler == null)
                {
                    IconContext iconContext = new IconContext(context, SamplerButton, SystemColors.Control);
                    _iconSampler.Draw(iconContext);
                }
                else DrawSamplerPreview(context);
            }

            ActiveModel.Draw(context, Diagram, visuals);
            // The model can ask for continuous repainting through the visuals it was given; a
            // context with no control is skipped.
            if (visuals.RedrawRequired)
                context.Control?.ScheduleRedraw();
        }

        private void DrawSamplerPreview([NotNull] Context context)
        {
            var preview = SamplerPreview;
            if (preview.IsEmpty)
                return;
            // Copied into a local so the null check and the Sample call use the same instance.
            ScreenSampler sampler = _screenSampler;
            if (sampler == null)
                return;

            // A fresh sample is taken at paint time from the global mouse position. Any failure
            // skips the preview, including the crosshair drawn after it.
            try
            {
                Bitmap sample;
                sampler.Sample(Mouse.Position, out sample);
                context.Graphics.DrawImage(sample, SamplerPreview);
            }
            catch
            {
                return; // Drawing the sampler preview is *NOT* essential
            }

            context.Graphics.DrawRectangle(Colors.Black, SamplerPreview);
            var i = SamplerPreview;
            context.Graphics.DrawLine(Colors.Black, i.MiddleX, i.Top, i.MiddleX, i.Bottom);
            context.Graphics.DrawLine(Colors.Black, i.Left, i.MiddleY, i.Right, i.MiddleY);
            // Dots are placed at 1/6, 2/6, 4/6 and 5/6 along each crosshair arm; tic 3 is skipped
            // because it falls on the centre.
            for (int tic = 1; tic < 6; ++tic)
            {
                if (tic == 3) continue;
                float val = tic / 6.0f;
                context.Graphics.FillCircle(Colors.Black, new CircleF(i.PointAt(val, 0.5f), 1.2f));
                context.Graphics.FillCircle(Colors.Black, new CircleF(i.PointAt(0.5f, val), 1.2f));
            }
        }

        private void DrawColourCode([NotNull] Context context)
        {
            var bounds = ColourInfo;
            if (bounds.Height <= 0.0f)
            {
                return;
            }

            string info = FormatColour();
            // If the text contains 'Δ', it is split there. The part before it is drawn in the left
            // area, and the rest in a right area as wide as its italic measurement plus 4, at
            // lower opacity.
            int carrot = info.IndexOf('Δ');
            if (carrot < 0)
            {
                context.Graphics.DrawCenteredText(ColourInfo.Center, StandardFonts.Sans(FontSize.Normal),
                    SystemColors.ControlText.WithA(0.5f), info);
            }
            else
            {
                var extra = info.Substring(carrot).Trim();
                info = info.Substring(0, carrot).Trim();
                var xtraFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
                RectangleF b0, b1;
                ColourInfo.SplitHorizontal(ColourInfo.Width - xtraFont.MeasureString(extra).Width - 4.0f, out b0, out b1);
                context.Graphics.DrawCenteredText(b0.Center, xtraFont, SystemColors.ControlText.WithA(0.6f), info);
                context.Graphics.DrawCenteredText(b1.Center, xtraFont, SystemColors.ControlText.WithA(0.3f), extra);
            }
        }

        private void DrawContextualInfo([NotNull] Context context)
        {
            string text;
            SpecialColour which = _modelIcon.Special;
            if (which == SpecialColour.None)
            {
                text = "Click on a button to set a contextual colour.";
            }
            else text = which.UiInfo();

            // The text box covers the slider rows from Channel1 to ChannelA, inset by 10.
            var bounds = RectangleF.Union(Channel1, ChannelA).AdjustSides(-10);
            var block = TeXCache.CreateFromPlainText(text, bounds, StandardFonts.Sans(), Colors.Black);
            block.RenderTextBoxes(context);
        }

        private void DrawChannelSlider([NotNull] Context context, RectangleF bounds, [NotNull] Slider slider)
        {
            if (bounds.Height <= 0.0f)
                return;

            // The slider bounds are assigned on every draw, so the slider follows the latest
            // layout.
            slider.Bounds = bounds;
            slider.Draw(context);
        }

        private void DrawAcceptButton([NotNull] Context context)
        {
            if (AcceptButton.Height <= 0.0f)
                return;

            var slab = new SlabF(AcceptButton, 6.0f, new CornerRadii(2.0f, 2.0f, 0.0f, 0.0f));
            slab = slab.Depress(context.Animate(_acceptDown));
            // The Accept button is shaded with the implied colour and the Revert button with the
            // initial colour, so the two buttons compare the new colour with the original.
            var shade = new Shade(ImpliedColour.ToUiColour());

            context.Graphics.DrawShape(slab, shade);
            context.Graphics.DrawCenteredText(slab.Apex.Center, StandardFonts.Sans(), shade.Text, AcceptButtonText);
        }

        private void DrawRevertButton([NotNull] Context context)
        {
            if (RevertButton.Height <= 0.0f)
                return;

            var slab = new SlabF(RevertButton, 6.0f, new CornerRadii(0.0f, 0.0f, 2.0f, 2.0f));
            slab = slab.Depress(context.Animate(_revertDown));
            var shade = new Shade(InitialColour.ToEto().ToUiColour());

            context.Graphics.DrawShape(slab, shade);
            // The undo icon is drawn on the slab's top face, inset by 2, against the shade's apex
            // colour.
            var icon = new IconContext(context, slab.Apex.AdjustSides(-2.0f), shade.Apex);
            _undoIcon.Draw(icon);
        }
    }
}
