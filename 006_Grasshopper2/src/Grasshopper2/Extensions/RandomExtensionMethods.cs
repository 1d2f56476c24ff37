/*
 * Extension methods on System.Random that make random colours, booleans, ranged doubles, unit
 * vectors, points in a disc or sphere, array picks and filled arrays, plus a fixed colour for each
 * distribution type. The geometric helpers build on the ranged NextDouble overload. Every draw
 * advances the single Random passed in, so a seeded generator gives repeatable results.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Extensions
{
    public static class RandomExtensionMethods
    {
        /// <summary>
        /// Each channel is a float in [0, 1). Alpha is fully opaque unless randomAlpha is set, in
        /// which case four values are drawn instead of three.
        /// </summary>
        public static Color NextColour(this Random random, bool randomAlpha = false)
        {
            var r = (float) random.NextDouble();
            var g = (float) random.NextDouble();
            var b = (float) random.NextDouble();
            var a = randomAlpha ? (float) random.NextDouble() : 1.0f;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Generates a random bool. The probability of returning true is 50%
        /// </summary>
        public static bool NextBool(this Random random)
        {
            // NextDouble is in [0, 1), so values below 0.5 cover exactly half of that range.
            return random.NextDouble() < 0.5;
        }

        /// <summary>
        /// Generates a random double between in a range (inclusive min, exclusive max)
        /// </summary>
        public static double NextDouble(this Random random, double min, double max)
        {
            // Scales a [0, 1) sample onto the span: min 2, max 5 and a sample of 0.5 give 3.5. If
            // max is below min, the result falls in (max, min] instead.
            return min + random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Generates a random unit vector on the 2d plane
        /// </summary>
        public static Vector2d NextUnitVector2D(this Random random)
        {
            // A uniform angle in [0, 2π) placed on the unit circle gives a vector of length 1 up
            // to rounding.
            var theta = random.NextDouble() * 2.0 * Math.PI;
            var x = Math.Cos(theta);
            var y = Math.Sin(theta);

            return new Vector2d(x, y);
        }

        /// <summary>
        /// Generates a random unit vector in the 3d world
        /// </summary>
        public static Vector3d NextUnitVector3D(this Random random)
        {
            var theta = random.NextDouble() * 2.0 * Math.PI;
            // Taking phi as the arccos of a uniform value in [-1, 1) makes z uniform, which
            // spreads directions evenly over the sphere. A uniform phi would crowd them at the
            // poles.
            var phi = Math.Acos(NextDouble(random, -1, 1));

            var x = Math.Cos(theta) * Math.Sin(phi);
            var y = Math.Sin(theta) * Math.Sin(phi);
            var z = Math.Cos(phi);

            return new Vector3d(x, y, z);
        }

        /// <summary>
        /// Generates a random 2d point that lies within the unit disc radius 1 from the origin
        /// </summary>
        public static Point2d NextPointOnUnitDisc(this Random random)
        {
            var theta = random.NextDouble() * 2.0 * Math.PI;
            // The square root keeps density even over area. A sample of 0.25 gives radius 0.5, and
            // the disc within radius 0.5 holds a quarter of the area.
            var rho = Math.Sqrt(random.NextDouble());
            var x = rho * Math.Cos(theta);
            var y = rho * Math.Sin(theta);

            return new Point2d(x, y);
        }

        /// <summary>
        /// Generates a random 3d point that lies within the unit sphere radius 1 from the origin
        /// </summary>
        public static Point3d NextPointInUnitSphere(this Random random)
        {
            double x, y, z;

            // Rejection sampling: points drawn in the cube [-1, 1)³ are kept only when they fall
            // inside the sphere. The sphere fills about 52% of the cube, so about two tries are
            // needed on average.
            do
            {
                x = NextDouble(random, -1, 1);
                y = NextDouble(random, -1, 1);
                z = NextDouble(random, -1, 1);
            } while (x * x + y * y + z * z > 1);

            return new Point3d(x, y, z);
        }

        /// <summary>
        /// Pick an item at random from the given array
        /// </summary>
        public static T Pick<T>(this Random random, T[] array)
        {
            // Next(length) gives an index in [0, length). For an empty array it returns 0, which
            // is out of range and throws.
            return array[random.Next(array.Length)];
        }

        public static byte[] CreateByteArray(this Random random, int length)
        {
            if (length < 0)
            {
                throw new ArgumentException("Length may not be negative.");
            }

            // An empty request returns a shared empty array without drawing from the generator, so
            // the generator's sequence is left unchanged.
            if (length == 0)
            {
                return Array.Empty<byte>();
            }

            var results = new byte[length];
            // NextBytes fills every byte of the buffer in one call.
            random.NextBytes(results);

            return results;
        }

        public static int[] CreateIntegerArray(this Random random, int length)
        {
            if (length < 0)
            {
                throw new ArgumentException("Length may not be negative.");
            }

            if (length == 0)
            {
                return Array.Empty<int>();
            }

            var results = new int[length];

            for (var i = 0; i < length; i++)
            {
                // Next() yields values from 0 up to but not including int.MaxValue, so no entry is
                // negative.
                results[i] = random.Next();
            }

            return results;
        }

        public static int[] CreateIntegerArray(this Random random, int length, int min, int max)
        {
            if (length < 0)
            {
                throw new ArgumentException("Length may not be negative.");
            }

            if (length == 0)
            {
                return Array.Empty<int>();
            }

            var results = new int[length];

            for (var i = 0; i < length; i++)
            {
                // Each value is in [min, max). Random.Next throws when min exceeds max, but only
                // when length is positive, because the checks above return first.
                results[i] = random.Next(min, max);
            }

            return results;
        }

        public static double[] CreateDoubleArray(this Random random, int length)
        {
            if (length < 0)
            {
                throw new ArgumentException("Length may not be negative.");
            }

            if (length == 0)
            {
                return Array.Empty<double>();
            }

            var results = new double[length];

            for (var i = 0; i < length; i++)
            {
                results[i] = random.NextDouble();
            }

            return results;
        }

        public static double[] CreateDoubleArray(this Random random, int length, double min, double max)
        {
            if (length < 0)
            {
                throw new ArgumentException("Length may not be negative.");
            }

            if (length == 0)
            {
                return Array.Empty<double>();
            }

            // The span is worked out once, and each entry maps a [0, 1) sample onto [min, max) the
            // same way the ranged NextDouble does.
            var delta = max - min;
            var rs = new double[length];

            for (var i = 0; i < length; i++)
            {
                rs[i] = min + (random.NextDouble() * delta);
            }

            return rs;
        }

        /// <summary>
        /// Distributions are grouped by palette hue, with shades within a group telling the members
        /// apart. Any value not listed gets DimGray.
        /// </summary>
        public static Color ToColour(this Types.Random.DistributionType type)
        {
            switch (type)
            {
                case Types.Random.DistributionType.Uniform:
                    return OpenColor.Blue7;
                case Types.Random.DistributionType.Triangular:
                    return OpenColor.Blue8;
                case Types.Random.DistributionType.Wigner:
                    return OpenColor.Blue9;
                case Types.Random.DistributionType.Normal:
                    return OpenColor.Green9;
                case Types.Random.DistributionType.FoldedNormal:
                    return OpenColor.Green8;
                case Types.Random.DistributionType.IrwinHall:
                    return OpenColor.Green7;
                case Types.Random.DistributionType.LogNormal:
                    return OpenColor.Green6;
                case Types.Random.DistributionType.Chi:
                    return OpenColor.Grape9;
                case Types.Random.DistributionType.ChiSquare:
                    return OpenColor.Grape8;
                case Types.Random.DistributionType.Beta:
                    return OpenColor.Violet9;
                case Types.Random.DistributionType.Gamma:
                    return OpenColor.Violet8;
                case Types.Random.DistributionType.UPower:
                    return OpenColor.Violet7;
                case Types.Random.DistributionType.Cauchy:
                    return OpenColor.Pink9;
                case Types.Random.DistributionType.StudentT:
                    return OpenColor.Pink8;
                case Types.Random.DistributionType.Laplace:
                    return OpenColor.Pink7;
                case Types.Random.DistributionType.Pareto:
                    return OpenColor.Orange9;
                case Types.Random.DistributionType.Weibull:
                    return OpenColor.Orange8;
                case Types.Random.DistributionType.Gompertz:
                    return OpenColor.Orange7;
                case Types.Random.DistributionType.Erlang:
                    return OpenColor.Yellow9;
                case Types.Random.DistributionType.Rayleigh:
                    return OpenColor.Yellow8;
                case Types.Random.DistributionType.Bernoulli:
                    return OpenColor.Red7;
                case Types.Random.DistributionType.Binomial:
                    return OpenColor.Orange8;
                case Types.Random.DistributionType.ConwayMaxwell:
                    return OpenColor.Lime8;
                case Types.Random.DistributionType.Geometric:
                    return OpenColor.Teal7;
                case Types.Random.DistributionType.HyperGeometric:
                    return OpenColor.Cyan7;
                case Types.Random.DistributionType.Poisson:
                    return OpenColor.Blue6;
                case Types.Random.DistributionType.Zipf:
                    return OpenColor.Grape7;
                default:
                    return Colors.DimGray;
            }
        }
    }
}
