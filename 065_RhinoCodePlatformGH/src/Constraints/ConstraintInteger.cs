using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    /// <summary>
    /// Provides a constraint the defines a minimum and maximum integer range.
    /// </summary>
    public sealed class ConstraintInteger : ConstraintRange<int>
    {
        /// <summary>
        /// A <see cref="IConstraint"/> with no values defined.
        /// </summary>
        public static ConstraintInteger None { get; } = new ConstraintInteger();

        /// <inheritdoc />
        public ConstraintInteger() : 
            base(int.MinValue, int.MaxValue) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstraintInteger"/> class.
        /// </summary>
        /// <param name="start">The start of the constraint.</param>
        /// <param name="end">The end (includive) of the constraint.</param>
        public ConstraintInteger(int start, int end) : base(start, end) { }

        /// <summary>
        /// Reads into a fresh unbounded range, so a missing "min" or "max" leaves that side open.
        /// Exceptions are logged and reported as false.
        /// </summary>
        public static bool TryReadConstraint(IReader reader, out IConstraint script)
        {
            script = null;
            try
            {
                var constraint = new ConstraintInteger();
                constraint.Read(reader);

                script = constraint;
                return true;
            }
            catch (Exception error)
            {
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error deserializing {typeof(ConstraintInteger)} | {error}");
            }
            return false;
        }

        /// <inheritdoc />
        public override void Read(IReader reader)
        {
            // Each bound is optional, and a missing key keeps that bound's current value.
            if (reader.TryReadInt32("min", out var min))
                Start = min;
            if (reader.TryReadInt32("max", out var max))
                End = max;
        }

        /// <inheritdoc />
        public override void Write(IWriter writer)
        {
            // Bounds equal to int.MinValue or int.MaxValue mean "open" and are not written. An
            // explicit bound at exactly these values therefore reads back the same way.
            if (int.MinValue != Start) 
                writer.WriteInt32("min", Start);
            if (int.MaxValue != End)
                writer.WriteInt32("max", End);
        }
    }
}
