using System;

namespace Grasshopper2.UI.Animation;

/// <summary>
///   Represents a value and its animation which may be constant or variable.
/// </summary>
public class Animated<T> {

  #region Constructors

  /// <summary>
  ///   Initializes a new instance of the <see cref="Animated{T}" /> class
  ///   with initial and target values along with the associated timings.
  /// </summary>
  /// <param name="time0">The initial timestamp.</param>
  /// <param name="time1">The target timestamp.</param>
  /// <param name="value0">The initial value.</param>
  /// <param name="value1">The target value.</param>
  private Animated(DateTime time0, DateTime time1, T value0, T value1, Motion motion,
                   Interpolate<T> interpolator) {

    // Reversed timestamps are swapped rather than rejected, so Time0 is never later than Time1.
    if (time0 > time1) Maths.Swap(ref time0, ref time1);

    if (value0 is null) throw new ArgumentNullException(nameof(value0));

    if (value1 is null) throw new ArgumentNullException(nameof(value1));

    if (interpolator is null) throw new ArgumentNullException(nameof(interpolator));

    Time0 = time0;
    Time1 = time1;
    Value0 = value0;
    Value1 = value1;

    if (Settings.Animations) {
      // A start of DateTime.MinValue marks a value that is already finished, which is how
      // CreateFinished builds one.
      State = time0 == DateTime.MinValue ? State.Finished : State.Pending;
      ValueNow = value0;
    } else {
      // With animations turned off, every instance jumps straight to its target.
      State = State.Finished;
      ValueNow = value1;
    }

    Motion = motion;

    _interpolator = interpolator;

    var dt = (Time1 - Time0).Ticks;
    // A zero duration would divide by zero. Evaluate then returns before interpolating, so this
    // factor is never used.
    if (dt == 0) {
      _timeFactor = 1;
    } else {
      // Converts elapsed ticks to a 0 to 1 fraction: over 2,000,000 ticks (200 ms), 1,000,000
      // elapsed ticks gives 0.5.
      _timeFactor = 1.0 / dt;
    }
  }

  #endregion Constructors

  #region Creation

  public static Animated<T> CreateFinished(T value, Interpolate<T> interpolator) {

    return CreateFinished(value, Animators.DurationToTimeSpan(Duration.Normal), Motion.EaseInOut, interpolator);
  }

  public static Animated<T> CreateFinished(T value, TimeSpan duration,
                                           Motion motion, Interpolate<T> interpolator) {

    // Starts at MinValue so the constructor marks the instance Finished; the duration is kept only
    // for later chaining.
    var time0 = DateTime.MinValue;
    var time1 = time0 + duration;

    return new Animated<T>(time0, time1, value, value, motion, interpolator);
  }

  public static Animated<T> CreateUnfinished(T value0, T value1, TimeSpan duration,
                                             Motion motion, Interpolate<T> interpolator) {

    // Uses UTC so that the start time matches the UtcNow clock used by Chain.
    var time0 = DateTime.UtcNow;
    var time1 = time0 + duration;

    return CreateUnfinished(value0, value1, time0, time1, motion, interpolator);
  }

  public static Animated<T> CreateUnfinished(T value0, T value1, DateTime time0,
                                            DateTime time1, Motion motion,
                                            Interpolate<T> interpolator) {

    return new Animated<T>(time0, time1, value0, value1, motion, interpolator);
  }

  public static implicit operator T(Animated<T> animated) {
    return animated.ValueNow;
  }

  /// <summary>
  ///   Create a value which has already reached its target, with a Normal length and EaseInOut animation.
  /// </summary>
  public static implicit operator Animated<T>(T value) {
    var duration = Duration.Normal;
    var motion = Motion.EaseInOut;

    try {
      // Dispatches at runtime to the Animators.Finished overload for the actual value type. Types
      // without one throw and are reported below as an invalid cast.
      dynamic dynamicValue = value;
      return (Animated<T>)Animators.Finished(dynamicValue, duration, motion);
    } catch {
      var name = Types.Naming.Format(typeof(T), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper);
      name += " animators cannot be constructed from initial values.";
      throw new InvalidCastException(name);
    }
  }

