/*
 * A colour swatch control that shows one colour, several colours or none, and offers three click
 * targets laid out from the right edge: a sampler strip, a palette strip, and the remaining left
 * area, which opens a full colour picker. Every edit goes through the Values plurality. Its
 * Changed handler rebuilds the texture used for the plural case, repaints and raises
 * ColourChanged. Screen sampling starts on a mouse down in the sampler strip, writes a new colour
 * on each mouse move while a sampler exists, and ends on mouse up. Hovering fades the two icons in
 * and out through an animated value.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;
using MathNet.Numerics;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.ColourPicker;

public sealed class ColourLabel : Drawable
{
    readonly IIcon _iconPalette = Icon.StandardIcons.ColourPalette(SpecialColour.Foreground);
    readonly IIcon _iconSampler = Icon.StandardIcons.ColourPipette(SpecialColour.Foreground);
    /// <summary>
    /// Blurred 48x16 noise texture of the current colours. It is rebuilt on every change to Values
    /// and stays null unless the state is plural.
    /// </summary>
    Bitmap _pluralTexture;
    /// <summary>
    /// Width of the palette and sampler strips, and also the control's initial height.
    /// </summary>
    const int IconWidth = 28;
    /// <summary>
    /// Non-null only between a mouse down in the sampler strip and the next mouse up or palette
    /// pick. OnMouseMove checks it to decide whether to sample.
    /// </summary>
    ScreenSampler _sampler;
    /// <summary>
    /// Latest image produced by the sampler. While it is set, OnPaint draws it instead of the
    /// colours, and DrawIcons draws nothing.
    /// </summary>
    Bitmap _samplerImage;

    bool _showName = true;
    bool _providePicker = true;
    bool _providePalette = true;
    bool _provideSampler = true;

    /// <summary>
    /// Icon opacity from 0 to 1, starting finished at 0. Mouse enter feeds it 1 and mouse leave
    /// feeds it 0.
    /// </summary>
    Animated<float> _iconFade = Animators.Finished(0f, Duration.Normal, Motion.Linear);

    public ColourLabel(global::Eto.Drawing.Color colour)
    {
        CanFocus = true;
        Height = IconWidth;

        EnabledChanged += (_, _) => Invalidate();

        MouseEnter += MouseEnterHandler;
        MouseLeave += MouseLeaveHandler;

        // The first colour is assigned before Changed is subscribed, so construction neither
        // raises ColourChanged nor builds a texture; a single colour never needs one.
        Values = new Plurality<global::Eto.Drawing.Color>((a, b) => Equals(a, b), Average, null);
        Values.Assign(colour);
        Values.Changed += PluralityOnChanged;
    }

    /// <summary>
    /// Averages each channel in UI colour space. For example, reds of 1.0 and 0.0 give 0.5. Alpha
    /// is clipped to 0..1 here, while the RGB channels are brought back into range only by
    /// ToLowDynamicRange.
    /// </summary>
    private static global::Eto.Drawing.Color Average(global::Eto.Drawing.Color[] colors)
    {
        float r = 0, g = 0, b = 0, a = 0;
        for (int i = 0; i < colors.Length; i++)
        {
            var u = colors[i].ToUiColour();
            r += u.R;
            g += u.G;
            b += u.B;
            a += u.A;
        }
        var f = 1 / (float)colors.Length;
        r *= f;
        g *= f;
        b *= f;
        a = (a * f).Clip(0, 1);
        return new global::Eto.Drawing.Color(r, g, b, a).ToLowDynamicRange();
    }

    public event EventHandler<ColourPickerColourChangedEventArgs> ColourChanged;

    public bool ProvidePicker
    {
        get => _providePicker;
        set { _providePicker = value; Invalidate(); }
    }

    public bool ProvidePalette
    {
        get => _providePalette;
        set { _providePalette = value; Invalidate(); }
    }

    public bool ProvideSampler
    {
        get => _provideSampler;
        set { _provideSampler = value; Invalidate(); }
    }

    public bool ShowName
    {
        get => _showName;
        set { _showName = value; Invalidate(); }
    }

    public bool ShowContextualColours { get; set; }

    public bool ShowTransparency { get; set; }

    public Plurality<global::Eto.Drawing.Color> Values { get; }

    private void PluralityOnChanged(object sender, PluralityEventArgs<global::Eto.Drawing.Color> e)
    {
        // The old texture is disposed on every change, so the empty and singular states never keep
        // a stale one.
        _pluralTexture?.Dispose();
        _pluralTexture = null;

        switch (e.Plurality.State)
        {
            case PluralityState.Empty:
            case PluralityState.Singular:
                break;

            case PluralityState.Plural:
                // Each texture pixel is a randomly chosen member of the set. The fixed seed means
                // the same set always yields the same pattern, and the Gaussian blur turns the
                // dots into a soft mottle.
                var u = e.Plurality.Count;
                var img = new Bitmap(48, 16, PixelFormat.Format24bppRgb);
                var rnd = new Random(2);
                using (var lk = img.Lock())
                {
                    for (int i = 0; i < img.Width; i++)
                    for (int j = 0; j < img.Height; j++)
                    {
                        var pix = e.Plurality[rnd.Next(u)].ToUiColour();
                        lk.SetPixel(i, j, pix);
                    }
                    lk.Blur(Imaging.Shaders.BlurProfileType.Gaussian, 2, 2);
                }
                _pluralTexture = img;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        Invalidate();
        // Raised for every change to Values, whether it came from the sampler, the palette, the
        // picker, the context menu or outside code.
        ColourChanged?.Invoke(this, new ColourPickerColourChangedEventArgs(this));
    }

    private void CleanUpScreenSamplerFields()
    {
        _sampler = null;
        _samplerImage?.Dispose();
        _samplerImage = null;
    }

    /// <summary>
    /// Half the control size, bumped to odd so the sample grid has a single centre pixel. For
    /// example, a 100x28 control gives 50x14, which becomes 51x15.
    /// </summary>
    private Size SamplerSize
    {
        get
        {
            var s = new Size(Width / 2, Height / 2);
            if (s.Width.IsEven()) { s.Width++; }
            if (s.Height.IsEven()) { s.Height++; }
            return s;
        }
    }

    /// <summary>
    /// When disabled, the sampler strip collapses to zero width at the right edge, so PaletteRegion
    /// can still anchor to its Left. With a width of 200 and both strips on, the sampler spans
    /// 172..200, the palette 144..172 and the picker 0..144.
    /// </summary>
    public RectangleF SamplerRegion
    {
        get
        {
            var r = new RectangleF(0, 0, Width, Height);
            if (ProvideSampler)
            {
                return new RectangleF(r.Right - IconWidth, r.Top, IconWidth, r.Height);
            }

            return new RectangleF(r.Right, r.Top, 0, r.Height);
        }
    }

    public RectangleF PaletteRegion
    {
        get
        {
            var r = SamplerRegion;
            if (ProvidePalette)
            {
                return new RectangleF(r.Left - IconWidth, r.Top, IconWidth, r.Height);
            }

            return new RectangleF(r.Left, r.Top, 0, r.Height);
        }
    }

    public RectangleF PickerRegion
    {
        get
        {
            if (!ProvidePicker)
            {
                return RectangleF.Empty;
            }

            // The picker takes everything left of the palette strip, whether or not the palette
            // and sampler are shown.
            return RectangleF.FromSides(0, 0, PaletteRegion.Left, Height);
        }
    }

    private void MouseEnterHandler(object sender, MouseEventArgs e)
    {
        _iconFade += 1;
        Invalidate();
    }

    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
        _iconFade += 0f;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Cleared on every press, so a menu built for an earlier plural state is not shown again.
        ContextMenu = null;
        if (!Enabled)
        {
            return;
        }

        // Check for screen sampler.
        if (ProvideSampler && SamplerRegion.Contains(e.Location, 0f))
        {
            // The primary button samples with radius 0 and the alternate button with radius 30,
            // which OnPaint outlines as a dashed circle. Any other button creates no sampler but
            // is still marked handled.
            if (e.Buttons == MouseButtons.Primary)
            {
                _sampler = new ScreenSampler(SamplerSize)
                {
                    Radius = 0
                };
            }
            else if (e.Buttons == MouseButtons.Alternate)
            {
                _sampler = new ScreenSampler(SamplerSize)
                {
                    Radius = 30
                };
            }

            e.Handled = true;
            return;
        }

        // Check for palette.
        if (ProvidePalette && PaletteRegion.Contains(e.Location, 0f))
        {
            // Opens for any mouse button and returns without calling the base handler.
            CustomPaletteControl.PopupPalette(PaletteColourPicked);
            return;
        }

        // Check for picker.
        if (e.Buttons == MouseButtons.Primary)
        {
            if (ProvidePicker && PickerRegion.Contains(e.Location, 0f))
            {
                // Optional flags add an alpha slider and a contextual model to the picker.
                var layout = PickerLayout.Default;
                if (ShowTransparency)
                {
                    layout |= PickerLayout.AlphaSlider;
                }
                if (ShowContextualColours)
                {
                    layout |= PickerLayout.ContextualModel;
                }

                // Try to use the colour from the colour label.
                var impliedColour = new global::Eto.Drawing.Color(0.5f, 0.5f, 0.5f);
                // Empty values open the picker at mid grey, a single value opens at that colour,
                // and plural values open at their average.
                if (Values.Count == 1)
                {
                    impliedColour = Values[0];
                }
                else if (Values.Count > 1)
                {
                    impliedColour = Values.Average;
                }

                // Check to see if it might be a special colour.
                var parsedSpecial = impliedColour.TryParseSpecialColour();
                // Colours that parse as special colours are handed to the picker as special rather
                // than as plain colour values.
                if (parsedSpecial == SpecialColour.None)
                {
                    ColourPickerControl.Show(Types.Colour.Colour.FromEto(impliedColour), layout, null, null, PickerOnColourChanged);
                }
                else
                {
                    ColourPickerControl.Show(Types.Colour.Colour.FromSpecial(parsedSpecial), layout, null, null, PickerOnColourChanged);
                }
            }
            // A primary press always ends here without reaching the base handler, even outside the
            // picker region.
            return;
        }
        else if (e.Buttons == MouseButtons.Alternate)
        {
            // Show a context menu containing the contents, if they are plural.
            if (Values.State == PluralityState.Plural)
            {
                var m = new ContextMenu();
                // Each menu item is labelled through ColourUiName and shows a 2x2 swatch of its
                // colour.
                Values.AppendToMenu(m.Items, c => true, c => ColourUiName(c, Types.Colour.NamedPalette.StandardCorePalette), c => null, c => c.ToUiColour().ToBitmap(2, 2));
                ContextMenu = m;
            }
        }

        // Only presses with buttons other than primary reach the base handler, including the
        // alternate button.
        base.OnMouseDown(e);
    }

    private void PaletteColourPicked(global::Eto.Drawing.Color colour)
    {
        CleanUpScreenSamplerFields();
        Values.Assign(colour);
        Focus(); // Prevent holding enter to pop up a colour picker.
    }

    private void PickerOnColourChanged(ColourPicker picker)
    {
        // Colours in icon space are converted directly. Any other space is stored as the picker's
        // implied colour.
        if (picker.CurrentColour.Space == Types.Colour.Space.Icon)
        {
            Values.Assign(picker.CurrentColour.ToEto());
        }
        else
        {
            Values.Assign(picker.ImpliedColour);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_sampler != null)
        {
            // Samples at the global mouse position rather than e.Location, and replaces
            // _samplerImage on every move so OnPaint shows the area under the cursor.
            var colour = _sampler.Sample(Mouse.Position, out _samplerImage);
            Values.Assign(colour);
            Invalidate();
        }
        else
        {
            base.OnMouseMove(e);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        // Any button release ends sampling and drops the sampler image, so the next paint shows
        // the stored colours again.
        CleanUpScreenSamplerFields();
        Invalidate();
        base.OnMouseUp(e);
    }

    private string ColourUiName(global::Eto.Drawing.Color colour, Types.Colour.NamedPalette palette)
    {
        var special = colour.TryParseSpecialColour();
        if (special == SpecialColour.None)
        {
            // Takes the nearest entry of the named palette. A distance d greater than 2 appends
            // "~" to mark the name as approximate; for example, d = 3 turns a name N into "N~".
            var impliedName = palette.Find(colour, out double d).Name;
            var result = impliedName.Trim();
            if (d > 2)
            {
                result += "~";
            }
            return result;
        }

        return special.UiName();
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        // A disabled label draws only the disabled motif, with no colour, icons, name or border.
        if (!Enabled)
        {
            e.Graphics.DrawDisabledMotif(this);
            return;
        }

        // The screen sampler image takes precedence over the stored Values.
        if (_samplerImage != null)
        {
            // The sampled image is stretched over the whole control, with the cursor's pixel at
            // its centre.
            e.Graphics.DrawImage(_samplerImage, new RectangleF(0, 0, Width, Height));

            // Overlay a cue which tells the user what they are sampling.
            var hw = Width / 2f;
            var hh = Height / 2f;
            var at = new PointF(hw, hh);
            // The dashed circle appears only for the radius-30 sampler started with the alternate
            // button.
            if (_sampler.Radius > 0)
            {
                using (var pen = new Pen(Colors.Black, 1f))
                {
                    pen.SetDash(2f, 2f);
                    e.Graphics.DrawCircle(pen, new Eto.Drawing.CircleF(at, _sampler.Radius));
                }
            }
            e.Graphics.DrawColourPivot(Values.Average, at, 5f);
            return;
        }

        // The state decides both the fill and the colour that icons and text must contrast with.
        // Empty uses the control background with noise. Singular uses the colour itself. Plural
        // tiles the texture at 4x scale, rotated 15 degrees, and contrasts against the average.
        Color background;
        switch (Values.State)
        {
            case PluralityState.Empty:
                background = BackgroundColor;
                var bounds = new global::Eto.Drawing.Rectangle(0, 0, Width, Height);
                e.Graphics.Clear(background);
                e.Graphics.AddNoise(NoiseFlavour.Monochrome, 0.25f, bounds);
                break;

            case PluralityState.Singular:
                background = Values[0];
                e.Graphics.Clear(background.ToUiColour());
                break;

            case PluralityState.Plural:
                using (var brush = new TextureBrush(_pluralTexture))
                {
                    var scale = Matrix.FromScale(4f, 4f);
                    var rotation = Matrix.FromRotation(15f);
                    brush.Transform = Matrix.Multiply(scale, rotation);
                    e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
                }
                background = Values.Average;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        var ctx = Eto.Drawing.Context.CreateFromGraphics(e.Graphics, background);
        DrawIcons(ctx, background.ToUiColour());
        DrawName(ctx, background);

        // Draw the border.
        var borderRect = new global::Eto.Drawing.Rectangle(0, 0, Width - 1, Height - 1);
        // The rectangle is one pixel smaller than the control so its right and bottom edges stay
        // inside the drawable area.
        var borderColour = SystemColors.Control.Darken(0.25f);
        e.Graphics.DrawRectangle(borderColour, borderRect);
    }

    private void DrawIcons(Eto.Drawing.Context context, Color background)
    {
        if (!Enabled)
        {
            return;
        }

        if (_samplerImage != null)
        {
            return; // Don't clutter up the screen dropper.
        }

        // Drawing is skipped only when both strips are narrower than 4.
        if (PaletteRegion.Width < 4f)
        {
            if (SamplerRegion.Width < 4f)
            {
                return; // Too narrow, don't bother trying to use.
            }
        }

        var a = _iconFade.Evaluate(DateTime.UtcNow);
        // While the fade is still running, a repaint is scheduled 20 ms ahead, which keeps the
        // animation advancing until it finishes.
        if (_iconFade.State != State.Finished)
        {
            _ = new DelayedMethod(() => Invalidate(), TimeSpan.FromMilliseconds(20), int.MaxValue);
        }

        if (Values.State == PluralityState.Plural)
        {
            // Colour fade hides the label for plural colours.
            var r = RectangleF.FromSides(PaletteRegion.Left, -1, Width + 1, Height + 2);
            // The fade from the palette strip to the right edge is drawn before the opacity check,
            // so plural labels keep it even when the icons are hidden.
            context.Graphics.DrawFadingColour(background, r, 50f, 0f);
        }

        // Skip drawing icons if we are nearly invisible.
        if (a < 0.01f)
        {
            return;
        }

        // Draw colour palette.
        if (PaletteRegion.Width > 4f)
        {
            var p = PaletteRegion;
            p.Inflate(-2f, -2f);
            var ic = new Icon.IconContext(context, p, background);
            _iconPalette.Draw(ic);

            // Fade the icon onto the label.
            if (a < 1f)
            {
                // The icon is covered with the background at alpha 1 - a. For example, a = 0.25
                // gives a 0.75 overlay, leaving the icon at a quarter of its strength.
                var fade = background.WithA(1 - a);
                context.Graphics.FillRectangle(fade, p.AdjustSides(2f, 2f));
            }
        }

        // Draw colour sampler.
        if (SamplerRegion.Width > 4f)
        {
            var p = SamplerRegion;
            p.Inflate(-2f, -2f);
            var ic = new Icon.IconContext(context, p, background);
            _iconSampler.Draw(ic);

            // Fade the icon onto the label.
            if (a < 1f)
            {
                var fade = background.WithA(1 - a);
                context.Graphics.FillRectangle(fade, p.AdjustSides(2f, 2f));
            }
        }
    }

    private void DrawName(Eto.Drawing.Context context, Color background)
    {
        if (!Enabled)
        {
            return;
        }

        if (!ShowName)
        {
            return;
        }

        string name;
        switch (Values.State)
        {
            // The text depends on the state: "None" when empty, the palette name when singular,
            // and the count (for example "3 Colours") when plural.
            case PluralityState.Empty: name = "None"; break;
            case PluralityState.Singular: name = ColourUiName(background, Types.Colour.NamedPalette.StandardCorePalette); break;
            case PluralityState.Plural: name = Values.Count + " Colours"; break;
            default: throw new ArgumentOutOfRangeException();
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        var font = Eto.Drawing.StandardFonts.Sans(Eto.Drawing.FontSize.Normal, FontStyle.Italic);
        if (Values.State == PluralityState.Plural)
        {
            // Behind plural text, the average colour is faded over the measured text width so the
            // name stays readable on the noise texture.
            var r = new RectangleF(0, -1, context.Graphics.MeasureString(font, name).Width, Height + 2);
            context.Graphics.DrawFadingColour(Values.Average, r, 0f, 50f);
        }

        // The text colour is contrasted against the background and anchored 5% into the picker
        // region, centred vertically.
        context.Graphics.DrawAnchoredText(
            font, background.ToUiColour().Contrast(0.8f),
            name, TextAnchor.CentreLeft,
            PickerRegion.PointAt(0.05f, 0.5f));
    }
}
