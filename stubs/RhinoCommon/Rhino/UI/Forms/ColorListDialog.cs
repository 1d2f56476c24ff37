// Stand-in for the host SDK: Rhino.UI.Forms.ColorListDialog, the colour dialog that can show a named list of
// colours (ColorList); its platform handler shows it for a control and tells when it becomes active or not.
using System;
using Eto;
using Eto.Forms;

namespace Rhino.UI.Forms
{
  [Handler(typeof(IHandler))]
  public class ColorListDialog : ColorDialog
  {
    public new interface IHandler : ColorDialog.IHandler
    {
      DialogResult ShowDialog(Control parent);
    }

    public new interface ICallback : ColorDialog.ICallback
    {
      void OnIsActiveChanged(ColorListDialog widget, EventArgs e);
    }

    public event EventHandler<EventArgs> IsActiveChanged;

    protected virtual void OnIsActiveChanged(EventArgs e) => IsActiveChanged?.Invoke(this, e);

    static readonly object s_callback = new Callback();

    protected override object GetCallback() => s_callback;

    protected new class Callback : ColorDialog.Callback, ICallback
    {
      public void OnIsActiveChanged(ColorListDialog widget, EventArgs e) => widget.OnIsActiveChanged(e);
    }
  }
}
