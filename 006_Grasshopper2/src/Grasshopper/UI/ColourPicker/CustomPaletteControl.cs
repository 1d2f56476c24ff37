using System;
using Grasshopper.Extensions;
using Eto.Forms;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.ColourPicker
{
  /// <summary>
  /// Partially implements a flex control that renders a traditional colour picker palette.
  /// </summary>
  public sealed class CustomPaletteControl : FlexControl
  {
    /// <inheritdoc/>
    public CustomPaletteControl(CustomPalette palette = null)
    {
      // A null palette falls back to the default square grid of default entries.
      palette ??= new CustomPalette(CustomPalette.DefaultSize, CustomPalette.DefaultSize, CustomPalette.DefaultEntries);
      this.Palette = palette;
      // Each palette cell gets 32 units per side, so an 8 by 8 palette gives a 256 by 256 control.
      this.Size = new(palette.Columns * 32, palette.Rows * 32);
      this.Draw += this.OnDraw;
      this.MouseDown += this.OnMouseDown;
    }

    private CustomPalette Palette { get; }

    /// <summary>
    /// Event that triggers when a palette entry is selected.
    /// </summary>
    public event EventHandler<CustomPaletteEntryClickedEventArgs> EntrySelected;

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      // Clicks that land on no entry raise nothing.
      if (this.Palette.EntryAt(e.Location) is { } entry)
        this.EntrySelected?.Invoke(this, new(this, entry));
    }

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      e.Graphics.Control.Clear(this.BackgroundColor);
      this.Palette.Draw(e.Graphics.ControlContext, this.InnerBounds.AdjustSides(1f, 1f, 0f, 0f));
    }

    /// <summary>
    /// Creates a popup palette of the GH logo colours.
    /// </summary>
    /// <param name="callback">
    /// Action to take after successful palette lookup (this will be called on the Eto thread).
    /// <para>The action will not be called if the user has dismissed the popup window.</para>
    /// </param>
    public static void PopupPalette(Action<Eto.Drawing.Color> callback)
    {
      PopupPalette(new(CustomPalette.DefaultSize, CustomPalette.DefaultSize, CustomPalette.DefaultEntries), callback);
    }

    /// <summary>
    /// Creates a popup palette of the specified colours.
    /// </summary>
    /// <param name="palette">Palette representation.</param>
    /// <param name="callback">
    /// Action to take after successful palette lookup (this will be called on the Eto thread).
    /// <para>The action will not be called if the user has dismissed the popup window.</para>
    /// </param>
    public static void PopupPalette(CustomPalette palette, Action<Eto.Drawing.Color> callback)
    {
      // The callback rides in Tag so one shared static handler can serve every popup without a
      // closure per popup.
      var control = new CustomPaletteControl(palette)
      {
        BackgroundColor = Eto.Drawing.SystemColors.Control,
        Tag = callback
      };
      control.EntrySelected += PaletteOnEntrySelected;

      // A borderless, topmost window kept out of the taskbar and centred on the cursor, so the
      // click that opened it lands in the middle of the grid.
      var form = new Form
      {
        Topmost = true,
        Content = control,
        Resizable = false,
        ShowActivated = true,
        ShowInTaskbar = false,
        ClientSize = control.Size,
        WindowStyle = WindowStyle.None,
        Location = Eto.Forms.Mouse.Position.Move(-0.5f * control.Width, -0.5f * control.Height).ToPoint()
      };
      // Losing focus is how the user dismisses the popup, and on that path the callback is never
      // called.
      form.LostFocus += PopupOnLostFocus;
      form.Show();
    }

    private static void PopupOnLostFocus(object sender, EventArgs eventArgs)
    {
      var form = sender as Form;
      // Any exception from Close is swallowed, so dismissing the popup never throws back into the
      // UI loop.
      try
      {
        form?.Close();
      }
      catch { }
    }

    private static void PaletteOnEntrySelected(object sender, CustomPaletteEntryClickedEventArgs e)
    {
      // The control comes from the event args, so this handler needs no reference to the form that
      // owns it.
      var control = e.Control;

      // Since the colours are predefined, user is likely interested in simply using it
      if (control.Tag is Action<Eto.Drawing.Color> { } callback)
        callback(e.Entry.Colour);

      // The popup closes only after the callback has run; any exception from Close is ignored here
      // as well.
      try
      { control.FindParent<Form>().Close(); }
      catch { }
    }
  }
}
