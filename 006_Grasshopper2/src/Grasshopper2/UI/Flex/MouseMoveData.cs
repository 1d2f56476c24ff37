/*
 * Tracks a mouse gesture from its starting state to its latest one, paired with a caller-defined
 * enum mode, and derives distances and signed offsets between the two in control and content
 * space. Every UpdateState overload funnels into the one taking a state and a mode, so only
 * CurrentState and CurrentMode ever change while the initial values stay fixed.
 */
using System;


using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI.Flex
{
  public class MouseMoveData<T> where T : Enum
  {
    public MouseMoveData(MouseEventArgs e, T mode)
      : this(new MouseState(e.Location, e.Location, e.Buttons), mode) { }

    public MouseMoveData(MouseState state, T mode)
    {
      this.InitialMode = mode;
      this.CurrentMode = mode;

      InitialState = state ?? throw new ArgumentNullException(nameof(state));

      CurrentState = InitialState;
    }

    public T InitialMode { get; }

    public T CurrentMode { get; private set; }

    public Object Tag { get; set; }

    public MouseState InitialState { get; }

    public MouseState CurrentState { get; private set; }

    public void UpdateState(MouseEventArgs e)
    {
      this.UpdateState(e, this.CurrentMode);
    }

    public void UpdateState(MouseEventArgs e, T newMode)
    {
      this.UpdateState(new MouseState(e.Location, e.Location, e.Buttons), newMode);
    }

    public void UpdateState(MouseState newState)
    {
      this.UpdateState(newState, this.CurrentMode);
    }

    public void UpdateState(MouseState newState, T newMode)
    {
      this.CurrentMode = newMode;
      this.CurrentState = newState ?? throw new ArgumentNullException(nameof(newState));
    }

    public float ControlSpaceDistance
    {
      get { return this.InitialState.ControlSpaceDistance(this.CurrentState); }
    }

    public float ControlSpaceVertical
    {
      // Current minus initial, so a start Y of 10 and a current Y of 25 gives 15; the sign keeps
      // the direction.
      get { return this.CurrentState.ControlPoint.Y - this.InitialState.ControlPoint.Y; }
    }

    public float ControlSpaceHorizontal
    {
      get { return this.CurrentState.ControlPoint.X - this.InitialState.ControlPoint.X; }
    }

    public float ContentSpaceDistance
    {
      get { return this.InitialState.ContentSpaceDistance(this.CurrentState); }
    }

    public float ContentSpaceVertical
    {
      get { return this.CurrentState.ContentPoint.Y - this.InitialState.ContentPoint.Y; }
    }

    public float ContentSpaceHorizontal
    {
      get { return this.CurrentState.ContentPoint.X - this.InitialState.ContentPoint.X; }
    }
  }
}
