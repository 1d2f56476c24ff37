/*
 * Wraps another deform in a linear transform. Each point is taken back through the inverse
 * transform, passed through the wrapped deform's morph, then sent forward through the transform
 * again. Wrapping a TransformedDeform does not nest: the two transforms are multiplied and the
 * inner deform is kept, so only one level ever exists. The inverse is computed when the object is
 * built. If the transform cannot be inverted, the inverse is Unset, and IsValid reports that.
 */
using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper.Types.Shapes
{
    [IoId(ident: "00000000-ba11-44a7-8e4b-9da0119bb28f")]
    public sealed class TransformedDeform : Deform
    {
        #region constructors

        public TransformedDeform(Transform linear, Deform nonlinear)
        {
            // The null check comes before the type test, so a null argument throws instead of
            // falling into the else branch.
            if (nonlinear is null) throw new ArgumentNullException("nonlinear");
            if (nonlinear is TransformedDeform composite)
            {
                // Transform.Multiply(linear, composite.Linear) applies the inner transform first
                // and the outer one second. Its inverse therefore undoes the outer transform
                // before the inner one, which is the same result as nesting the two wrappers.
                Linear = Transform.Multiply(linear, composite.Linear);
                NonLinear = composite.NonLinear;
            }
            else
            {
                Linear = linear;
                NonLinear = nonlinear;
            }

            // Also need an inverse transform.
            if (Linear.TryGetInverse(out var inverse))
                Inverse = inverse;
            else
                Inverse = Transform.Unset;
        }

        public TransformedDeform(IReader reader)
        {
            Linear = reader.Transform(name: "Linear");
            // If the archive holds no wrapped deform, an IdentityDeform takes its place, so
            // NonLinear is never null after reading.
            NonLinear = reader.Storable<Deform>(name: "NonLinear") ?? new IdentityDeform();

            // Also need an inverse transform.
            if (Linear.TryGetInverse(out var inverse))
                Inverse = inverse;
            else
                Inverse = Transform.Unset;
        }

        #endregion
        #region methods

        public override void Store(IWriter writer)
        {
            writer.Transform(name: "Linear", Linear);
            // Only Linear and NonLinear are written; Inverse is rebuilt from Linear when the
            // object is read.
            writer.Storable(name: "NonLinear", NonLinear);
        }

        public override string ToString()
        {
            return "Transformed " + NonLinear.ToString();
        }

        public override string ToStringDetails()
        {
            return NonLinear.ToStringDetails();
        }

        public override bool IsValid(out string reasonWhyNot)
        {
            // This test relies on an Unset inverse failing IsValid. The wrapped deform is checked
            // only once the transform is known to be invertible.
            if (!Inverse.IsValid)
            {
                reasonWhyNot = "Linear transform is not reversible.";
                return false;
            }

            return NonLinear.IsValid(out reasonWhyNot);
        }

        #endregion
        #region properties

        /// <summary>
        /// Gets the linear transform.
        /// </summary>
        public Transform Linear { get; }

        /// <summary>
        /// Gets the nonlinear transform.
        /// </summary>
        public Deform NonLinear { get; }

        /// <summary>
        /// Gets the inverse linear transform.
        /// </summary>
        public Transform Inverse { get; }

        #endregion
        #region IO

        /// <summary>
        /// The wrapped deform's morph is created anew each time and paired with the stored
        /// transform and its inverse.
        /// </summary>
        public override SpaceMorph CreateMorph() => new TransformedMorph(Linear, Inverse, NonLinear.CreateMorph());

        /// <summary>
        /// Defines a morph.
        /// </summary>
        sealed class TransformedMorph : SpaceMorph
        {
            readonly Transform _linear;

            readonly Transform _inverse;

            readonly SpaceMorph _morph;

            /// <summary>
            /// Initializes a new instance of the TransformedMorph class.
            /// </summary>
            /// <param name="linear">Linear transform.</param>
            /// <param name="inverse">Inverse linear transform.</param>
            /// <param name="morph">Morph to map.</param>
            public TransformedMorph(Transform linear, Transform inverse, SpaceMorph morph)
              : base()
            {
                _linear = linear;
                _inverse = inverse;
                _morph = morph;
            }

            /// <summary>
            /// Can transform the point.
            /// </summary>
            public override Point3d MorphPoint(Point3d point)
            {
                // The outer morph's Tolerance and PreserveStructure are copied to the inner morph
                // before each point. Settings changed after creation therefore still reach it.
                _morph.Tolerance = Tolerance;
                _morph.PreserveStructure = PreserveStructure;

                // The point is a local struct copy. Example: with a translation of (10,0,0), the
                // point (12,0,0) becomes (2,0,0) before the inner morph and is shifted back by 10
                // after it.
                point.Transform(_inverse);
                point = _morph.MorphPoint(point);
                point.Transform(_linear);

                return point;
            }
        }

        #endregion
    }
}
