/*
 * Holds a view rotation as horizontal and vertical angles in degrees and converts it into Rhino
 * transforms. Adding two rotations sums both angles and clips the vertical one to -180..0; an
 * invalid (NaN or infinite) operand is ignored. The negated vertical angle passes through a
 * smooth-step mapping onto a chosen tilt range. The last mapping built is stored in the struct and
 * reused while the same clipped range is requested.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Rhino;
using Rhino.Geometry;

namespace Eto.Forms
{
    public struct RotationF
    {
        readonly float _horizontal;
        readonly float _vertical;

        private (Function? map, int minimum, int maximum) _cache;

        public static RotationF Empty => new RotationF(0, 0);
        public static RotationF Standard => new RotationF(45, -90);
        public static RotationF Unset => new RotationF(float.NaN, float.NaN);

        public RotationF(float horizontal, float vertical)
        {
            _horizontal = horizontal;
            _vertical = vertical;
            _cache = default;
        }

        public RotationF(PointF from, PointF to)
            : this(to.X - from.X, to.Y - from.Y)
        {

        }

        public static RotationF operator +(RotationF a, RotationF b)
        {
            if (!a.IsValid)
                return b;

            if (!b.IsValid)
                return a;

            return new RotationF(a.Horizontal + b.Horizontal, (a.Vertical + b.Vertical).Clip(-180, 0));
        }

        public bool IsEmpty => Horizontal.Equals(0) && Vertical.Equals(0);
        public bool IsValid => !float.IsNaN(Horizontal) && !float.IsInfinity(Horizontal) && !float.IsNaN(Vertical) && !float.IsInfinity(Vertical);
        public readonly float Horizontal => _horizontal;
        public readonly float Vertical => _vertical;

        public Transform ToTransform()
        {
            return ToTransform(0, 180, 0);
        }

        public Transform ToTransform(int minimumAngle, int maximumAngle, double perspective = 0)
        {
            return ToTransform(AngleMapping(minimumAngle, maximumAngle), perspective);
        }

        public Transform ToTransform(Function angleMap, double perspective = 0)
        {
            // Negating Vertical turns the stored -180..0 range into 0..180 before mapping; the
            // default overload maps 0..180 onto 0..180 along a smooth step.
            var angleʹ = angleMap.Y(-Vertical);

            var angleʰ = RhinoMath.ToRadians(Horizontal);
            var angleᵛ = RhinoMath.ToRadians(angleʹ);
            var objMat = Transform.Rotation(-angleʰ, Vector3d.ZAxis, Point3d.Origin);
            var zMat = Transform.Rotation(angleᵛ, Vector3d.XAxis, Point3d.Origin);

            perspective = perspective.Clip(0, 1);
            if (perspective.Equals(0))
                return zMat * objMat;

            var ɱ = Transform.Identity;
            // Setting M32 makes the w coordinate depend on z, which adds foreshortening whose
            // strength grows with perspective, up to 0.3.
            ɱ.M32 = -0.3 * perspective.Clip(0, 1);
            return ɱ * zMat * objMat;
        }

        public Transform ToTransform(int minimumAngle, int maximumAngle, RectangleF frame, double diagonal, double perspective = 0)
        {
            return ToTransform(AngleMapping(minimumAngle, maximumAngle), frame, diagonal, perspective);
        }

        public Transform ToTransform(Function angleMap, RectangleF frame, double diagonal, double perspective = 0)
        {
            var ɱ = ToTransform(angleMap, perspective);

            var equilength = Math.Min(frame.Width, frame.Height);
            // Scales so that a length of diagonal fills the frame's shorter side, then moves the
            // origin to the frame centre. Example: a 400×300 frame with diagonal 150 scales by 2.
            var ɱʹ = Transform.Scale(Point3d.Origin, equilength / diagonal);
            var tʹ = Transform.Translation(frame.Center.X, frame.Center.Y, 0);

            return tʹ * ɱʹ * ɱ;
        }

        private Function AngleMapping(int minimumAngle, int maximumAngle)
        {
            // Angles are clipped to 0..180 and sorted, so reversed arguments give the same map and
            // reuse the same cache entry.
            minimumAngle = minimumAngle.Clip(0, 180);
            maximumAngle = maximumAngle.Clip(0, 180);
            Grasshopper2.Maths.Sort(ref minimumAngle, ref maximumAngle);

            var cached = _cache;
            if (cached.map == null || cached.minimum != minimumAngle || cached.maximum != maximumAngle)
            {
                var angleMin = new Point2d(0, minimumAngle);
                var angleMax = new Point2d(180, maximumAngle);
                var map = new BlendFunction(BlendFunction.Kind.SmoothStep, angleMin, angleMax);
                cached = (map, minimumAngle, maximumAngle);
                _cache = cached;
            }

            return cached.map!;
        }
    }
}
