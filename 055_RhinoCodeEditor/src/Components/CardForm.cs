/*
 * A frameless, non-resizable, unfocusable window that stays on top once shown and exposes its
 * Location as a bindable property. Subclasses hear about a show through OnVisibleChanging before
 * the window appears.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public abstract class CardForm : BaseForm
  {
    public BindableBinding<CardForm, Point> LocationBinding =>
      new BindableBinding<CardForm, Point>(this, Binding.Property<Point>(nameof(Location)));

    public override bool Visible
    {
      get => base.Visible;
      set
      {
        if (value)
        {
          // Runs before base.Visible becomes true, so a subclass can resize or repaint before the
          // window appears. Hiding skips this hook.
          OnVisibleChanging(value);
          base.Visible = true;
          Topmost = true;
        }
        else
        {
          base.Visible = false;
        }
      }
    }

    protected CardForm(Window owner)
      : base(owner)
    {
      Padding = 0;
      Resizable = false;
      AutoSize = false;
      CanFocus = false;

      WindowStyle = WindowStyle.None;

      ShowInTaskbar = false;
      ShowActivated = false;
      Closeable = false;
    }

    protected virtual void OnVisibleChanging(bool visible) { }
  }
}
