using System;


using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Basic run of the mill mouse summary.  Contains no specific context.
  /// </summary>
  public class MouseState
  {
    /// <summary>
    /// Constructor cannot fail.
    /// </summary>
    public MouseState(PointF controlPoint, PointF contentPoint, MouseButtons buttons)
    {
      // Modifier keys are sampled when the state is built, not when the event was raised, so a
      // late-built state may show later key states.
      this.IsEmpty = false;
      this.Time = DateTime.UtcNow; // Right now.
      this.Alt = FlexControl.AltKeyDown;
      this.Shift = FlexControl.ShiftKeyDown;
      this.Control = FlexControl.ControlKeyDown;

      this.Buttons = buttons;

      this.ControlPoint = controlPoint;
      this.ContentPoint = contentPoint;
    }

    /// <summary>
    /// Creates a mouse state from a control and a mouse event.
    /// </summary>
    public MouseState(IFlexControl control, MouseEventArgs e)
    {
      if (control is null)
        throw new ArgumentNullException(nameof(control));
      if (e is null)
        throw new ArgumentNullException(nameof(e));

      this.IsEmpty = false;
      this.Time = DateTime.UtcNow; // Right now.
      this.Alt = FlexControl.AltKeyDown;
      this.Shift = FlexControl.ShiftKeyDown;
      this.Control = FlexControl.ControlKeyDown;
      this.ControlPoint = e.Location;
      this.ContentPoint = control.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      this.Buttons = e.Buttons;
    }

    /// <summary>
    /// Only Empty uses this constructor, so IsEmpty is true only for states from Empty.
    /// </summary>
    private MouseState()
    {
      this.IsEmpty = true;
      this.ControlPoint = PointF.Empty;
      this.ContentPoint = PointF.Empty;
      this.Buttons = MouseButtons.None;
      this.Time = DateTime.MinValue;
      this.Control = false;
      this.Shift = false;
      this.Alt = false;
      this.Tag = null;
    }

    /// <summary>
    /// Gets the empty mouse state as a simple nullity model.
    /// Use <see cref="IsEmpty"/> to check if a state is empty
    /// or not.
    /// </summary>
    public static MouseState Empty
    {
      // Returns a new instance every call, so compare with IsEmpty, never by reference.
      get { return new MouseState(); }
    }

    /// <summary>
    /// Gets a value indicating whether this state is empty or not.
    /// </summary>
    public bool IsEmpty { get; }

    /// <summary>
    /// Gets the location of the mouse in control-space.
    /// </summary>
    public PointF ControlPoint { get; }

    /// <summary>
    /// Gets the location of the mouse in content-space.
    /// </summary>
    public PointF ContentPoint { get; }

    /// <summary>
    /// Gets the buttons that were pressed.  Careful that buttons come
    /// in through both down and drag events, as well as both mouse down
    /// and mouse up!
    /// </summary>
    public MouseButtons Buttons { get; }

    /// <summary>
    /// Gets the time of the mouse state.
    /// </summary>
    public DateTime Time { get; }

    /// <summary>
    /// Gets the state of the <c>Ctrl</c> key.
    /// </summary>
    public Boolean Control { get; }

    /// <summary>
    /// Gets the state of the <c>Shift</c> key.
    /// </summary>
    public Boolean Shift { get; }

    /// <summary>
    /// Gets the state of the <c>Alt</c> key.
    /// </summary>
    public Boolean Alt { get; }

    /// <summary>
    /// Gets or sets the user-defined tag associated with this mouse state.
    /// </summary>
    public object Tag { get; set; }

    public Boolean IsTag(object value)
    {
      // Reference equality first covers both-null and the same object; Equals is used only when
      // both are non-null.
      if (value == Tag)
        return true;

      if (Tag == null)
        return false;

      if (value == null)
        return false;

      return Tag.Equals(value);
    }

    public float ControlSpaceDistance(MouseState other)
      => this.ControlPoint.Distance(other.ControlPoint);

    public float ContentSpaceDistance(MouseState other)
      => this.ContentPoint.Distance(other.ContentPoint);
  }
}
