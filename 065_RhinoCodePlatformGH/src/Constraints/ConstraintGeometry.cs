using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    /// <summary>
    /// Provides geometry constraints that define allowed geometry as inputs. Consumes flags
    /// from Rhino CommonEnum.ObjectType and CommonEnum.AnnotationType
    /// </summary>
    public sealed class ConstraintGeometry : IConstraint
    {
        /// <summary>
        /// Gets the object type filter. Defaults to all values.
        /// </summary>
        public long ObjectTypeFilter { get; private set; } = long.MaxValue;

        /// <summary>
        /// Gets the annotation type filter. Defaults to all values.
        /// </summary>
        public long AnnotationTypeFilter { get; private set; } = long.MaxValue;

        /// <summary>
        /// A <see cref="IConstraint"/> with no values defined.
        /// </summary>
        public static ConstraintGeometry Any { get; } = new ConstraintGeometry();

        /// <summary>
        /// Initialize a new instance of the <see cref="ConstraintGeometry"/> class.
        /// </summary>
        public ConstraintGeometry()
        {
            // long.MaxValue is the "all types allowed" marker, and Write leaves out any filter
            // that still equals it.
            ObjectTypeFilter = long.MaxValue;
            AnnotationTypeFilter = long.MaxValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstraintGeometry"/> class.
        /// </summary>
        /// <param name="objTypeFilter">The object type filter to apply.</param>
        /// <param name="annoTypeFilter">The annotation type filter to apply.</param>
        public ConstraintGeometry(long objTypeFilter, long annoTypeFilter)
        {
            ObjectTypeFilter = objTypeFilter;
            AnnotationTypeFilter = annoTypeFilter;
        }

        /// <summary>
        /// Always reads into a fresh instance, so keys missing from the data keep the allow-all
        /// defaults. Errors are logged and reported as false instead of being thrown.
        /// </summary>
        public static bool TryReadConstraint(IReader reader, out IConstraint script)
        {
            script = null;
            try
            {
                var constraint = new ConstraintGeometry();
                constraint.Read(reader);

                script = constraint;
                return true;
            }
            catch (Exception error)
            {
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error deserializing {typeof(ConstraintGeometry)} | {error}");
            }
            return false;
        }

        /// <inheritdoc />
        public void Read(IReader reader)
        {
            // The filters are read as Int64 values, and each missing key keeps its current value.
            if (reader.TryReadInt64("objects", out var objects))
                ObjectTypeFilter = objects;
            if (reader.TryReadInt64("annotations", out var annotations))
                AnnotationTypeFilter = annotations;
        }

        /// <inheritdoc />
        public void Write(IWriter writer)
        {
            // Only filters that differ from long.MaxValue are written, so an unrestricted
            // constraint produces no keys.
            if (long.MaxValue != ObjectTypeFilter) 
                writer.WriteInt64("objects", ObjectTypeFilter);
            if (long.MaxValue != AnnotationTypeFilter)
                writer.WriteInt64("annotations", AnnotationTypeFilter);
        }
    }
}
