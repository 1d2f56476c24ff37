using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    /// <summary>
    /// Provides a constraint that defines expected parameter type as an input.
    /// </summary>
    public sealed class ConstraintParam : IConstraint
    {
        /// <summary>
        /// Gets the param type id the input should be expected to be.
        /// </summary>
        public Guid ParamTypeId { get; private set; } = Guid.Empty;

        /// <summary>
        /// A <see cref="IConstraint"/> with no values defined.
        /// </summary>
        public static ConstraintParam None { get; } = new ConstraintParam();

        /// <summary>
        /// Initialize a new instance of the <see cref="ConstraintParam"/> class.
        /// </summary>
        public ConstraintParam() { }

        /// <summary>
        ///  Initialize a new instance of the <see cref="ConstraintParam"/> class.
        /// </summary>
        /// <param name="paramTypeId">The param type id the input is expected to be.</param>
        public ConstraintParam(Guid paramTypeId)
        {
            // Guid.Empty is the default, meaning no expected param type.
            ParamTypeId = paramTypeId;
        }

        /// <summary>
        /// Read requires "targetTypeId", so data without it is logged and reported as false instead
        /// of producing a constraint.
        /// </summary>
        public static bool TryReadConstraint(IReader reader, out IConstraint script)
        {
            script = null;
            try
            {
                var constraint = new ConstraintParam();
                constraint.Read(reader);

                script = constraint;
                return true;
            }
            catch (Exception error)
            {
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error deserializing {typeof(ConstraintParam)} | {error}");
            }
            return false;
        }

        /// <inheritdoc />
        public void Read(IReader reader)
        {
            // The required read: if the key is missing, the reader's error path runs and
            // TryReadConstraint catches it.
            ParamTypeId = reader.ReadGuid("targetTypeId");
        }

        /// <inheritdoc />
        public void Write(IWriter writer)
        {
            // Always written, even when it is Guid.Empty, so Read can always find the key.
            writer.WriteGuid("targetTypeId", ParamTypeId);
        }
    }
}
