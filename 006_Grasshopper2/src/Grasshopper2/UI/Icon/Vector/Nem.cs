using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Icon.Vector
{
    /// <summary>
    /// Represents a numerical value that depends on a state.
    /// </summary>
    public abstract class Nem : IStateDependent, IStorable
    {
        #region Factory 
        /// <summary>
        /// Create a constant value.
        /// </summary>
        public static Nem Make(float constant) => new NemConstant(constant);

        /// <summary>
        /// Create a nem that carries the value of a named state.
        /// </summary>
        public static Nem Make(string state)
        {
            // Null names are refused here, so a slaved number always has a state name to match.
            if (state is null) throw new ArgumentNullException(nameof(state));
            return new NemSlaved(state);
        }

        /// <summary>
        /// Create a linear interpolation from a control state domain to a target output range.
        /// </summary>
        public static Nem Make(string state, float domain0, float domain1, float range0, float range1)
        {
            // The domain is checked and reordered by the constructor, not here.
            if (state is null) throw new ArgumentNullException(nameof(state));
            return new NemLinear(state, domain0, domain1, range0, range1);
        }

        /// <summary>
        /// Create a constant value.
        /// </summary>
        public static implicit operator Nem(int value) => Make(value);

        /// <summary>
        /// Create a constant value.
        /// </summary>
        public static implicit operator Nem(float value) => Make(value);

        /// <summary>
        /// Create a constant value.
        /// </summary>
        public static implicit operator Nem(double value) => Make((float)value);

        /// <summary>
        /// Create a nem that carries the value of a named state.
        /// </summary>
        public static implicit operator Nem(string state) => Make(state);

        /// <summary>
        /// Returns the fixed or variable value.
        /// </summary>
        public static implicit operator float(Nem number) => number.Value;

        /// <summary>
        /// Returns the fixed or variable value.
        /// </summary>
        public static implicit operator double(Nem number) => number.Value;
        #endregion
        #region Protected

        /// <summary>
        /// Create a constant value.
        /// </summary>
        protected Nem(float value)
        {
            Value = value;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        protected Nem(IReader reader)
        {
            // The saved value is restored directly; slaved and linear numbers keep it until a
            // matching state arrives.
            Value = reader.Number32("Value");
        }
        #endregion
        #region Public
        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public virtual void Store(IWriter writer)
        {
            writer.Number32("Value", Value);
        }
        /// <summary>
        /// Gets the current value of this number.
        /// </summary>
        public float Value { get; internal set; }
        #endregion
        /// <summary>
        /// Update any internal state that depends on the named variable.
        /// </summary>
        public abstract void Update(string name, double value);
    }

    /// <summary>
    /// This number never changes.
    /// </summary>
    [IoId("00000000-a872-46b6-9c66-793159abe446")]
    internal class NemConstant : Nem
    {
        #region Constructors

        /// <summary>
        /// Create a new number that is always <paramref name="value"/>.
        /// </summary>
        public NemConstant(float value) : base(value)
        { }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public NemConstant(IReader reader) : base(reader)
        { }

        #endregion
        #region Public
        /// <summary>
        /// This constant ignores state update events.
        /// </summary>
        public override void Update(string name, double value)
        {
        }
        #endregion
    }

    /// <summary>
    /// This number has state control "over" its value.
    /// </summary>
    [IoId("00000000-76db-4d30-ad56-b718038f4946")]
    internal class NemSlaved : Nem
    {
        #region Fields

        private readonly string State;

        #endregion
        #region Constructors

        /// <summary>
        /// Adopts me value of the named state.
        /// </summary>
        public NemSlaved(string stateName) : base(0.0f)
        {
            // The fallback name never matches a real state, so this number would stay at 0.
            State = stateName ?? string.Empty;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public NemSlaved(IReader reader) : base(reader)
        {
            State = reader.String("State");
        }

        #endregion
        #region Public
        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.String("State", State);
        }

        /// <summary>
        /// This constant adopts the value of changed state with the matching name.
        /// </summary>
        public override void Update(string name, double value)
        {
            // Ordinal match; other state names leave the last value unchanged.
            if (string.Equals(name, State, StringComparison.Ordinal) is false)
                return;
            // The state is copied without clamping, and the double is narrowed to float.
            Value = (float)value;
        }

        #endregion
    }

    /// <summary>
    /// This number has state control "over" its value.
    /// </summary>
    [IoId("00000000-125c-4903-99df-7b2ee7ce861b")]
    internal class NemLinear : Nem
    {
        #region Fields

        /// <summary>
        /// Storing 1/span once makes each update a multiply instead of a divide.
        /// </summary>
        private readonly float _inverseSpan;
        private readonly string State;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a linear interpolation from a change state to an output number.
        /// </summary>
        public NemLinear(string stateName, float state0, float state1, float output0, float output1) : base((output0 * 0.5f) + (output1 * 0.5f))
        {
            State = stateName;
            // The domain is made increasing; outputs swap with it so each state still maps to the
            // same output.
            if (state1 < state0)
            {
                Maths.Swap(ref state0, ref state1);
                Maths.Swap(ref output0, ref output1);
            }

            float span = state1 - state0;
            // A domain narrower than 1e-8 would make the inverse span huge or infinite, so it is
            // refused.
            if (span < 1e-8f)
                throw new ArgumentException($"State domain start and end must be significantly different numbers.");
            State0 = state0;
            State1 = state1;
            Output0 = output0;
            Output1 = output1;
            _inverseSpan = 1.0f / span;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public NemLinear(IReader reader) : base(reader)
        {
            State = reader.String("State");
            State0 = reader.Number32("State0");
            State1 = reader.Number32("State1");
            Output0 = reader.Number32("Output0");
            Output1 = reader.Number32("Output1");
            // The stored domain is not checked again when it is read back.
            _inverseSpan = 1.0f / (State1 - State0);
        }

        #endregion
        #region Properties

        /// <summary>
        /// The minimum control value.
        /// </summary>
        public float State0 { get; }

        /// <summary>
        /// The maximum control value.
        /// </summary>
        public float State1 { get; }

        /// <summary>
        /// The minimum output value.
        /// </summary>
        public float Output0 { get; }

        /// <summary>
        /// The maximum output value.
        /// </summary>
        public float Output1 { get; }

        #endregion
        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.String("State", State);
            writer.Number32("State0", State0);
            writer.Number32("State1", State1);
            writer.Number32("Output0", Output0);
            writer.Number32("Output1", Output1);
        }
        /// <summary>
        /// This constant adopts the value of changed state with the matching name.
        /// </summary>
        public override void Update(string name, double value)
        {
            if (string.Equals(name, State, StringComparison.Ordinal) is false)
                return;

            Value = Compute((float)value);
        }
        #region Private
        private float Compute(float value)
        {
            // Values outside the domain give the end outputs, so the result is always between
            // Output0 and Output1.
            if (value <= State0) return Output0;
            if (value >= State1) return Output1;

            // Example: domain 0..10, outputs 100..200, state 2.5 gives dist 0.25 and output
            // 0.75*100 + 0.25*200 = 125.
            float dist = (value - State0) * _inverseSpan;
            return ((1.0f - dist) * Output0) + (dist * Output1);
        }
        #endregion
    }
}
