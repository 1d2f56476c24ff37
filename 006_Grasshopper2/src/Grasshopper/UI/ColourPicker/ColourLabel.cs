/*
 * Shows one or more colours as a clickable strip, with three click zones laid out from the right
 * edge: a screen sampler icon, a palette icon, and a picker area taking the rest of the width.
 * Colours are held in Values. Every change to Values rebuilds the multi-colour texture, repaints
 * and raises ColourChanged, so the picker, palette and sampler only need to assign to Values.
 * Sampling starts in OnMouseDown, feeds colours from OnMouseMove and ends in OnMouseUp. OnPaint
 * either shows the magnified sample or fills the strip and then draws icons, name and border.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using MathNet.Numerics;
// ReSharper disable HeuristicallyUnreachableCode

namespace Grasshopper.UI.ColourPicker
{
  public sealed class ColourLabel : Drawable
  {
    /// <summary>
    /// Raised from PluralityOnChanged after the repaint is requested, so subscribers see the
    /// already-assigned Values.
    /// </summary>
    public event EventHandler<ColourPickerColourChangedEventArgs> ColourChanged;

    /// <summary>
    /// Owned blurred noise texture used to fill the strip when Values is plural; disposed and
    /// replaced on every change, and null otherwise.
    /// </summary>
    private Bitmap _pluralTexture;
    /// <summary>
    /// Width of each icon zone and also the control height, so icon zones are square.
    /// </summary>
    private const  int IconWidth = 28;

    /// <summary>
    /// Non-null only between a mouse press on the sampler zone and the next mouse up; OnMouseMove
    /// tests it to decide whether to sample.
    /// </summary>
    private ScreenSampler _sampler;
    /// <summary>
    /// Produced by the sampler's out parameter and owned here; while non-null, OnPaint shows it
    /// instead of the normal strip.
    /// </summary>
    private Bitmap        _samplerImage;
    private bool          _showName       = true;
    private bool _providePicker           = true;
    private bool _providePalette          = true;
    private bool _provideSampler          = true;
    /// <summary>
    /// Icon opacity. It starts finished at 0, and DrawIcons evaluates it each paint.
    /// </summary>
    private Animated<float> _iconFade     = Animators.Finished(0f, Duration.Normal, Motion.Linear);

    private readonly IIcon _iconPalette = StandardIcons.ColourPalette(SpecialColour.Foreground);
    private readonly IIcon _iconSampler = StandardIcons.ColourPipette(SpecialColour.Foreground);
    
    public ColourLabel(Eto.Drawing.Color colour)
    {
      CanFocus = true;

      Height = IconWidth;

      EnabledChanged += (sender, args) => Invalidate();
      MouseEnter     += MouseEnterHandler;
      MouseLeave     += MouseLeaveHandler;
      
      // Equality and averaging delegates let Values report Average over several colours.
      Values = new Plurality<Eto.Drawing.Color>(
        (a, b) => a.Equals(b),
        Average
      );
      // Assigned before subscribing to Changed, so the initial colour does not raise
      // ColourChanged.
      Values.Assign(colour);
      Values.Changed += PluralityOnChanged;
    }

    /// <summary>
    /// Averages each channel in UI colour space. Example: (1,0,0,1) and (0,0,1,0.5) give r=0.5,
    /// g=0, b=0.5, a=0.75. Only alpha is clipped to 0..1; the result is passed through
    /// ToLowDynamicRange.
    /// </summary>
    private static Eto.Drawing.Color Average(Eto.Drawing.Color[] colors)
    {
      float r = 0, g = 0, b = 0, a = 0;
      foreach (var cl in colors)
      {
        var c = cl.ToUiColour();
        r += c.R;
        g += c.G;
        b += c.B;
        a += c.A;
      }
      float l = 1.0f / colors.Length;
      r = r * l;
      g = g * l;
      b = b * l;
      a = (a * l).Clip(0f, 1f);
      return new Eto.Drawing.Color(r, g, b, a).ToLowDynamicRange();
    }

    public bool ProvidePicker
    {
      get => _providePicker;
      set
      {
        _providePicker = value;
        Invalidate();
      }
    }

    public bool ProvidePalette
    {
      get => _providePalette;
      set
      {
        _providePalette = value;
        Invalidate();
      }
    }

    public bool ProvideSampler
    {
      get => _provideSampler;
      set
      {
        _provideSampler = value;
        Invalidate();
      }
    }

    public bool ShowName
    {
      get => _showName;
      set
      {
        _showName = value;
        Invalidate();
      }
    }

    public bool ShowContextualColours { get; set; }
    public bool ShowTransparency { get; set; }

    public Plurality<Eto.Drawing.Color> Values { get; }

    /// <summary>
    /// Runs on every change to Values and keeps _pluralTexture in step with the state.
    /// </summary>
    private void PluralityOnChanged(object sender, PluralityEventArgs<Eto.Drawing.Color> e)
    {
      _pluralTexture?.Dispose();
      _pluralTexture = null;

      switch (e.Plurality.State)
      {
        case PluralityState.Empty:
          break;
        case PluralityState.Singular:
          break;
        case PluralityState.Plural:
          var count = e.Plurality.Count;

          // A small texture of colours picked at random from the set, later scaled up in OnPaint.
          var plural = new Bitmap(48, 16, PixelFormat.Format24bppRgb);
          // Fixed seed, so the same set of colours always produces the same speckle pattern across
          // rebuilds.
          var random = new Random(2);
          using (var iw = plural.Lock())
          {
            for (var i = 0; i < plural.Width; i++)
            for (var j = 0; j < plural.Height; j++)
            {
              var k = e.Plurality[random.Next(count)].ToUiColour();
              iw.SetPixel(i, j, k);
            }
            // Blurring merges the single-pixel picks into soft blobs.
            iw.Blur(BlurProfile.Gaussian, 2, 2, 1);
          }

          _pluralTexture = plural;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      Invalidate();

      ColourChanged?.Invoke(this, new ColourPickerColourChangedEventArgs(this));
    }

    private void CleanUpScreenSamplerFields()
    {
      _sampler = null;
      _samplerImage?.Dispose();
      _samplerImage = null;
    }

    /// <summary>
    /// Half the control size, bumped to an odd number so the sample has a centre pixel. Example:
    /// 100×28 gives 50×14, then 51×15.
    /// </summary>
    private Size SamplerSize
    {
      get
      {
        var size = new Size(0, 0); 
        size.Width  = Width  / 2;
        size.Height = Height / 2;

        if (size.Width.IsEven()) size.Width  += 1;
        if (size.Height.IsEven()) size.Height += 1;

        return size;
      }
    }

    /// <summary>
    /// Right-most IconWidth strip. When disabled it collapses to zero width at the right edge, so
    /// PaletteRegion moves flush right.
    /// </summary>
    public RectangleF SamplerRegion
    {
      get
      {
        var area = new RectangleF(0, 0, Width, Height);
        return ProvideSampler ? new RectangleF(area.Right - IconWidth, area.Top, IconWidth, area.Height) : new RectangleF(area.Right , area.Top,0, area.Height);
      }
    }

    /// <summary>
    /// Sits immediately left of SamplerRegion, or has zero width at its left edge when disabled.
    /// Example: Width 200 with both shown gives sampler 172–200 and palette 144–172.
    /// </summary>
    public RectangleF PaletteRegion
    {
      get
      {
        var sampler = SamplerRegion;
        return ProvidePalette ? new RectangleF(sampler.Left - IconWidth, sampler.Top, IconWidth, sampler.Height) : new RectangleF(sampler.Left, sampler.Top, 0, sampler.Height);
      }
    }

    /// <summary>
    /// Everything left of the palette zone, for example 0–144 in the 200 wide case.
    /// </summary>
    public RectangleF PickerRegion
    {
      get
      {
        if (!ProvidePicker) return RectangleF.Empty;
        var area = new RectangleF(0, 0, Width, Height);
        var upto = PaletteRegion.Left;
        return RectangleF.FromSides(area.Left, area.Top, upto, area.Bottom);
      }
    }

    private void MouseEnterHandler(object sender, MouseEventArgs e)
    {
      // Combines the fade with 1; DrawIcons reads the result back as icon opacity.
      _iconFade = _iconFade + (+1);
      Invalidate();
    }
    
    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      _iconFade = _iconFade + (+0);
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Cleared on every press so a menu built for an earlier plural state is not shown again.
      ContextMenu = null;
      if (!Enabled) return;

      // A primary press samples single pixels (radius 0); an alternate press samples with radius
      // 30. Other buttons start no sampler but are still swallowed here.
      if (ProvideSampler && SamplerRegion.Contains(e.Location, 0f))
      {
        
        if (e.Buttons == MouseButtons.Primary)
        {
          _sampler = new ScreenSampler(SamplerSize) {Radius = 0};
        }

        if (e.Buttons == MouseButtons.Alternate)
        {
          _sampler = new ScreenSampler(SamplerSize) {Radius = 30};
        }

        e.Handled = true;
        return;
      }

      if (ProvidePalette && PaletteRegion.Contains(e.Location, 0f))
      {
        CustomPaletteControl.PopupPalette(PaletteColourPicked);
        return;
      }

      // Primary presses end here whether or not they hit the picker, so base handling only sees
      // other buttons.
      if (e.Buttons == MouseButtons.Primary)
      {
        if (ProvidePicker && PickerRegion.Contains(e.Location, 0f))
        {
          var layout = PickerLayout.Default;
          if (ShowTransparency) layout |= PickerLayout.AlphaSlider;
          if (ShowContextualColours) layout |= PickerLayout.ContextualModel;

          // Mid grey is the starting colour when Values is empty.
          var pivot = new Eto.Drawing.Color(0.5f, 0.5f, 0.5f, 1.0f);
          if (Values.Count == 1) pivot = Values[0];
          else if (Values.Count > 1) pivot = Values.Average;

          // Special colours are handed to the picker in their special form instead of as plain
          // RGB.
          var special = pivot.TryParseSpecialColour();
          if (special == SpecialColour.None)
            ColourPickerControl.Show(Types.Colour.Colour.FromEto(pivot), layout, null, null, PickerOnColourChanged);
          else
            ColourPickerControl.Show(Types.Colour.Colour.FromSpecial(special), layout, null, null, PickerOnColourChanged);
        }
        return;
      }

      if (e.Buttons == MouseButtons.Alternate)
      {
        // Right-click on a plural strip offers a menu listing each colour by name with a 2×2
        // swatch.
        if (Values.State == PluralityState.Plural)
        {
          var menu = new ContextMenu();
          Values.AppendToMenu(menu.Items,
            _ => true,
            colour => ColourUiName(colour, NamedPalette.StandardCorePalette),
            _ => null,
            c => c.ToUiColour().ToBitmap(2, 2)
          );
          ContextMenu = menu;
        }
      }

      base.OnMouseDown(e);
    }
    
    /// <summary>
    /// Clears any sampler state before assigning, then returns focus from the popup to this
    /// control.
    /// </summary>
    private void PaletteColourPicked(Eto.Drawing.Color colour)
    {
      CleanUpScreenSamplerFields();
      Values.Assign(colour);
      Focus();
    }

    private void PickerOnColourChanged(ColourPicker picker)
    {
      // Icon-space colours are converted directly; other spaces use the picker's implied colour.
      if (picker.CurrentColour.Space == Space.Icon)
        Values.Assign(picker.CurrentColour.ToEto());
      else
        Values.Assign(picker.ImpliedColour);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (_sampler != null)
      {
        // Each move while the button is held samples at the screen cursor, replaces _samplerImage
        // and assigns the colour. Assigning raises ColourChanged continuously during the drag.
        var colour = _sampler.Sample(Mouse.Position, out _samplerImage);

        Values.Assign(colour);
        Invalidate();
        return; // prohibit base tooltip from triggering
      }

      base.OnMouseMove(e);
    }

    /// <summary>
    /// Ends any sampling, so the next paint returns to the normal strip.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      CleanUpScreenSamplerFields();
      Invalidate();
      base.OnMouseUp(e);
    }

    /// <summary>
    /// Names a special colour by its UI name. Otherwise it uses the nearest entry in the palette
    /// and appends "~" when the distance exceeds 2.0, marking an approximate match.
    /// </summary>
    private string ColourUiName(Eto.Drawing.Color colour, NamedPalette palette)
    {
      var special = colour.TryParseSpecialColour();
      if (special == SpecialColour.None)
      {
        var pair   = palette.Find(colour, out var distance);
        var result = pair.Name.Trim();
        if (distance > 2.0) result += "~";
        return result;
      }

      return special.UiName();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (!Enabled)
      {
        e.Graphics.DrawDisabledMotif(this);
        return;
      }

      if (_samplerImage != null)
      {
        // The whole sample bitmap is stretched over the control, so its centre is the control
        // centre.
        e.Graphics.DrawImage(_samplerImage, new RectangleF(0, 0, Width, Height));

        var w = Width / 2.0f; // Why not Left+Width/2? Well. The image is being blitted in its entirety anyway...
        var h = Height / 2.0f;
        var p = new PointF(w, h);

        // A dashed circle shows the averaging radius, but only for alternate-button sampling.
        if (_sampler.Radius > 0)
          using (var pen = new Pen(Colors.Black))
          {
            pen.SetDash(2, 2);
            e.Graphics.DrawCircle(pen, new CircleF(p, _sampler.Radius));
          }

        e.Graphics.DrawColourPivot(Values.Average, p, 5);
      }
      else
      {
        // Before all else, the rectangle should be filled with colours,
        // because all else is optional and should be drawn afterwards.
        Eto.Drawing.Color bg;
        var plurality = Values.State;
        switch (plurality)
        {
          case PluralityState.Empty:
            bg = BackgroundColor;
            var rectE  = new Rectangle(0, 0, Width, Height);
            e.Graphics.Clear(bg);
            e.Graphics.AddNoise(NoiseFlavour.Monochrome, 0.25f, rectE);
            break;
          case PluralityState.Singular:
            bg = Values[0];
            e.Graphics.Clear(bg.ToUiColour());
            break;
          case PluralityState.Plural:
            // The 48×16 texture is scaled 4× and rotated 15° so the speckles read as larger tilted
            // patches.
            using (var texture = new TextureBrush(_pluralTexture))
            {
              texture.Transform = Matrix.Multiply(
                Matrix.FromScale(4.0f, 4.0f),
                Matrix.FromRotation(15.0f)
              );

              e.Graphics.FillRectangle(texture, 0, 0, Width, Height);
            }

            // Icons and text use the average colour as their background for contrast.
            bg = Values.Average;
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }

        // Then, one should paint in icons, if there is room.
        var context = Context.CreateFromGraphics(e.Graphics);

        // Icons come before the name, and the border is drawn last over both.
        DrawIcons(context, bg.ToUiColour());
        DrawName(context, bg);

        // Finally draw the border, unconditionally. It's only pretty.
        var border = new Rectangle(0, 0, Width - 1, Height - 1);
        var color  = Eto.Drawing.SystemColors.Control.Darken(0.25f);
        e.Graphics.DrawRectangle(color, border);
      }
    }

    private void DrawIcons(Context context, Eto.Drawing.Color background)
    {
      if (!Enabled) return;
      if (_samplerImage != null) return;

      // Both icon zones must be at least 4 wide; otherwise there is no room and nothing is drawn.
      if (PaletteRegion.Width < 4)
        if (SamplerRegion.Width < 4)
          return;

      var f = _iconFade.Evaluate(DateTime.UtcNow);
      // While the fade is still running, a repaint is scheduled 20 ms later. Repeated paints keep
      // the animation moving until it finishes.
      if (_iconFade.State != State.Finished) new DelayedMethod(() => Invalidate(), 20);

      if (Values.State == PluralityState.Plural)
      {
        // On a plural strip a fading band of the average colour sits behind the icons so they stay
        // readable over the speckles.
        var border = RectangleF.FromSides(PaletteRegion.Left, -1, Width + 1, Height + 2);
        context.Graphics.DrawFadingColour(background, border, 50, 0);
      }

      // Nearly invisible icons are skipped entirely.
      if (f < 0.01f) return;

      // palette
      if (PaletteRegion.Width > 4)
      {
        var rect = PaletteRegion;
        rect.Inflate(-2, -2);

        var inner = new IconContext(context, rect, background);
        _iconPalette.Draw(inner);
        // The icon is drawn fully opaque, then covered with background at alpha 1−f, which gives
        // the fade.
        if (f < 1)
          context.Graphics.FillRectangle(
            background.WithA(1.0f - f),
            rect.AdjustSides(2, 2)
          );
      }

      // sampler
      if (SamplerRegion.Width > 4)
      {
        var rect = SamplerRegion;
        rect.Inflate(-2, -2);

        var inner = new IconContext(context, rect, background);
        _iconSampler.Draw(inner);
        if (f < 1)
          context.Graphics.FillRectangle(
            background.WithA(1.0f - f),
            rect.AdjustSides(2, 2)
          );
      }
    }

    /// <summary>
    /// The label is "None", the colour's UI name, or a count such as "3 Colours", depending on
    /// Values.State.
    /// </summary>
    private void DrawName(Context context, Eto.Drawing.Color background)
    {
      if (!Enabled) return;
      if (!ShowName) return;

      string str;
      switch (Values.State)
      {
        case PluralityState.Empty:    str = "None";                                                    break;
        case PluralityState.Singular: str = ColourUiName(background, NamedPalette.StandardCorePalette); break;
        case PluralityState.Plural:   str = Values.Count + " Colours";                                 break;
        default:                      throw new ArgumentOutOfRangeException();
      }

      if (string.IsNullOrWhiteSpace(str)) return;
      var font = Fonts.Sans(9, FontStyle.Italic);

      // On a plural strip a band fading from the average colour sits behind the measured text
      // width so the text stays readable.
      if (Values.State == PluralityState.Plural)
      {
        var measure = context.Graphics.MeasureString(font, str).Width;
        var border  = new RectangleF(0, -1, measure, Height + 2);
        context.Graphics.DrawFadingColour(Values.Average, border, 0, 50);
      }

      // Text colour is contrasted against the background. It is anchored left-centre at 5% across
      // the picker zone, so it never overlaps the icons.
      context.Graphics.DrawAnchoredText(
        font,
        background.ToUiColour().Contrast(0.8f),
        str,
        TextAnchor.CentreLeft,
        PickerRegion.PointAt(0.05f, 0.5f)
      );
    }
  }
}
