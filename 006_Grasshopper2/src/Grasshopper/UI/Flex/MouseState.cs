/*
 * Records mouse snapshots and measures movement between them. MouseState captures position in
 * control and content space, buttons, modifier keys and a UTC timestamp at construction.
 * MouseMoveData keeps the state where a move began beside the latest one, along with a
 * caller-defined mode, and derives offsets from the pair. MouseStateHistory keeps states ordered
 * by time in two parallel lists, so the time list can be binary-searched. Its trimming methods
 * remove entries from the middle and keep the first state.
 */
using System;
using System.Collections.Generic;
using Eto;
using Eto.Drawing;
using Eto.Forms;
namespace Grasshopper.UI.Flex
{
  public class MouseState
  {
    /// <summary>
    /// Modifier flags and time are read when the object is built, not taken from any event.
    /// </summary>
    public MouseState(PointF controlPoint, PointF contentPoint, MouseButtons buttons)
    {
      IsEmpty = false;
      Time = DateTime.UtcNow;
      Alt = FlexControl.AltKeyDown;
      Shift = FlexControl.ShiftKeyDown;
      Control = FlexControl.ControlKeyDown;
      ControlPoint = controlPoint;
      ContentPoint = contentPoint;
      Buttons = buttons;
    }

    /// <summary>
    /// The content point is mapped through the control's projection as it is at construction time.
    /// </summary>
    public MouseState(IFlexControl control, MouseEventArgs e)
    {
      if (control == null) { throw new ArgumentNullException(nameof(control)); }
      if (e == null) { throw new ArgumentNullException(nameof(e)); }
      IsEmpty = false;
      Time = DateTime.UtcNow;
      Alt = FlexControl.AltKeyDown;
      Shift = FlexControl.ShiftKeyDown;
      Control = FlexControl.ControlKeyDown;
      ControlPoint = e.Location;
      ContentPoint = control.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      Buttons = e.Buttons;
    }

    private MouseState()
    {
      IsEmpty = true;
      ControlPoint = PointF.Empty;
      ContentPoint = PointF.Empty;
      Buttons = MouseButtons.None;
      Time = DateTime.MinValue;
      Control = false;
      Shift = false;
      Alt = false;
      Tag = null;
    }

    /// <summary>
    /// Returns a new instance on every access, so test IsEmpty rather than comparing references.
    /// </summary>
    public static MouseState Empty => new MouseState();
    public Boolean IsEmpty { get; }
    public PointF ControlPoint { get; }
    public PointF ContentPoint { get; }
    public MouseButtons Buttons { get; }
    public DateTime Time { get; }
    public Boolean Control { get; }
    public Boolean Shift { get; }
    public Boolean Alt { get; }
    public Object? Tag { get; set; }

    /// <summary>
    /// Identical references, including both null, match first. Otherwise a null on either side
    /// fails, and the rest falls to Tag's own Equals.
    /// </summary>
    public Boolean IsTag(Object? value)
    {
      if (value == Tag) { return true; }
      if (Tag is null) { return false; }
      if (value is null) { return false; }
      return Tag.Equals(value);
    }

    public Single ControlSpaceDistance(MouseState other)
    {
      return ControlPoint.Distance(other.ControlPoint);
    }

    public Single ContentSpaceDistance(MouseState other)
    {
      return ContentPoint.Distance(other.ContentPoint);
    }
  }

  public class MouseMoveData<T> where T : Enum
  {
    /// <summary>
    /// Both points are set to e.Location, so states built from raw events report control-space
    /// values in the content-space members too.
    /// </summary>
    public MouseMoveData(MouseEventArgs e, T mode) : this(new MouseState(e.Location, e.Location, e.Buttons), mode)
    {
    }
    public MouseMoveData(MouseState state, T mode)
    {
      InitialMode = mode;
      CurrentMode = mode;
      InitialState = state ?? throw new ArgumentNullException(nameof(state));
      CurrentState = InitialState;
    }

    public T InitialMode { get; }
    public T CurrentMode { get; private set; }
    public Object? Tag { get; set; }

    public MouseState InitialState { get; }
    public MouseState CurrentState { get; private set; }

    public void UpdateState(MouseEventArgs e)
    {
      UpdateState(e, CurrentMode);
    }

    public void UpdateState(MouseEventArgs e, T newMode)
    {
      UpdateState(new MouseState(e.Location, e.Location, e.Buttons), newMode);
    }

    public void UpdateState(MouseState newState)
    {
      UpdateState(newState, CurrentMode);
    }

    public void UpdateState(MouseState newState, T newMode)
    {
      CurrentMode = newMode;
      CurrentState = newState ?? throw new ArgumentNullException(nameof(newState));
    }

    public Single ControlSpaceDistance => InitialState.ControlSpaceDistance(CurrentState);
    public Single ControlSpaceVertical => CurrentState.ControlPoint.Y - InitialState.ControlPoint.Y;
    public Single ControlSpaceHorizontal => CurrentState.ControlPoint.X - InitialState.ControlPoint.X;
    public Single ContentSpaceDistance => InitialState.ContentSpaceDistance(CurrentState);
    public Single ContentSpaceVertical => CurrentState.ContentPoint.Y - InitialState.ContentPoint.Y;
    public Single ContentSpaceHorizontal => CurrentState.ContentPoint.X - InitialState.ContentPoint.X;
  }

