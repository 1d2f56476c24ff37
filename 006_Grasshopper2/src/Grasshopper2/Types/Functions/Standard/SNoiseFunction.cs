/*
 * Produces a one-dimensional noise curve. It sums several octaves of a two-dimensional simplex
 * noise sample, each taken along a rotated line, then scales the sum by Amplitude and lifts it by
 * OriginY. The constructor clamps the inputs and builds per-instance decay weights and frequency
 * factors, plus a root offset table that every instance shares under a lock. Y reads those three
 * arrays in lock-step. SNoiseFunctionUi turns two corner grips and three sliders into constructor
 * arguments and back.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-5AE4-4E6D-BE89-E96B82FC27CF")]
    public class SNoiseFunction : FunctionWithCaching
    {
        static readonly Nomen _nomen = new Nomen(
          "S-Noise", "Smooth, one-dimensional gradient noise.", "Functions", "Periodic", 3);

        /// <summary>
        /// Root offsets for octaves 0 to 7. The table is null until first use, then built once and
        /// returned to every caller.
        /// </summary>
        static double[] _staticRoots = null;
        static readonly object _rootLock = new object();
        /// <summary>
        /// Per-octave weights; the length of this array is the octave count that Y loops over.
        /// </summary>
        readonly double[] _decay;
        /// <summary>
        /// Always eight entries, which covers the largest octave count the constructor allows.
        /// </summary>
        readonly double[] _roots;
        readonly double[] _factors;

        /// <summary>
        /// Double-checked lazy initialisation. The unlocked read serves the common case, and the
        /// second check inside the lock stops two threads that both saw null from building the
        /// table twice. Octave i searches [5i−2, 5i+2]; for example, octave 1 searches [3, 7].
        /// </summary>
        private static double[] GetRoots(double angle)
        {
            if (_staticRoots != null) return _staticRoots;
            lock (_rootLock)
            {
                if (_staticRoots != null) return _staticRoots;

                var results = new double[8];

                //The first octave is always zero, so we don't mess with that.
                results[0] = 0;
                for (int i = 1; i < results.Length; i++)
                {
                    var a = (i * 5) - 2;
                    var b = (i * 5) + 2;
                    results[i] = GetRoot(angle, a, b, 10);
                }

                // Assigned only after every entry is filled.
                _staticRoots = results;
                return results;
            }
        }

        /// <summary>
        /// Finds a sign change of Evaluate between a and b. It samples with ArrayTo, then recurses
        /// into the first bracketing pair with the same step count until the bracket is narrower
        /// than tol, and returns that bracket's midpoint. A sample of exactly zero has sign 0, so
        /// it counts as a change.
        /// </summary>
        private static double GetRoot(double angle, double a, double b, int steps)
        {
            const double tol = 0.000001;
            if (b - a < tol)
                return (0.5 * a) + (0.5 * b);

            var sequence = a.ArrayTo(b, steps);
            var x0 = sequence[0];
            var y0 = Evaluate(x0, angle);

            for (int i = 1; i < sequence.Length; i++)
            {
                var x1 = sequence[i];
                var y1 = Evaluate(x1, angle);
                if (Math.Sign(y0) == Math.Sign(y1))
                {
                    x0 = x1;
                    y0 = y1;
                    continue;
                }

                //Found between x0 and x1.
                return GetRoot(angle, x0, x1, steps);
            }

            // With no sign change, the interval is widened and sampled more finely, tripling steps
            // each time (10, 30, 90, 270); once steps passes 100, the search ends here.
            if (steps > 100)
                return steps;

            // Doubles the width about the same centre; for example, [3, 7] becomes [1, 9].
            return GetRoot(angle,
                            a: (1.5 * a) + (-0.5 * b),
                            b: (-0.5 * a) + (1.5 * b),
                            steps * 3);
        }

        /// <summary>
        /// Get the decays for subsequent noise refinements. It will always be seeded with 1.
        /// </summary>
        private static double[] CreateDecaySequence(int octaves, double decay, double remainder)
        {
            if (octaves < 2) return new double[] { 1 };

            var results = new double[octaves];
            results[0] = 1;

            for (int i = 1; i < octaves; i++)
                results[i] = results[i - 1] * decay;

            // A fractional octave count weakens only the last octave. With 3 octaves, decay 0.2
            // and remainder 0.5, the result is [1, 0.2, 0.02] before Normalise.
            results[octaves - 1] *= remainder;
            results.Normalise();
            return results;
        }

        private static double[] CreateFactorSequence(int octaves)
        {
            if (octaves < 2) return new double[] { 1 };

            var results = new double[octaves];
            results[0] = 1;

            // For example, 3 octaves give [1, 2.7, 7.29], the rate at which each octave samples
            // the noise.
            for (int i = 1; i < octaves; i++)
                results[i] = Math.Pow(2.7, (double)i);

            return results;
        }

        public SNoiseFunction()
            : this(x: 0,
                   y: 0,
                   frequency: 1,
                   amplitude: 1,
                   octaves: 2,
                   decay: 0.2,
                   angle: 0)
        {
        }

        public SNoiseFunction(double x, double y, double frequency, double amplitude, double octaves, double decay, double angle)
          : base(_nomen)
        {
            // A NaN in any other parameter is folded into x, so Y needs a single check and returns
            // NaN everywhere.
            if (double.IsNaN(y) || double.IsNaN(frequency) || double.IsNaN(amplitude)
              || double.IsNaN(octaves) || double.IsNaN(decay) || double.IsNaN(angle)) x = double.NaN;

            OriginX = x;
            OriginY = y;
            Frequency = frequency;
            Amplitude = amplitude;
            // Clamping to at most eight octaves keeps every index Y uses inside the eight-entry
            // root table.
            Octaves = octaves.Clip(1, 8);
            Decay = decay.Clip(0, 1);
            Seed = angle;

            // Octaves 2.5 gives a count of 2 and a remainder of 0.5, raised to 3 octaves with the
            // last one at half weight. Octaves 2.0 gives remainder 0, which is treated as 1, so
            // the count stays 2 at full weight.
            var octaveCount = (int)Octaves;
            var remainder = Octaves.FractionalPart();
            if (remainder < 1e-12) 
                remainder = 1.0;
            else
                octaveCount++;

            _decay = CreateDecaySequence(octaveCount, Decay, remainder);
            _factors = CreateFactorSequence(octaveCount);
            _roots = GetRoots(angle);
        }

        public override void Store(IWriter writer)
        {
            writer.Number64("OriginX", OriginX);
            writer.Number64("OriginY", OriginY);
            writer.Number64("Frequency", Frequency);
            writer.Number64("Amplitude", Amplitude);
            writer.Number64("Octaves", Octaves);
            writer.Number64("Decay", Decay);
            writer.Number64("Seed", Seed);
        }

        public SNoiseFunction(IReader reader)
          : this(reader.Number64("OriginX"),
                 reader.Number64("OriginY"),
                 reader.Number64("Frequency"),
                 reader.Number64("Amplitude"),
                 reader.Number64("Octaves"),
                 reader.Number64("Decay"),
                 reader.Number64("Seed"))
        {
        }

        public double OriginX { get; }
        public double OriginY { get; }
        public double Seed { get; }
        public double Decay { get; }
        public double Octaves { get; }
        public double Frequency { get; }
        public double Amplitude { get; }

        public override FunctionUi Ui => new SNoiseFunctionUi(this);
        /// <summary>
        /// At x = OriginX, each octave is sampled exactly at its root offset.
        /// </summary>
        public override double Y(double x)
        {
            if (double.IsNaN(OriginX)) return double.NaN;
            x -= OriginX;

            var rc = 0.0;

            for (int i = 0; i < _decay.Length; i++)
            {
                var y = Evaluate((x * _factors[i] * Frequency) + _roots[i], Seed) * _decay[i];
                rc += y;
            }

            rc = OriginY + Amplitude * rc;
            return rc;
        }

        /// <summary>
        /// Rotates the point (x, seed) by a fixed matrix, so different seeds read different lines
        /// through the same simplex field.
        /// </summary>
        private static double Evaluate(double x, double seed)
        {
            //Rotate
            var x1 = x * 0.98 - seed * 0.20;
            var y1 = x * 0.20 + seed * 0.98;

            var y = -SimplexNoise.Generate(x1, y1) * 1.1307669258280184; //Scale to [-1.0, 1.0]
            return y;
        }


    }

    [IoId("00000000-93be-4644-9617-727ec781e311")]
    class SNoiseFunctionUi : FunctionUi<SNoiseFunction>
    {
        /// <summary>
        /// Places the grips at origin ± (1/Frequency, Amplitude). For example, frequency 2 and
        /// amplitude 1 at the origin give (−0.5, −1) and (0.5, 1).
        /// </summary>
        public SNoiseFunctionUi(SNoiseFunction function)
          : base(function, AbstractIcon.FromResource(typeof(SNoiseFunction)))
        {
            //The display range is one unit apart.
            var uniformScale = 1.0 / function.Frequency;

            var z0 = new Point2d(function.OriginX - uniformScale, function.OriginY - function.Amplitude);
            var z1 = new Point2d(function.OriginX + uniformScale, function.OriginY + function.Amplitude);

            var paramA = new Nomen("Unit A", "The start of the noise unit square.");
            var paramB = new Nomen("Unit B", "The end of the noise unit square.");
            Arguments.AddVector(0, paramA, z0);
            Arguments.AddVector(1, 0, paramB, z1, GripShape.SolidDisc, GripFlourish.BoxFromParent);

            var paramSeed = new Nomen("Seed", "The seed value for the noise function.");
            var paramDecay = new Nomen("Decay", "The decay strength for additional octaves.");
            var paramOct = new Nomen("Octaves", "The number of octaves in the noise function.");

            Arguments.AddScalar(10, 0, paramSeed, new UiNumber(2, (decimal)function.Seed, 0, 10)).CanBeReferenced = false;
            Arguments.AddScalar(11, 10, paramDecay, new UiNumber(2, (decimal)function.Decay, 0, 1)).CanBeReferenced = false;
            Arguments.AddScalar(12, 11, paramOct, new UiNumber(2, (decimal)function.Octaves, 1, 8)).CanBeReferenced = false;
        }

        public SNoiseFunctionUi(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Inverts the grip layout. The box centre becomes the origin, width sx equals 2/Frequency
        /// and height sy equals 2·Amplitude. Grips at (−0.5, −1) and (0.5, 1) give origin (0, 0),
        /// frequency 2 and amplitude 1.
        /// </summary>
        protected override SNoiseFunction CreateFromArguments()
        {
            var za = Arguments.FindVector(0);
            var zb = Arguments.FindVector(1);
            var cx = (0.5 * za.Location.X) + (0.5 * zb.Location.X);
            var cy = (0.5 * za.Location.Y) + (0.5 * zb.Location.Y);
            var sx = zb.Location.X - za.Location.X;
            var sy = zb.Location.Y - za.Location.Y;

            var oct = Arguments[12].ToScalar();
            var dec = Arguments[11].ToScalar();
            var ang = Arguments[10].ToScalar();

            return new SNoiseFunction(cx, cy, 2.0 / sx, 0.5 * sy, oct, dec, ang);
        }
    }
}
