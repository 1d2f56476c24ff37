using Rhino.Geometry;
using Rhino.Geometry.Morphs;
using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Types.Shapes
{
    /// <summary>
    /// Defines a surface flowing deform.
    /// </summary>
    [IoId(ident: "00000000-f632-4a8c-9029-c2d40d0cde5e")]
    public sealed class SurfaceFlowDeform : Deform
    {
        #region constructors

        public SurfaceFlowDeform(Box source, Surface target, Interval u, Interval v, double factor)
        {
            Source = source;
            Target = target ?? throw new ArgumentNullException(nameof(target));
            Factor = factor;
            U = u;
            V = v;
        }

        public SurfaceFlowDeform(IReader reader)
        {
            Source = reader.Box(name: "Source");
            Target = reader.CommonObject(name: "Target") as Surface;
            // A stored object that is missing or is not a surface is an error rather than a null
            // Target, so every loaded instance has a surface.
            if (Target is null) throw new StorableException("Could not deserialise Rhino surface.");

            Factor = reader.Number64(name: "Factor");
            U = reader.Interval(name: "U");
            V = reader.Interval(name: "V");
        }

        public override void Store(IWriter writer)
        {
            writer.Box(name: "Source", Source);
            writer.CommonObject(name: "Target", Target);
            writer.Number64(name: "Factor", Factor);
            writer.Interval(name: "U", U);
            writer.Interval(name: "V", V);
        }

        public override string ToString()
        {
            return "Surface Flow";
        }

        public override string ToStringDetails()
        {
            return null;
        }

        /// <summary>
        /// Zero-width domains, box sides or factor would collapse every point onto one location or
        /// divide by zero in normalisation, so each is rejected.
        /// </summary>
        public override bool IsValid(out string reasonWhyNot)
        {
            // Domains.
            if (Math.Abs(U.Length) < 1e-16)
            {
                reasonWhyNot = "The U domain should not have a near zero length.";
                return false;
            }

            if (Math.Abs(V.Length) < 1e-16)
            {
                reasonWhyNot = "The V domain should not have a near zero length.";
                return false;
            }

            // Normal factor.
            if (Math.Abs(Factor) < 1e-16)
            {
                reasonWhyNot = "The normal scaling factor should not have a near zero value.";
                return false;
            }

            // Source box.
            if (Math.Abs(Source.X.Length) < 1e-16)
            {
                reasonWhyNot = "The source box should not have a near zero width.";
                return false;
            }

            // Source box.
            if (Math.Abs(Source.Y.Length) < 1e-16)
            {
                reasonWhyNot = "The source box should not have a near zero depth.";
                return false;
            }

            // Source box.
            if (Math.Abs(Source.Z.Length) < 1e-16)
            {
                reasonWhyNot = "The source box should not have a near zero height.";
                return false;
            }

            // Source box.
            if (!Source.IsValid)
            {
                reasonWhyNot = "Source box is invalid.";
                return false;
            }

            // Target surface.
            if (Target.IsValid is false)
            {
                reasonWhyNot = "Target surface is invalid.";
                return false;
            }

            reasonWhyNot = null;
            return true;
        }

        #endregion
        #region properties

        /// <summary>
        /// Gets the Source box of the flow deform.
        /// </summary>
        public Box Source { get; }

        /// <summary>
        /// Gets the Target surface of the flow deform.
        /// </summary>
        public Surface Target { get; }

        /// <summary>
        /// Gets the Factor of the flow deform.
        /// </summary>
        public double Factor { get; }

        /// <summary>
        /// Gets the U of the flow deform.
        /// </summary>
        public Interval U { get; }

        /// <summary>
        /// Gets the V of the flow deform.
        /// </summary>
        public Interval V { get; }

        #endregion
        #region IO

        /// <summary>
        /// Parameters are passed by value, so changing this deform later does not affect a morph
        /// already made; the Surface is shared, not copied.
        /// </summary>
        public override SpaceMorph CreateMorph() => new FlowDeform(Source, Target, U, V, Factor);

        /// <summary>
        /// Defines a morph.
        /// </summary>
        sealed class FlowDeform : SpaceMorph
        {
            readonly Box _box;

            readonly Surface _surface;

            readonly double _factor;

            readonly Interval _u;

            readonly Interval _v;

            /// <summary>
            /// Initializes a new instance of the FlowDeform class.
            /// </summary>
            /// <param name="box">Source box</param>
            /// <param name="surface">Target surface.</param>
            /// <param name="u">U domain.</param>
            /// <param name="v">V domain.</param>
            /// <param name="factor">Normal movement</param>
            public FlowDeform(Box box, Surface surface, Interval u, Interval v, double factor)
              : base()
            {
                _box = box;
                _surface = surface;
                _factor = factor;
                _u = u;
                _v = v;
            }

            /// <summary>
            /// Can flow the point around.
            /// </summary>
            public override Point3d MorphPoint(Point3d point)
            {
                // First compute where this point lies in the box domain...
                _box.Plane.ClosestParameter(point, out var i, out var j);
                var k = _box.Plane.DistanceTo(point);

                // Normalise along its length...
                i = _box.X.NormalizedParameterAt(i);
                j = _box.Y.NormalizedParameterAt(j);
                k = _box.Z.NormalizedParameterAt(k);

                // Map onto 0..face dimension...
                i = _u.ParameterAt(i);
                j = _v.ParameterAt(j);
                // Height is scaled by the factor and applied along the surface normal, so a factor
                // of 2 doubles the offset from the surface.
                k *= _factor;

                // Then flow it onto the surface.
                var p = _surface.PointAt(i, j);
                var n = _surface.NormalAt(i, j);
                p += n * k;
                return p;
            }
        }

        #endregion
    }
}
