using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    /// <summary>
    /// Provides a constraint the defines a minimum and maximum number range.
    /// </summary>
    public sealed class ConstraintNumber : ConstraintRange<double>
    {
        /// <summary>
        /// The no constraint state.
        /// </summary>
        public static ConstraintNumber None { get; } = new ConstraintNumber();

        /// <inheritdoc />
        public ConstraintNumber() : 
            base(double.MinValue, double.MaxValue) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstraintNumber"/> class.
        /// </summary>
        /// <param name="start">The start of the constraint.</param>
        /// <param name="end">The end (includive) of the constraint.</param>
        public ConstraintNumber(double start, double end) : base(start, end) { }

        /// <summary>
        /// Reads into a fresh unbounded range, so a missing bound stays open. Exceptions are logged
        /// and reported as false.
        /// </summary>
        public static bool TryReadConstraint(IReader reader, out IConstraint script)
        {
            script = null;
            try
            {
                var constraint = new ConstraintNumber();
                constraint.Read(reader);

                script = constraint;
                return true;
            }
            catch (Exception error)
            {
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error deserializing {typeof(ConstraintNumber)} | {error}");
            }
            return false;
        }

        /// <inheritdoc />
        public override void Read(IReader reader)
        {
            // Each bound is optional, and a missing key keeps the default.
            if (reader.TryReadDouble("min", out var min))
                Start = min;
            if (reader.TryReadDouble("max", out var max))
                End = max;
        }

        /// <inheritdoc />
        public override void Write(IWriter writer)
        {
            // double.MinValue and double.MaxValue stand for "no bound" and are left out when
            // writing.
            if (double.MinValue != Start)
                writer.WriteDouble("min", Start);
            if (double.MaxValue != End)
                writer.WriteDouble("max", End);
        }
    }
}
