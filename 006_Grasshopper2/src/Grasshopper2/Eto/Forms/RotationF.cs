/*
 * Holds an azimuth and an elevation in degrees and turns them into a Rhino Transform. It rotates
 * about Z by the horizontal angle, then about X by the elevation remapped through a smooth-step
 * curve. An optional perspective term follows, and an optional scale and translation place the
 * result in a pixel frame. Rotations add component-wise, and invalid operands are skipped. The
 * mapping curve is cached in a mutable field of the struct, and each copy of the struct carries
 * its own copy of that cache.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

using Rhino.Geometry;

using static Grasshopper2.Extensions.FloatingPointExtensionMethods;
using static Grasshopper2.Extensions.IntegerExtensionMethods;

namespace Grasshopper2.Eto.Forms
{
    /// <summary>
    /// Represents a horizontal-vertical rotation in canonical orbital coordinates.
    /// </summary>
    public struct RotationF
    {
        readonly float horizontal;
        readonly float vertical;

        (Function, int, int) _cache;


        public static RotationF Empty => new RotationF(0, 0);
        public static RotationF Standard => new RotationF(45.0f, -90f);
        /// <summary>
        /// NaN components make IsValid false, so adding Unset returns the other operand.
        /// </summary>
        public static RotationF Unset => new RotationF(float.NaN, float.NaN);


        public RotationF(float horizontal, float vertical)
        {
            this.horizontal = horizontal;
            this.vertical = vertical;

            _cache = (null, 0, 0);
        }

        public RotationF(PointF from, PointF to) : this(to.X - from.X, to.Y - from.Y) { }


        public static RotationF operator +(RotationF a, RotationF b)
        {
            if (!a.IsValid) { return b; }
            if (!b.IsValid) { return a; }
            // Only the vertical sum is clipped to [-180, 0]; the horizontal angle grows without
            // bound.
            return new RotationF(a.Horizontal + b.Horizontal, (a.Vertical + b.Vertical).Clip(-180f, 0f));
        }


        /// <summary>
        /// True if the horizontal and vertical components are zero.
        /// </summary>
        public bool IsEmpty => this.Horizontal.Equals(0f) && this.Vertical.Equals(0f);

        public bool IsValid => !(float.IsNaN(this.Horizontal) || float.IsInfinity(this.Horizontal) || float.IsNaN(this.Vertical) || float.IsInfinity(this.Vertical));


        /// <summary>
        /// Planar orbital angle in degrees. Corresponds with the azimuthal angle.
        /// </summary>
        public readonly float Horizontal => horizontal;

        /// <summary>
        /// Elevational orbital angle in degrees. Adding rotations clips it to the range [-180, 0].
        /// </summary>
        public readonly float Vertical => vertical;


        #region Translation
        public Transform ToTransform() => ToTransform(0, 180);

        public Transform ToTransform(int minimumAngle, int maximumAngle, double perspective = 0.0)
        {
            var angleMap = AngleMapping(minimumAngle, maximumAngle);
            return ToTransform(angleMap, perspective);
        }

        public Transform ToTransform(Function angleMap, double perspective = 0.0)
        {
            // Negating turns the stored range [-180, 0] into 0..180 before mapping. With the
            // default mapping, -90 maps to 90.
            double vertical = angleMap.Y(-Vertical);

            double ξ = (Math.PI / 180.0) * Horizontal;
            double η = (Math.PI / 180.0) * vertical;

            // θ is rightmost in the products below, so the Z rotation is applied first and the X
            // rotation second.
            Transform θ = Transform.Rotation(-ξ, Vector3d.ZAxis, Point3d.Origin);
            Transform φ = Transform.Rotation(η, Vector3d.XAxis, Point3d.Origin);

            perspective = perspective.Clip(0, 1);
            if (perspective.Equals(0)) { return φ * θ; }

            Transform card = Transform.Identity;
            // This puts a depth term into the homogeneous row, so w depends on z and the
            // perspective divide shrinks or enlarges points by depth.
            card.M32 = -0.3 * perspective.Clip(0, 1);

            return card * φ * θ;
        }

        public Transform ToTransform(int minimumAngle, int maximumAngle, RectangleF frame, double diagonal, double perspective = 0.0)
        {
            var angleMap = AngleMapping(minimumAngle, maximumAngle);
            return ToTransform(angleMap, frame, diagonal, perspective);
        }

        public Transform ToTransform(Function angleMap, RectangleF frame, double diagonal, double perspective = 0.0)
        {
            Transform rotation = ToTransform(angleMap, perspective);

            float max = Math.Min(frame.Width, frame.Height);
            // The scale maps the diagonal length onto the frame's shorter side. A 400x300 frame
            // with a diagonal of 10 gives 30 pixels per unit before centring.
            Transform scale = Transform.Scale(Point3d.Origin, max / diagonal);

            return Transform.Translation(frame.Center.X, frame.Center.Y, 0) * scale * rotation;
        }
        #endregion

        Function AngleMapping(int minimumAngle, int maximumAngle)
        {
            minimumAngle = minimumAngle.Clip(0, 180);
            maximumAngle = maximumAngle.Clip(0, 180);

            // Clipping and sorting make reversed or out-of-range arguments share one curve. For
            // example, (200, -5) becomes (0, 180), and a repeated pair reuses the cached curve.
            Maths.Sort(ref minimumAngle, ref maximumAngle);

            if (_cache.Item1 is not null && _cache.Item2.Equals(minimumAngle) && _cache.Item3.Equals(maximumAngle)) { return _cache.Item1; }

            // The curve maps input 0..180 onto minimumAngle..maximumAngle with smooth-step easing
            // at both ends.
            var zero = new Point2d(0, minimumAngle);
            var one = new Point2d(180, maximumAngle);

            var transform = new BlendFunction(BlendFunction.Kind.SmoothStep, zero, one);
            _cache = (transform, minimumAngle, maximumAngle);

            return _cache.Item1;
        }
    }
}
