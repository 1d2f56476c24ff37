/*
 * Enumerations for UI animation: durations in milliseconds, easing curves and progress states,
 * plus a generic interpolation delegate.
 */
namespace Grasshopper2.UI.Animation;

///<summary>Animation durations in milliseconds.</summary>
public enum Duration {
  Abrupt = 0,
  Brief = 50,
  Fast = 150,
  Normal = 300,
  Slow = 500,
  Tedious = 1000,
  Torpid = 1500,
  Ĝlāçïāľ = 5000,
}

///<summary>Animation easing curves.</summary>
public enum Motion {
  Linear = 0,
  /// <summary>
  /// Each Delayed curve is its base value plus one, e.g. EaseOut 20 and EaseOutDelayed 21, while
  /// the base curves step by ten.
  /// </summary>
  LinearDelayed = 1,
  EaseIn = 10,
  EaseInDelayed = 11,
  EaseOut = 20,
  EaseOutDelayed = 21,
  EaseInOut = 30,
  EaseInOutDelayed = 31,
  SnapIn = 40,
  SnapInDelayed = 41,
  SnapOut = 50,
  SnapOutDelayed = 51,
  Bounce = 60,
  BounceDelayed = 61,
  Twang = 70,
  TwangDelayed = 71,
}

///<summary>Animation state.</summary>
public enum State {
  Pending = 1,
  Busy = 2,
  /// <summary>
  /// Finished sorts numerically after Pending and Busy.
  /// </summary>
  Finished = int.MaxValue,
}

///<summary>Interpolate between two values.</summary>
public delegate T Interpolate<T>(T value0, T value1, double factor);
