/*
 * Carries a rotation gesture's amount and its location in both spaces to response handlers, with a
 * caller-supplied flag for a new gesture. Invalidate asks the host control to repaint; the host is
 * required at construction.
 */
using System;


using Eto.Drawing;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Event data for a rotation gesture over a control.
  /// </summary>
  public sealed class ResponseRotationArgs
  {
    private readonly FlexControl _control;

    public ResponseRotationArgs(FlexControl host, PointF controlLocation,
                                PointF contentLocation, float rotation, Boolean isNewGesture)
    {
      this._control = host ?? throw new ArgumentNullException(nameof(host));
      this.ControlLocation = controlLocation;
      this.ContentLocation = contentLocation;
      this.Rotation = rotation;
      this.IsNewGesture = isNewGesture;
    }

    public PointF ControlLocation { get; }

    public PointF ContentLocation { get; }

    public float Rotation { get; }

    public Boolean IsNewGesture { get; }

    public void Invalidate()
      => this._control?.Invalidate();
  }
}