  #endregion Creation

  #region Operators

  public static Animated<T> operator +(Animated<T> animated, T target) {
    return animated.Chain(target);
  }

  /// <summary>
  /// The tuple order is (value, motion, duration), while Chain takes duration before motion.
  /// </summary>
  public static Animated<T> operator +(Animated<T> animated, (T, Motion, Duration) target) {
    return animated.Chain(target.Item1, target.Item3, target.Item2);
  }

  #endregion Operators

  #region Methods

  public Animated<T> Chain(T target) {
    // Reuses this instance's duration and motion for the next segment.
    return Chain(target, Time1 - Time0, Motion);
  }

  public Animated<T> Chain(T target, Motion motion) {
    return Chain(target, Time1 - Time0, motion);
  }

  /// <summary>
  ///   Create a new animator which uses this animator's target value as its initial
  ///   value, and a target value as its target value.
  ///   The newly created animator picks the current timestamp as the initial
  ///   timestamp and uses a duration to determine its target timestamp.
  /// </summary>
  public Animated<T> Chain(T target, TimeSpan duration, Motion motion) {
    var timeStart = DateTime.UtcNow;
    var timeEnd = timeStart + duration;
    return Chain(target, timeStart, timeEnd, motion);
  }

  public Animated<T> Chain(T target, Duration duration, Motion motion) {
    return Chain(target, Animators.DurationToTimeSpan(duration), motion);
  }

  public Animated<T> Chain(T target, DateTime timeStart, DateTime timeEnd, Motion motion) {
    // Chaining to the current target returns the same instance, so the running animation is not
    // restarted.
    if (Value1.Equals(target)) return this;
    var t = DateTime.UtcNow;
    // The new segment starts from the value shown right now, so an interrupted animation continues
    // without a jump. Evaluate also updates this instance's State and ValueNow.
    var value0 = Evaluate(t);
    return new Animated<T>(timeStart, timeEnd, value0, target, motion, _interpolator);
  }

  public override string ToString() {
    var timing = Motion.ToString();
    var state = State.ToString();

    return $"{timing} {state}";
  }

  #endregion Methods

  #region Properties

  public Motion Motion { get; }
  public State State { get; private set; }

  /// <summary>
  ///   Gets the initial timestamp at which the animation starts.
  ///   
  /// </summary>
  public DateTime Time0 { get; }

  /// <summary>
  ///   Gets the final timestamp at which the animation ends.
  /// </summary>
  public DateTime Time1 { get; }

  /// <summary>
  ///   Gets the initial value.
  /// </summary>
  public T Value0 { get; }

  /// <summary>
  ///   Gets the final target value.
  /// </summary>
  public T Value1 { get; }

  /// <summary>
  ///   Gets the current value.
  /// </summary>
  public T ValueNow { get; private set; }

  #endregion Properties

  #region Events

  /// <summary>
  ///   Evaluates the animated value at a specified time and calculates interim
  ///   values as the animated object moves from one value to another.
  /// </summary>
  /// <param name="time">The time at which to evaluate the object.</param>
  public T Evaluate(DateTime time) {

    // Once finished, the value stays fixed even if Evaluate is later called with an earlier time.
    if (State == State.Finished) {
      return ValueNow;
    }

    if (time >= Time1) {
      State = State.Finished;
      ValueNow = Value1;
      return ValueNow;
    }

    // Before the start time the initial value is held and the state returns to Pending.
    if (time < Time0) {
      State = State.Pending;
      ValueNow = Value0;
      return ValueNow;
    }

    State = State.Busy;
    ValueNow = EvaluateThis(time);
    return ValueNow;
  }

  #endregion Events

  #region Methods

  private T EvaluateThis(DateTime time) {
    // Linear time fraction in [0, 1). The motion curve then reshapes it before interpolation.
    var t = (time - Time0).Ticks * _timeFactor;
    t = MotionEquations.Blend(Motion, t);
    ValueNow = _interpolator(Value0, Value1, t);
    return ValueNow;
  }

  #endregion Methods

  #region Fields

  private readonly Interpolate<T> _interpolator;
  private readonly double _timeFactor;

  #endregion Fields
}