  public class MouseStateHistory
  {
    /// <summary>
    /// Entry i of _times is always _states[i].Time, and both lists stay sorted ascending, which the
    /// binary search in FindIndexAfter relies on.
    /// </summary>
    private readonly List<MouseState> _states = new List<MouseState>(1000);
    private readonly List<DateTime> _times = new List<DateTime>(1000);

    public Int32 Count => _states.Count;
    public MouseState this[Int32 index] => _states[index];
    public MouseState First => _states.Count == 0 ? null : _states[0];
    public MouseState Last => _states.Count == 0 ? null : _states[_states.Count - 1];
    public Single ControlSpaceDistance => _states.Count == 0 ? 0.0f : First.ControlSpaceDistance(Last);
    public Single ContentSpaceDistance => _states.Count == 0 ? 0.0f : First.ContentSpaceDistance(Last);

    /// <summary>
    /// Measures the greatest distance from the first state to any later one, not between any two
    /// states. Squared lengths are compared and the square root is taken once. Fewer than two
    /// states give 0.
    /// </summary>
    public Single ControlSpaceMaxDistance
    {
      get
      {
        if (_states.Count < 2) { return 0.0f; }
        Single result = 0.0f;
        Single bx = _states[0].ControlPoint.X, by = _states[0].ControlPoint.Y;
        for (Int32 i = 1; i < _states.Count; i++)
        {
          Single xx = _states[i].ControlPoint.X, xy = _states[i].ControlPoint.Y;
          Single dx = xx - bx, dy = xy - by;
          Single d = dx * dx + dy * dy;
          if (d > result) { result = d; }
        }
        if (result <= 0.0f) { return result; }
        return (Single) Math.Sqrt(result);
      }
    }

    public Single ContentSpaceMaxDistance
    {
      get
      {
        if (_states.Count < 2) { return 0.0f; }
        Single result = 0.0f;
        Single bx = _states[0].ContentPoint.X, by = _states[0].ContentPoint.Y;
        for (Int32 i = 1; i < _states.Count; i++)
        {
          Single xx = _states[i].ContentPoint.X, xy = _states[i].ContentPoint.Y;
          Single dx = xx - bx, dy = xy - by;
          Single d = dx * dx + dy * dy;
          if (d > result) { result = d; }
        }
        if (result <= 0.0f) { return result; }
        return (Single) Math.Sqrt(result);
      }
    }

    public void Clear()
    {
      _states.Clear();
      _times.Clear();
    }

    /// <summary>
    /// Removes everything between the first state and the first state at or after time. For
    /// example, times 0,1,2,3,4 with time 2.5 give index 3, which removes entries 1 and 2 and
    /// leaves 0,3,4. A time past the end leaves only the first state.
    /// </summary>
    public void Clear(DateTime time)
    {
      Int32 index = FindIndexAfter(time);
      if (index < 0) { index = _states.Count; }
      if (index < 1) { return; }
      _states.RemoveRange(1, index - 1);
      _times.RemoveRange(1, index - 1);
    }

    /// <summary>
    /// Keeps the first state plus the last amount states. For example, 10 states with amount 3
    /// remove indices 1 to 6, leaving 4 states.
    /// </summary>
    public void Clear(Int32 amount)
    {
      Int32 count = Count;
      if (count <= amount) { return; }
      _states.RemoveRange(1, count - amount - 1);
      _times.RemoveRange(1, count - amount - 1);
    }

    /// <summary>
    /// Returns the index of a state with exactly this time, otherwise the first later one. It
    /// returns -1 when every state is earlier or the history is empty.
    /// </summary>
    public Int32 FindIndexAfter(DateTime time)
    {
      Int32 location = _times.BinarySearch(time);
      if (location >= 0) { return location; }
      location = ~location;
      if (location == _states.Count) { return -1; }
      return location;
    }

    /// <summary>
    /// Returns the index just before FindIndexAfter's result, or the last index when every state is
    /// earlier. Gives -1 when the history is empty or the first state isn't earlier.
    /// </summary>
    public Int32 FindIndexBefore(DateTime time)
    {
      if (_states.Count == 0) { return -1; }
      Int32 index = FindIndexAfter(time);
      if (index < 0) { return _states.Count - 1; }
      return index - 1;
    }

    public void Add(MouseState state)
    {
      if (state == null) { throw new ArgumentNullException(nameof(state)); }
      if (_states.Count == 0)
      {
        _states.Add(state);
        _times.Add(state.Time);
        return;
      }

      // In-order and equal times are appended, which keeps arrival order among ties; other states
      // are inserted before the first entry at an equal or later time.
      if (state.Time >= Last.Time)
      {
        _states.Add(state);
        _times.Add(state.Time);
        return;
      }

      Int32 location = FindIndexAfter(state.Time);
      if (location < 0) { location = Count; }
      _states.Insert(location, state);
      _times.Insert(location, state.Time);
    }
  }
}
