using System;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Nem, or number, represents a 32-bit floating point number that can change state.
  /// </summary>
  public abstract class Nem : IStateDependent, IStorable
  {
    #region API

    /// <summary>
    /// File string-attribute. All state-dependent icon constructs use this string to build their own constructor.
    /// </summary>
    public abstract string Constructor { get; }

    /// <summary>
    /// Updates the state of this colour dependent object.
    /// </summary>
    /// <param name="name">The name of the state being updated.</param>
    /// <param name="value">The value of the state being updated.</param>
    public abstract void Update(string name, double value);

    /// <summary>
    /// Value of this variable.
    /// </summary>
    public float Value { get; internal set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new <see cref="Nem"/> instance.
    /// </summary>
    /// <param name="value">The static value of this variable. If this variable is state dependent, than this value is changed at runtime. Otherwise you can create a secondary variable to hod a 'modded' version of this value should you need to mod it.</param>
    protected Nem(float value)
    {
      Value = value;
    }

    /// <summary>
    /// Initializes a new <see cref="Nem"/> instance from deserialisation. Note that state data is not stored. All members should use static state data from this constructor.
    /// </summary>
    /// <param name="reader">The deserialiser.</param>
    protected Nem(IReader reader)
    {
      // Only the current value is stored, not any state. Derived types also store their own
      // parameters so they can respond again after loading.
      Value = reader.Number32("Value");
    }

    /// <summary>
    /// Serializes this <see cref="Nem"/> instance. Note that state data is not stored. All members should use static state data serialised by other members.
    /// </summary>
    /// <param name="writer">The serialiser.</param>
    public virtual void Store(IWriter writer)
    {
      writer.Number32("Value", Value);
    }

    #endregion

    #region Static Constructors

    /// <summary>
    /// Makes a new constant number. The number never changes its value, even when this object is potentially updated.
    /// </summary>
    /// <param name="constant">The value of this number.</param>
    /// <returns>A <see cref="Nem"/> instance.</returns>
    public static Nem Make(float constant)
    {
      return new NemConstant(constant);
    }

    /// <summary>
    /// Constructs a new state-dependent number that matches the state variable directly.
    /// </summary>
    /// <param name="state">The name of the state.</param>
    /// <returns>A <see cref="Nem"/> instance.</returns>
    public static Nem Make(string state)
    {
      // Null is rejected here, even though the slaved constructor itself would accept it as an
      // empty name.
      if (state == null) throw new ArgumentNullException("state");
      
      return new NemSlaved(state);
    }

    /// <summary>
    /// Constructs a new state-dependent number that maps a state variable onto two values between two domains.
    /// </summary>
    /// <param name="state">The name of the state variable.</param>
    /// <param name="domain0">The lower limit of the state.</param>
    /// <param name="domain1">The upper limit of the state.</param>
    /// <param name="range0">The resulting value at the lower limit of the state.</param>
    /// <param name="range1">The resulting value at the upper limit of the state.</param>
    /// <returns>A <see cref="Nem"/> instance.</returns>
    public static Nem Make(string state, float domain0, float domain1, float range0, float range1)
    {
      if (state == null) throw new ArgumentNullException("state");

      return new NemLinear(state, domain0, domain1, range0, range1);
    }

    /// <summary>
    /// Implicitly converts the integer into a <see cref="Nem"/>.
    /// </summary>
    /// <param name="value">The constant value.</param>
    public static implicit operator Nem(int value) => Make(value);

    /// <summary>
    /// Implicitly converts the floating point to a <see cref="Nem"/>.
    /// </summary>
    /// <param name="value">The constant value.</param>
    public static implicit operator Nem(float value) => Make(value);

    /// <summary>
    /// Implicitly converts the double to a <see cref="Nem"/>.
    /// </summary>
    /// <param name="value">The constant value.</param>
    public static implicit operator Nem(double value) => Make((float)value);

    /// <summary>
    /// Implicitly converts the state name into a <see cref="Nem"/>.
    /// </summary>
    /// <param name="state">The state name.</param>
    public static implicit operator Nem(string state) => Make(state);

    /// <summary>
    /// Implicitly converts the this instance into a floating-point value.
    /// </summary>
    /// <param name="number">The number to convert.</param>
    public static implicit operator float(Nem number) => number.Value;

    /// <summary>
    /// Implicitly converts the this instance into a floating-point value.
    /// </summary>
    /// <param name="number">The number to convert.</param>
    public static implicit operator double(Nem number) => number.Value;

    #endregion
  }

  /// <summary>
  /// Nem that stays constant at all times.
  /// </summary>
  [IoId("00000000-a872-46b6-9c66-793159abe446")]
  class NemConstant : Nem
  {
    public NemConstant(float value) : base(value)
    {
    }

    public NemConstant(IReader reader) : base(reader)
    {
    }

    public override void Update(string name, double value)
    {
      // NOP
    }

    public override string Constructor
    {
      get
      {
        // Six is passed as the precision argument of Cs when writing the constant.
        return CodeBuilder.Cs(Value, 6);
      }
    }
  }

  /// <summary>
  /// Nem that matches a state.
  /// </summary>
  [IoId("00000000-76db-4d30-ad56-b718038f4946")]
  class NemSlaved : Nem
  {
    readonly string State;

    /// <summary>
    /// The value starts at 0 and only follows the state once an update with the matching name
    /// arrives.
    /// </summary>
    public NemSlaved(string stateName) : base(0.0F)
    {
      State = stateName ?? string.Empty;
    }

    public NemSlaved(IReader reader) : base(reader)
    {
      State = reader.String("State");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.String("State", State);
    }

    public override void Update(string name, double value)
    {
      // The double is narrowed to float, so large or very precise state values lose precision.
      if (StringComparer.Ordinal.Equals(name, State))
        Value = (float)value;
    }

    public override string Constructor
    {
      get
      {
        return CodeBuilder.Cs(State);
      }
    }
  }

  /// <summary>
  /// Nem that matches two states with linear interpolation in between.
  /// </summary>
  [IoId("00000000-125c-4903-99df-7b2ee7ce861b")]
  class NemLinear : Nem
  {
    readonly float _inverseSpan;
    readonly string State;

    /// <summary>
    /// The initial value is the midpoint of the two outputs, which is used until the first matching
    /// update. For example, outputs 10 and 20 start at 15.
    /// </summary>
    public NemLinear(string stateName, float state0, float state1, float output0, float output1) : base(0.5F * output0 + 0.5F * output1)
    {
      State = stateName;

      // A reversed domain is swapped together with its outputs, so the mapping keeps the same
      // direction. For example, (1, 0, 5, 9) becomes (0, 1, 9, 5).
      if (state1 < state0)
      {
        Maths.Swap(ref state0, ref state1);
        Maths.Swap(ref output0, ref output1);
      }

      var span= state1 - state0;

      // The span is checked after the swap, so it is never negative here. A span below 1e-8 would
      // make the reciprocal huge or infinite.
      if (span < 1e-8F)
        throw new ArgumentException("State domain start and end must be significantly different numbers.");

      State0 = state0;
      State1 = state1;
      Output0 = output0;
      Output1 = output1;

      // The reciprocal is precomputed so each update multiplies instead of dividing.
      _inverseSpan = 1.0F / span;
    }

    public NemLinear(IReader reader) : base(reader)
    {
      State = reader.String("State");
      State0 = reader.Number32("State0");
      State1 = reader.Number32("State1");
      Output0 = reader.Number32("Output0");
      Output1 = reader.Number32("Output1");
      // The reciprocal is recomputed from the stored limits, because it is not itself written to
      // the file.
      _inverseSpan = 1.0F / (State1 - State0);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.String("State", State);
      writer.Number32("State0", State0);
      writer.Number32("State1", State1);
      writer.Number32("Output0", Output0);
      writer.Number32("Output1", Output1);
    }

    public float State0 { get; }

    public float State1 { get; }

    public float Output0 { get; }

    public float Output1 { get; }

    public override void Update(string name, double value)
    {
      if (StringComparer.Ordinal.Equals(name, State))
        Value = Compute((float)value);
    }

    private float Compute(float value)
    {
      // Inputs outside the domain hold the end outputs rather than extrapolating.
      if (value <= State0)
        return Output0;

      if (value >= State1)
        return Output1;

      // For example, with domain 0~2, outputs 10~20 and an input of 0.5: amount = 0.25, so the
      // result is 0.75*10 + 0.25*20 = 12.5.
      var amount = (value - State0) * _inverseSpan;
      var inv = 1.0F - amount;

      return inv * Output0 + amount * Output1;
    }

    public override string Constructor
    {
      get
      {
        var state = CodeBuilder.Cs(State);
        var s0 = CodeBuilder.Cs(State0, 6);
        var s1 = CodeBuilder.Cs(State1, 6);
        var o0 = CodeBuilder.Cs(Output0, 6);
        var o1 = CodeBuilder.Cs(Output1, 6);

        return $"{nameof(Nem)}.{nameof(Make)}({state}, {s0}, {s1}, {o0}, {o1})";
      }
    }
  }
}
