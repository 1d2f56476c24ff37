using Rhino.Runtime.Code.Editor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Describes a one-dimensional linear function, y = f(x).
/// </summary>
public class Linear : TweenFunction<float>
{
  protected readonly float m_slope;


  public Linear(ulong duration, int direction)
    : base(duration, direction, 1)
  {
    // The slope makes the output span 0 to 1 over the duration. For example, a duration of 1000
    // gives a slope of 0.001.
    m_slope = 1 / Convert.ToSingle(m_duration);
  }

  public override float Compute(ulong delta)
  {
    // Clamps to the duration so the value never goes past the end point.
    delta = (delta > m_duration) ? m_duration : delta;

    var value = m_slope * delta;
    // With a positive m_min the value rises, for example 250 of 1000 gives 0.25. Otherwise it
    // falls from m_max.
    return (m_min > 0)
      ? value
      : m_max - value;
  }
}

/// <summary>
/// Represents a float tween function, that loops between min and max in both
/// directions indefinitely.
/// </summary>
public class Loop : Tween1F_Loop<float, Linear> { public Loop(ulong duration) : base(new Linear(duration, 1)) { } }

/// <summary>
/// Represents a float tween function, that ping-pongs between min and max in
/// both directions indefinitely.
/// </summary>
public class Pong : Tween1F_Pong<float, Linear> { public Pong(ulong duration) : base(new Linear(duration, 1)) { } }
