using Grasshopper2.Extensions;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that is transformed in world space.
    /// </summary>
    [GrasshopperIO.IoId("00000000-C59B-4C3A-A19C-E55212F60740")]
    public class TransformField : Field
    {
        private readonly Field _field;

        private readonly Transform _original;

        private readonly Transform _inverse;

        /// <summary>
        /// Creates a new instance of a transform field.
        /// </summary>
        /// <param name="field">Field to transform.</param>
        /// <param name="transformation">Transformation to apply to the field.</param>
        /// <exception cref="ArgumentException">Thrown when the transformation is invalid or cannot be inverted.</exception>
        /// <exception cref="ArgumentNullException">Thrown when the field is null.</exception>
        public TransformField(Field field, Transform transformation)
        {
            if (!transformation.IsValid)
                throw new ArgumentException("Transformation must be valid.");

            // Nested transform fields are collapsed into one matrix around the innermost field, so
            // repeated wrapping never deepens the chain.
            if (field is TransformField transformField)
            {
                // Rhino matrices apply transformations from first to last instead of the normal mathematical way of last to first,
                // so to maintain the semantics that transformations are applied in the order they are created, the concatenation order must be reversed.
                var transform = transformation * transformField._original;
                // A singular composite is rejected, because every evaluation must map world points
                // back through the inverse.
                if (!transform.TryGetInverse(out _inverse))
                    throw new ArgumentException("Fields are volumetric entities which may not be reduced to two- or one-dimensional spaces.");

                _field = transformField._field;
                _original = transform;
            }
            else
            {
                if (!transformation.TryGetInverse(out _inverse))
                    throw new ArgumentException("Fields are volumetric entities which may not be reduced to two- or one-dimensional spaces.");

                // This null check runs only in this branch; a TransformField argument is
                // dereferenced without it.
                _field = field ?? throw new ArgumentNullException(nameof(field));
                _original = transformation;
            }
        }

        #region IO

        /// <inheritdoc />
        public TransformField(GrasshopperIO.IReader reader)
        {
            _field = reader.Storable<Field>(nameof(_field));
            // The "_transform" key holds the inverse matrix only, and the forward matrix is
            // rebuilt from it. If that inverse fails, _original is left as TryGetInverse outputs
            // it.
            if (reader.HasItem("_transform"))
            {
                _inverse = reader.Transform("_transform");
                _inverse.TryGetInverse(out _original);
            }
            else
            {
                _original = reader.Transform(nameof(_original));
                _inverse = reader.Transform(nameof(_inverse));
            }
        }

        /// <inheritdoc />
        public override void Store(GrasshopperIO.IWriter writer)
        {
            // Both matrices are stored, so loading does not need to invert again.
            writer.Storable(nameof(_field), _field);
            writer.Transform(nameof(_original), _original);
            writer.Transform(nameof(_inverse), _inverse);
        }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => _field.Type;

        /// <inheritdoc />
        public override string Name => "Transformed " + _field.Name;

        /// <inheritdoc />
        public override double ScalarAt(Point3d point)
        {
            // Points are pulled back into the field's own space. For example, a field moved by +5
            // in X is sampled at x-5.
            point.Transform(_inverse);
            return _field.ScalarAt(point);
        }

        /// <inheritdoc />
        public override Vector3d VectorAt(Point3d point)
        {
            // The point goes back through the inverse, but the resulting vector is pushed forward
            // with the original matrix, translation included as Rhino applies it to vectors.
            point.Transform(_inverse);
            // In order to transform the vector to world space, it must be multiplied by the transformation matrix, not the inverse
            return _original * _field.VectorAt(point);
        }
    }
}
