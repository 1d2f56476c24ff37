using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    /// <summary>
    /// Provides a base constraint the defines a minimum and maximum range of values.
    /// </summary>
    /// <typeparam name="TValue">The input type to constrain.</typeparam>
    public abstract class ConstraintRange<TValue> : IConstraint
    {

        /// <summary>
        /// Gets the value of starting range (includive).
        /// </summary>
        public TValue Start { get; protected set; }

        /// <summary>
        /// Gets the value of ending range (includive)
        /// </summary>
        public TValue End { get; protected set; }

        /// <summary>
        /// Leaves Start and End at default(TValue); subclasses set their own open-range sentinels
        /// instead.
        /// </summary>
        protected ConstraintRange()
        {
        }

        /// <summary>
        /// Both ends are inclusive. No check is made that start is less than or equal to end.
        /// </summary>
        public ConstraintRange(TValue start, TValue end)
        {
            Start = start;
            End = end;
        }

        public abstract void Read(IReader reader);
        public abstract void Write(IWriter writer);
    }
}
