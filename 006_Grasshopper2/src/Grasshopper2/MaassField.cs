/*
 * Exposes a scalar field whose value is the real part of Maths.ApproximateMaassWaveform at the
 * complex number X + iY, using the stored lambda. Z never affects the result, and VectorAt puts
 * that scalar on the Z axis.
 */
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Numerics;

namespace Grasshopper2 {
    /// <summary>
    /// Field representing the real part of the Maass waveform φₜ(z)
    /// </summary>
    public class MaassField : Field {
        /// <summary>
        /// Fixed at construction, used by every evaluation and the only value Store writes.
        /// </summary>
        double l;
        public MaassField(double lambda) {
            this.l = lambda;
        }

        public override void Store(IWriter writer) {
            writer.Number64("Lambda", l);
        }

        public override FieldType Type => FieldType.Scalar;
        public override string Name => "Maass";
        public override double ScalarAt(Point3d point) {
            // Points differing only in Z give the same value.
            return Maths.ApproximateMaassWaveform(new Complex(point.X, point.Y), l).Real;
        }
        public override Vector3d VectorAt(Point3d point) {
            return new Vector3d(0, 0, ScalarAt(point));
        }
    }
}
