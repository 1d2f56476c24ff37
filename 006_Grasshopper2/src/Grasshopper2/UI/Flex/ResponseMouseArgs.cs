/*
 * Wraps an Eto mouse event for response handlers, reading button, key and wheel data straight from
 * it and writing Handled back to it, so marking the wrapper handled marks the original event.
 */
using System;
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI.Flex
{
  public sealed class ResponseMouseArgs
  {
    private readonly Control _control;

    public ResponseMouseArgs(FlexControl host, MouseEventArgs eto)
    {
      this._control = host ?? throw new ArgumentNullException(nameof(host));
      this.UnderlyingEtoEventArgs = eto ?? throw new ArgumentNullException(nameof(eto));

      this.ControlLocation = eto.Location;
      // With a FlexControl host, the content location is mapped from control space through that
      // host.
      this.ContentLocation = host.Map(eto.Location, CoordinateSystem.Control, CoordinateSystem.Content);
    }

    public ResponseMouseArgs(MouseEventArgs eto, Control control = null)
    {
      this._control = control;
      this.UnderlyingEtoEventArgs = eto ?? throw new ArgumentNullException(nameof(eto));

      this.ControlLocation = eto.Location;
      // Without a FlexControl host no mapping is done, so the content location repeats the control
      // location; the control may also be null, in which case Invalidate does nothing.
      this.ContentLocation = eto.Location;
    }

    public PointF ControlLocation { get; }

    public PointF ContentLocation { get; }

    public MouseButtons Buttons
    {
      get { return this.UnderlyingEtoEventArgs.Buttons; }
    }

    public Keys Modifiers
    {
      get { return this.UnderlyingEtoEventArgs.Modifiers; }
    }

    public SizeF Delta
    {
      get { return this.UnderlyingEtoEventArgs.Delta; }
    }

    public Single Pressure
    {
      get { return this.UnderlyingEtoEventArgs.Pressure; }
    }

    public Boolean Handled
    {
      get { return this.UnderlyingEtoEventArgs.Handled; }
      set { this.UnderlyingEtoEventArgs.Handled = value; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public MouseEventArgs UnderlyingEtoEventArgs { get; }

    public void Invalidate()
      => this._control?.Invalidate();
  }
}
