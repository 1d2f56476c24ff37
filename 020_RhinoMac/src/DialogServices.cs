/*
 * Shows colour selection through an Eto modal colour dialog and forwards each live colour change
 * to a caller-supplied callback. ShowColorDialog keeps that callback in a field for the length of
 * the modal call, so OnColorChanged can reach it, and clears it afterwards. The other members
 * return null or zero or throw.
 */
using Rhino.UI;
using System;
using System.Collections.Generic;

namespace RhinoMac
{
  class DialogServices : IDialogService
  {
    Rhino.UI.Dialogs.OnColorChangedEvent _colorCallback;

    public string[] ShowMultiListBox(string title, string message, IList<string> items, IList<string> defaults = null)
    {
      throw new NotImplementedException();
    }

    public object WrapAsIWin32Window(IntPtr handle)
    {
      return null;
    }
    public IntPtr ObjectToWindowHandle(object value, bool useMainRhinoWindowWhenNull)
    {
      return IntPtr.Zero;
    }

    public bool ShowColorDialog(object parent, ref Rhino.Display.Color4f color, bool allowAlpha, Rhino.UI.Dialogs.OnColorChangedEvent colorCallback)
    {
      // Kept in a field because the ColorChanged handler has no other way to reach the callback.
      _colorCallback = colorCallback;
      using (var dlg = new Controls.ModalColorDialog { AllowAlpha = allowAlpha, Color = color.ToEto() })
      {
        dlg.ColorChanged += OnColorChanged;
        var result = dlg.ShowDialog(parent as Eto.Forms.Control);
        dlg.ColorChanged -= OnColorChanged;
        if (result == Eto.Forms.DialogResult.Ok)
          color = ToColor4F(dlg.Color);
        _colorCallback = null;
        return result == Eto.Forms.DialogResult.Ok;
      }
    }

    void OnColorChanged(object sender, EventArgs e)
    {
      if (sender is Controls.ModalColorDialog dlg)
        _colorCallback?.Invoke(ToColor4F(dlg.Color));
    }

    Rhino.Display.Color4f ToColor4F(Eto.Drawing.Color color)
    {
      // Channels are passed straight across in R, G, B, A order.
      return new Rhino.Display.Color4f(color.R, color.G, color.B, color.A);
    }
  }
}
