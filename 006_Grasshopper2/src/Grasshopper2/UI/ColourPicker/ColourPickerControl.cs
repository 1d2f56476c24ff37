/*
 * Wraps a ColourPicker in a fixed-zoom FlexControl and opens it in a topmost TransientForm, either
 * non-modally or modally. The picker is laid out once at the origin and drawn centred inside a
 * control 2 units larger than its computed bounds. Picker events are re-raised with the control as
 * owner, and the picker and its child responsives are registered so they receive input. Dwelling
 * the mouse shows a tooltip for the colour info area, the sampler button or a colour-space button.
 * Settings that are not passed in fall back to the picker's most recent space, palette and
 * discrete mode.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.ColourPicker
{
  public sealed class ColourPickerControl : FlexControl
  {
    public ColourPickerControl(global::Eto.Drawing.Color colour)
      : this(colour, PickerLayout.Default)
    { }

    /// <summary>
    /// Uses the most recently used space, palette and discrete setting instead of asking the caller
    /// for them.
    /// </summary>
    public ColourPickerControl(global::Eto.Drawing.Color colour, PickerLayout layout)
      : this
      ( Types.Colour.Colour.FromEto(colour)
      , layout
      , ColourPicker.MostRecentSpace
      , ColourPicker.MostRecentPalette
      , ColourPicker.MostRecentDiscrete
      )
    { }

    public ColourPickerControl(Types.Colour.Colour colour, PickerLayout layout, Types.Colour.Space space, string palette, bool discrete)
    {
      // The extra 2 units in width and height leave a margin around the picker. DrawHandler
      // centres the picker within it.
      var size = ColourPicker.ComputeBounds(layout);
      Width  = size.Width  + 2;
      Height = size.Height + 2;
      ContentBounds = new global::Eto.Drawing.RectangleF(new global::Eto.Drawing.PointF(0, 0), size);

      Picker = new ColourPicker(layout, colour, space, palette, discrete);
      // Layout runs once at the origin, so picker hit regions are in content coordinates.
      // MouseDwellHandler tests content points directly against them.
      Picker.PerformLayout(new global::Eto.Drawing.PointF(0f,0f));
      Picker.ImpliedColourChanged  += ImpliedColourChangedHandler;
      Picker.SpaceChanged           += SpaceChangedHandler;
      Picker.DisplayExpired         += (_, __) => { Invalidate(); };
      // Zoom is pinned to 1, so the pixel layout computed above is never scaled.
      MinimumZoom = 1f;
      MaximumZoom = 1f;
      // The picker and each of its child responsives must be registered for them to receive mouse
      // interaction.
      RegisterIResponsive(Picker);
      foreach (var child in Picker.ChildResponsives)
        RegisterIResponsive(child);

      Draw        += DrawHandler;
      MouseDwell  += MouseDwellHandler;
    }

    public global::Eto.Drawing.Size IdealSize => new(Picker.Width+2, Picker.Height+2);

    public ColourPicker Picker { get; }

    /// <summary>
    /// Read live from the picker on each access, so it always reflects the current implied colour.
    /// </summary>
    public global::Eto.Drawing.Color Colour => Picker.ImpliedColour;

    public event EventHandler<BeforeAfterEventArgs<ColourPickerControl, global::Eto.Drawing.Color>> ColourChanged;

    public event EventHandler<BeforeAfterEventArgs<ColourPickerControl, Types.Colour.Space>> ModelChanged;

    /// <summary>
    /// Re-raises the picker event with this control as owner, carrying over the old and new values
    /// unchanged.
    /// </summary>
    private void ImpliedColourChangedHandler(object sender, BeforeAfterEventArgs<ColourPicker, global::Eto.Drawing.Color> e)
    {
      var ew = new BeforeAfterEventArgs<ColourPickerControl, global::Eto.Drawing.Color>(this, e.Old, e.New);
      ColourChanged?.Invoke(this, ew);
    }

    private void SpaceChangedHandler(object sender, BeforeAfterEventArgs<ColourPicker, Types.Colour.Space> e)
    {
      var ew = new BeforeAfterEventArgs<ColourPickerControl, Types.Colour.Space>(this, e.Old, e.New);
      ModelChanged?.Invoke(this, ew);
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // Centres the picker. For example, a width of 302 and a picker width of 300 give an offset
      // of 1.
      var x = (Width  - Picker.Width)/2;
      var y = (Height - Picker.Height)/2;
      Picker.Draw(e.Graphics.ContentContext, new global::Eto.Drawing.PointF(x,y));
    }

    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      // The checks run in order and only the first region containing the point shows a tooltip. A
      // point outside all three regions shows nothing.
      if (Picker.ColourInfo.Contains(e.ContentPoint, 0f))
        ShowColourInfoTooltip();

      else if (Picker.SamplerButton.Contains(e.ContentPoint, 0f))
        ShowColourSamplerTooltip();

      else if (Picker.ModelToolbar.Contains(e.ContentPoint, 0f))
        ShowColourSpaceTooltip(e);
    }

    private void ShowColourInfoTooltip()
    {
      var special = Colour.TryParseSpecialColour();

      global::Eto.Drawing.Color ui;
      string name, info;

      // Special colours use their own swatch, name and description instead of a palette lookup.
      if (special != UI.Icon.SpecialColour.None)
      {
        ui = special.UiColour();
        name = special.UiName();
        info = special.UiInfo();
      }
      else
      {
        // Falls back to the standard core palette when the picker has none. The swatch shows the
        // found entry's colour, not the picked colour itself.
        var palette = Picker.Palette ?? Types.Colour.NamedPalette.StandardCorePalette;
        var entry = palette.Find(Colour);

        ui = entry.Colour;
        name = palette.Describe(Colour);
        info = entry.Footnote;
      }
      UI.Tooltip.Frame.Show(Icon.StandardIcons.ColourSwatch(ui), name, info);
    }

    private void ShowColourSamplerTooltip()
    {
      var heading = "Screen Sampler";
      var info    = "Click and drag from here to pick a colour off the screen.";
      UI.Tooltip.Frame.Show(Icon.StandardIcons.ColourPipette(Icon.SpecialColour.Foreground), heading, info);

    }

    private void ShowColourSpaceTooltip(MouseDwellEventArgs e)
    {
      // The first model button containing the point supplies the tooltip. If no button contains
      // it, no tooltip appears.
      foreach (var space in Picker.AvailableSpaces)
      {
        if (Picker.ModelButton(space).Contains(e.ContentPoint, 0f))
        {
          var cs = Picker.SpaceInstance(space);
          UI.Tooltip.Frame.Show(cs.Icon, cs.Nomen.Name, cs.Nomen.Info);
          break;
        }
      }
    }

    /* ************************************** */
    /*             Static Utilities           */
    /* ************************************** */

    /// <summary>
    /// Show the default version of the picker-based window with nothing special attached.
    /// </summary>
    /// <param name="colour">The editable colour.</param>
    /// <param name="changed">
    /// The something that happens whenever the artefact should redraw. This should always fire when its intention is to
    /// update the UI, and is also the only thing that fires if it intends to update the data. In the former scenario,
    /// this typically occurs when a slider is dragged, and in the latter scenario it happens when the window loses
    /// focus.
    /// </param>
    public static void Show(global::Eto.Drawing.Color colour, PickerLayout layout, Action<global::Eto.Drawing.Color> changed = null)
    {
      var nuance = Types.Colour.Colour.FromEto(colour);
      var space  = ColourPicker.MostRecentSpace;
      // The Icon space is only kept when the layout includes ContextualModel, otherwise the picker
      // opens in RGB.
      if (space == Types.Colour.Space.Icon && !layout.HasFlag(PickerLayout.ContextualModel))
        space = Types.Colour.Space.Rgb;

      // Palette and discrete are passed as null, so the overload below uses the most recent
      // values. The callback is adapted to report only the implied colour.
      Show(nuance.WithSpace(space), layout, null, null, picker => changed?.Invoke(picker.ImpliedColour));
    }

    public static void Show(Types.Colour.Colour colour, PickerLayout layout, string palette = null, bool? discrete = null, Action<ColourPicker> changed = null)
    {
      var space    = colour.Space;
      var palette0 = palette ?? ColourPicker.MostRecentPalette;
      var discrete0 = discrete ?? ColourPicker.MostRecentDiscrete;

      var control = new ColourPickerControl(colour, layout, space, palette0, discrete0);

      var form = new TransientForm(control, "Colour Picker"){ Topmost = true };

      // Both spatial and implied colour changes report through the same callback. Accepting a
      // colour closes the form.
      control.Picker.SpatialColourChanged  += (_, e) => { changed?.Invoke(e.Owner); };
      control.Picker.ImpliedColourChanged  += (_, e) => { changed?.Invoke(e.Owner); };
      control.Picker.ColourAccepted     += (sender, args) => form.Close();
      form.Show();
    }

    /// <summary>
    /// Show a modal version of the picker-based window.
    /// </summary>
    /// <param name="colour">The editable colour.</param>
    public static Types.Colour.Colour ShowModal(Types.Colour.Colour colour, PickerLayout layout, string palette = null, bool? discrete = null)
    {
      var space    = colour.Space;
      var palette0 = palette ?? ColourPicker.MostRecentPalette;
      var discrete0 = discrete ?? ColourPicker.MostRecentDiscrete;

      var picker      = new ColourPickerControl(colour, layout, space, palette0, discrete0);

      var form        = new TransientForm(picker, "Colour Picker"){ Topmost = true };

      // Stays null unless ColourAccepted fires, so closing the window any other way returns null.
      Types.Colour.Colour picked = null;
      picker.Picker.ColourAccepted  += (sender, args) =>
      {
        picked = picker.Picker.CurrentColour;
        form.Close();
      };
      var closed  = false;
      form.Closed += (_,__) => closed = true;
      form.Show();

      // Simulates modality by pumping the application's event loop until the form's Closed event
      // sets the flag.
      while (!closed)
        global::Eto.Forms.Application.Instance.RunIteration();

      return picked;
    }
  }
}
