using System;
using System.Numerics;

namespace Grasshopper2.Geometry.Delaunay3d
{
    /// <summary>
    /// Adaptive-exact geometric predicates for the 3D Delaunay tetrahedralisation, following
    /// Shewchuk's adaptive approach:
    ///
    ///   1. Evaluate the orientation / in-sphere determinant in plain <b>double</b> and keep
    ///      the sign whenever its magnitude exceeds a conservative, statically-derived
    ///      rounding-error bound. This is the overwhelmingly common case and is branch-cheap.
    ///   2. Otherwise repeat the computation on <b>exact arithmetic</b> of the same double
    ///      inputs (exponent-aligned integers, falling back to <see cref="BigInteger"/>), which
    ///      is deterministic for identical inputs.
    ///
    /// Results are normalised to the classic convention consumed by the triangulation code:
    /// +1 / -1 / 0 for <see cref="Orient3D"/> and +1 (inside) / -1 (outside) / 0 for
    /// <see cref="InSphere"/>. The floating-point path is allocation-free, and thread-static
    /// scratch buffers are reused by the exact path.
    /// </summary>
    internal static class Predicates
    {
        #region Static error-bound constants

        /// <summary>
        /// Unit roundoff of IEEE double (2^-53); every error bound below is a multiple of it.
        /// </summary>
        private const double Eps = 1.1102230246251565e-16;

        // orient3d error bound A
        private static readonly double O3dErrBoundA = (7.0 + 56.0 * Eps) * Eps;

        // insphere error bound A
        private static readonly double IspErrBoundA = (16.0 + 224.0 * Eps) * Eps;

        #endregion

        #region Scratch (thread-static, allocation-free hot path)

        /// <summary>
        /// Per-thread working storage so the exact paths reuse arrays instead of allocating per
        /// call; index layout in V, Mant, Exp, K and Big is the argument column layout of the
        /// calling predicate.
        /// </summary>
        private sealed class Scratch
        {
            /// <summary>
            /// Fifteen slots cover the largest caller, InSphere, with five points of three
            /// coordinates.
            /// </summary>
            public readonly double[] V = new double[15];     // up to 15 inputs
            public readonly long[] Mant = new long[15];
            public readonly int[] Exp = new int[15];
            public readonly long[] K = new long[15];
            public readonly BigInteger[] Big = new BigInteger[15];

            // direction-consistency (degeneracy) permutation sort buffers
            public readonly int[] Order5 = new int[5];
            public readonly int[] G5 = new int[5];
            public readonly double[] Px5 = new double[5], Py5 = new double[5], Pz5 = new double[5];
            public readonly int[] Rest4 = new int[4];
        }

        /// <summary>
        /// ThreadStatic gives each thread its own instance, so concurrent predicate calls never
        /// share buffers; the field initialiser would run only once, hence the lazy creation in
        /// GetScratch.
        /// </summary>
        [ThreadStatic]
        private static Scratch _scratch;
        private static Scratch GetScratch()
        {
            Scratch s = _scratch;
            if (s == null) { s = new Scratch(); _scratch = s; }
            return s;
        }

        #endregion

        /// <summary>
        /// Orientation of (a, b, c, d): +1 if d is on the positive side of plane (abc) per the
        /// standard determinant of the row-differences, -1 if negative, 0 if (a, b, c, d) are
        /// exactly coplanar. Column layout (indices into the argument list):
        ///   0ax 1ay 2az 3bx 4by 5bz 6cx 7cy 8cz 9dx 10dy 11dz
        /// Mirrors Shewchuk's orient3d.
        /// </summary>
        public static int Orient3D(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz,
            double dx, double dy, double dz)
        {
            // Translating so d is the origin reduces the 4x4 orientation determinant to a 3x3 one
            // over these nine differences.
            double adx = ax - dx, ady = ay - dy, adz = az - dz;
            double bdx = bx - dx, bdy = by - dy, bdz = bz - dz;
            double cdx = cx - dx, cdy = cy - dy, cdz = cz - dz;

            double bdxcdy = bdx * cdy;
            double cdxbdy = cdx * bdy;
            double cdxady = cdx * ady;
            double adxcdy = adx * cdy;
            double adxbdy = adx * bdy;
            double bdxady = bdx * ady;

            double det = adz * (bdxcdy - cdxbdy) + bdz * (cdxady - adxcdy) + cdz * (adxbdy - bdxady);

            // Permanent is the same expansion with every term made non-negative; it bounds the
            // accumulated rounding error of det, so the sign is kept only when det clears a
            // multiple of it.
            double perm = (Math.Abs(bdxcdy) + Math.Abs(cdxbdy)) * Math.Abs(adz)
                          + (Math.Abs(cdxady) + Math.Abs(adxcdy)) * Math.Abs(bdz)
                          + (Math.Abs(adxbdy) + Math.Abs(bdxady)) * Math.Abs(cdz);

            double errBound = O3dErrBoundA * perm;
            // Both comparisons are strict, so a det exactly equal to the bound (including 0
            // against a 0 bound) falls through to the exact path.
            if (det > errBound) return 1;
            if (det < -errBound) return -1;

            // Uncertain - resolve exactly (deterministic, never flips on identical inputs).
            return Orient3DExact(ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz);
        }

        /// <summary>
        /// Same determinant as Orient3D, but on the inputs scaled to a shared power-of-two grid, so
        /// the subtractions and products carry no rounding and the sign is exact.
        /// </summary>
        private static int Orient3DExact(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz,
            double dx, double dy, double dz)
        {
            Scratch s = GetScratch();
            double[] v = s.V;
            v[0] = ax; v[1] = ay; v[2] = az;
            v[3] = bx; v[4] = by; v[5] = bz;
            v[6] = cx; v[7] = cy; v[8] = cz;
            v[9] = dx; v[10] = dy; v[11] = dz;

            long[] k = s.K;

            // With every scaled coordinate at most 2^18, differences stay within 2^19 and the
            // degree-three products within about 2^59 times a small constant, which fits a long;
            // larger inputs go to BigInteger.
            if (TryScaleToLongs(s, 12, 1L << 18))
            {
                long adx = k[0] - k[9], ady = k[1] - k[10], adz = k[2] - k[11];
                long bdx = k[3] - k[9], bdy = k[4] - k[10], bdz = k[5] - k[11];
                long cdx = k[6] - k[9], cdy = k[7] - k[10], cdz = k[8] - k[11];

                long det = adz * (bdx * cdy - cdx * bdy)
                         + bdz * (cdx * ady - adx * cdy)
                         + cdz * (adx * bdy - bdx * ady);

                // Scaling by a common positive power of two does not change the sign of the
                // determinant.
                return Math.Sign(det);
            }

            // Overflow fallback: arbitrary precision.
            BigInteger[] big = ScaleToIntegers(s, 12);
            BigInteger bAdx = big[0] - big[9], bAdy = big[1] - big[10], bAdz = big[2] - big[11];
            BigInteger bBdx = big[3] - big[9], bBdy = big[4] - big[10], bBdz = big[5] - big[11];
            BigInteger bCdx = big[6] - big[9], bCdy = big[7] - big[10], bCdz = big[8] - big[11];

            BigInteger bDet = bAdz * (bBdx * bCdy - bCdx * bBdy)
                            + bBdz * (bCdx * bAdy - bAdx * bCdy)
                            + bCdz * (bAdx * bBdy - bBdx * bAdy);

            return bDet.Sign;
        }

        /// <summary>
        /// In-sphere test: +1 if (e) is strictly inside the circum-sphere of (a, b, c, d)
        /// (as a positively oriented tetrahedron), -1 if outside, 0 if cospherical.
        /// Column layout: 0ax 1ay 2az 3bx 4by 5bz 6cx 7cy 8cz 9dx 10dy 11dz 12ex 13ey 14ez.
        /// </summary>
        public static int InSphere(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz,
            double dx, double dy, double dz,
            double ex, double ey, double ez)
        {
            // Translating so e is the origin turns the 5x5 lifted in-sphere determinant into a 4x4
            // one.
            double aex = ax - ex, aey = ay - ey, aez = az - ez;
            double bex = bx - ex, bey = by - ey, bez = bz - ez;
            double cex = cx - ex, cey = cy - ey, cez = cz - ez;
            double dex = dx - ex, dey = dy - ey, dez = dz - ez;

            double aexbey = aex * bey, bexaey = bex * aey;
            double bexcey = bex * cey, cexbey = cex * bey;
            double cexdey = cex * dey, dexcey = dex * cey;
            double dexaey = dex * aey, aexdey = aex * dey;
            double aexcey = aex * cey, cexaey = cex * aey;
            double bexdey = bex * dey, dexbey = dex * bey;

            // These six 2x2 minors of the x/y columns are shared by the four 3x3 cofactors below.
            double ab = aexbey - bexaey;
            double bc = bexcey - cexbey;
            double cd = cexdey - dexcey;
            double da = dexaey - aexdey;
            double acm = aexcey - cexaey;
            double bdm = bexdey - dexbey;

            double abc = aez * bc - bez * acm + cez * ab;
            double bcd = bez * cd - cez * bdm + dez * bc;
            double cda = cez * da + dez * acm + aez * cd;
            double dab = dez * ab + aez * bdm + bez * da;

            double alift = aex * aex + aey * aey + aez * aez;
            double blift = bex * bex + bey * bey + bez * bez;
            double clift = cex * cex + cey * cey + cez * cez;
            double dlift = dex * dex + dey * dey + dez * dez;

            // Grouping mirrors Shewchuk's insphere; changing the order changes the rounding and
            // therefore which cases reach the exact path.
            double det = (dlift * abc - clift * dab) + (blift * cda - alift * bcd);

            double aezabs = Math.Abs(aez);
            double bezabs = Math.Abs(bez);
            double cezabs = Math.Abs(cez);
            double dezabs = Math.Abs(dez);

            double aexbeyabs = Math.Abs(aexbey), bexaeyabs = Math.Abs(bexaey);
            double bexceyabs = Math.Abs(bexcey), cexbeyabs = Math.Abs(cexbey);
            double cexdeyabs = Math.Abs(cexdey), dexceyabs = Math.Abs(dexcey);
            double dexaeyabs = Math.Abs(dexaey), aexdeyabs = Math.Abs(aexdey);
            double aexceyabs = Math.Abs(aexcey), cexaeyabs = Math.Abs(cexaey);
            double bexdeyabs = Math.Abs(bexdey), dexbeyabs = Math.Abs(dexbey);

            // Absolute-value counterpart of det, term by term, used to scale the static error
            // bound.
            double permanent =
                ((cexdeyabs + dexceyabs) * bezabs + (dexbeyabs + bexdeyabs) * cezabs + (bexceyabs + cexbeyabs) * dezabs) * alift
              + ((dexaeyabs + aexdeyabs) * cezabs + (aexceyabs + cexaeyabs) * dezabs + (cexdeyabs + dexceyabs) * aezabs) * blift
              + ((aexbeyabs + bexaeyabs) * dezabs + (bexdeyabs + dexbeyabs) * aezabs + (dexaeyabs + aexdeyabs) * bezabs) * clift
              + ((bexceyabs + cexbeyabs) * aezabs + (cexaeyabs + aexceyabs) * bezabs + (aexbeyabs + bexaeyabs) * cezabs) * dlift;

            double errBound = IspErrBoundA * permanent;

            if (det > errBound) return 1;
            if (det < -errBound) return -1;

            return InSphereExact(ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz, ex, ey, ez);
        }

        /// <summary>
        /// Exact twin of InSphere on the common integer grid; the result is deterministic for
        /// identical inputs.
        /// </summary>
        private static int InSphereExact(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz,
            double dx, double dy, double dz,
            double ex, double ey, double ez)
        {
            Scratch s = GetScratch();
            double[] v = s.V;
            v[0] = ax; v[1] = ay; v[2] = az;
            v[3] = bx; v[4] = by; v[5] = bz;
            v[6] = cx; v[7] = cy; v[8] = cz;
            v[9] = dx; v[10] = dy; v[11] = dz;
            v[12] = ex; v[13] = ey; v[14] = ez;

            long[] k = s.K;

            // The tighter 2^16 limit keeps the degree-two minors and lifts in long; differences
            // reach 2^17, so minors stay near 2^35 and cofactors near 2^53.
            if (TryScaleToLongs(s, 15, 1L << 16))
            {
                long aex = k[0] - k[12], aey = k[1] - k[13], aez = k[2] - k[14];
                long bex = k[3] - k[12], bey = k[4] - k[13], bez = k[5] - k[14];
                long cex = k[6] - k[12], cey = k[7] - k[13], cez = k[8] - k[14];
                long dex = k[9] - k[12], dey = k[10] - k[13], dez = k[11] - k[14];

                long ab = aex * bey - bex * aey;
                long bc = bex * cey - cex * bey;
                long cd = cex * dey - dex * cey;
                long da = dex * aey - aex * dey;
                long ac = aex * cey - cex * aey;
                long bd = bex * dey - dex * bey;

                long abc = aez * bc - bez * ac + cez * ab;
                long bcd = bez * cd - cez * bd + dez * bc;
                long cda = cez * da + dez * ac + aez * cd;
                long dab = dez * ab + aez * bd + bez * da;

                long alift = aex * aex + aey * aey + aez * aez;
                long blift = bex * bex + bey * bey + bez * bez;
                long clift = cex * cex + cey * cey + cez * cez;
                long dlift = dex * dex + dey * dey + dez * dez;

                // Lift times cofactor is degree five and can exceed long, so the final combination
                // is done in decimal, whose 96-bit mantissa holds products of two longs.
                decimal det = (decimal)dlift * abc - (decimal)clift * dab
                            + ((decimal)blift * cda - (decimal)alift * bcd);

                return det > 0 ? 1 : (det < 0 ? -1 : 0);
            }

            // Overflow fallback: arbitrary precision.
            BigInteger[] big = ScaleToIntegers(s, 15);
            BigInteger bAex = big[0] - big[12], bAey = big[1] - big[13], bAez = big[2] - big[14];
            BigInteger bBex = big[3] - big[12], bBey = big[4] - big[13], bBez = big[5] - big[14];
            BigInteger bCex = big[6] - big[12], bCey = big[7] - big[13], bCez = big[8] - big[14];
            BigInteger bDex = big[9] - big[12], bDey = big[10] - big[13], bDez = big[11] - big[14];

            BigInteger bAb = bAex * bBey - bBex * bAey;
            BigInteger bBc = bBex * bCey - bCex * bBey;
            BigInteger bCd = bCex * bDey - bDex * bCey;
            BigInteger bDa = bDex * bAey - bAex * bDey;
            BigInteger bAc = bAex * bCey - bCex * bAey;
            BigInteger bBd = bBex * bDey - bDex * bBey;

            BigInteger bAbc = bAez * bBc - bBez * bAc + bCez * bAb;
            BigInteger bBcd = bBez * bCd - bCez * bBd + bDez * bBc;
            BigInteger bCda = bCez * bDa + bDez * bAc + bAez * bCd;
            BigInteger bDab = bDez * bAb + bAez * bBd + bBez * bDa;

            BigInteger bALift = bAex * bAex + bAey * bAey + bAez * bAez;
            BigInteger bBLift = bBex * bBex + bBey * bBey + bBez * bBez;
            BigInteger bCLift = bCex * bCex + bCey * bCey + bCez * bCez;
            BigInteger bDLift = bDex * bDex + bDey * bDey + bDez * bDez;

            BigInteger bDet = (bDLift * bAbc - bCLift * bDab) + (bBLift * bCda - bALift * bBcd);

            return bDet.Sign;
        }

        /// <summary>
        /// Degeneracy-consistent in-sphere test: ties are broken deterministically using the
        /// point ids, so the result is only zero-free when a non-degenerate sub-tetrahedron exists.
        ///
        /// (ax,ay,az) with id ia ... (ex,ey,ez) with id ie are four tetrahedron vertices and
        /// one query point. If the plain <see cref="InSphere"/> result is non-zero it is
        /// returned as-is; otherwise the five points are visited in descending order of id,
        /// and for each the <see cref="Orient3D"/> of the four remaining points is evaluated.
        /// The first non-zero orientation decides the result, negated when the omitted point
        /// has an even position in the argument list.
        /// </summary>
        public static int InSpherePerturbed(
            double ax, double ay, double az, int ia,
            double bx, double by, double bz, int ib,
            double cx, double cy, double cz, int ic,
            double dx, double dy, double dz, int id,
            double ex, double ey, double ez, int ie)
        {
            // Fast answer.
            int sign = InSphere(ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz, ex, ey, ez);
            // Non-zero answers from the exact test are final; perturbation only decides ties.
            if (sign != 0) return sign;

            // Sort the five (point, id) pairs descending by id using an insertion sort.
            Scratch s = GetScratch();

            int[] order = s.Order5;
            int[] g = s.G5;
            order[0] = 0; order[1] = 1; order[2] = 2; order[3] = 3; order[4] = 4;
            g[0] = ia; g[1] = ib; g[2] = ic; g[3] = id; g[4] = ie;
            // Insertion sort on five elements; equal ids keep argument order because the
            // comparison is strict.
            for (int i = 1; i < 5; i++)
            {
                int id0 = order[i];
                int gid0 = g[id0];
                int j = i - 1;
                while (j >= 0 && g[order[j]] < gid0)
                {
                    order[j + 1] = order[j];
                    j--;
                }
                order[j + 1] = id0;
            }

            double[] px = s.Px5, py = s.Py5, pz = s.Pz5;
            px[0] = ax; px[1] = bx; px[2] = cx; px[3] = dx; px[4] = ex;
            py[0] = ay; py[1] = by; py[2] = cy; py[3] = dy; py[4] = ey;
            pz[0] = az; pz[1] = bz; pz[2] = cz; pz[3] = dz; pz[4] = ez;

            int[] rest = s.Rest4;

            // Points are tried from highest id down, so the same five ids always pick the same
            // deciding tetrahedron, whatever their argument order.
            for (int i = 0; i < 5; i++)
            {
                int o = order[i];

                int count = 0;
                for (int k = 0; k < 5; k++)
                {
                    // Rest keeps the remaining four points in their original argument order, which
                    // fixes the orientation sign used below.
                    if (k != o) rest[count++] = k;
                }

                int res = Orient3D(
                    px[rest[0]], py[rest[0]], pz[rest[0]],
                    px[rest[1]], py[rest[1]], pz[rest[1]],
                    px[rest[2]], py[rest[2]], pz[rest[2]],
                    px[rest[3]], py[rest[3]], pz[rest[3]]);

                if (res != 0)
                {
                    // Parity of the omitted position o (0 = a ... 4 = e) sets the sign: omitting b
                    // or d keeps res, omitting a, c or e negates it. For o = 4, Orient3D(a,b,c,d)
                    // is negated.
                    return (o & 1) == 1 ? res : -res;
                }
            }

            // All five sub-tetrahedra are flat only when the five points are coplanar, so no
            // perturbed answer exists.
            throw new InvalidOperationException("InSpherePerturbed: degenerate tetrahedron encountered.");
        }

        /// <summary>
        /// Exact collinearity of (a, b, c) via the three cross-product components.
        /// Fast double path first, then an exact integer resolution on ties so a genuine
        /// collinear case is reported deterministically.
        /// </summary>
        public static bool Collinear(
            double ax, double ay, double az,
            double bx, double by, double bz,
            double cx, double cy, double cz)
        {
            // Collinear exactly when ab × ac is the zero vector.
            double abx = bx - ax, aby = by - ay, abz = bz - az;
            double acx = cx - ax, acy = cy - ay, acz = cz - az;

            // cross = (ab × ac); collinear iff all three components are exactly zero.
            if (CrossCompCertainlyNonZero(aby, abz, acy, acz)) return false;
            // Any component that is certainly non-zero proves non-collinearity, so later
            // components are not evaluated.
            if (CrossCompCertainlyNonZero(abz, abx, acz, acx)) return false;
            if (CrossCompCertainlyNonZero(abx, aby, acx, acy)) return false;

            // Tie on all three: resolve exactly with big integers.
            Scratch s = GetScratch();
            double[] v = s.V;
            v[0] = ax; v[1] = ay; v[2] = az;
            v[3] = bx; v[4] = by; v[5] = bz;
            v[6] = cx; v[7] = cy; v[8] = cz;
            BigInteger[] big = ScaleToIntegers(s, 9);
            BigInteger abX = big[3] - big[0], abY = big[4] - big[1], abZ = big[5] - big[2];
            BigInteger acX = big[6] - big[0], acY = big[7] - big[1], acZ = big[8] - big[2];

            return (abY * acZ - abZ * acY).IsZero
                && (abZ * acX - abX * acZ).IsZero
                && (abX * acY - abY * acX).IsZero;
        }

        // The cross-product comparison u1*v2 - u2*v1 is "certainly non-zero" when the result's
        // sign is trustworthy, i.e. its magnitude strictly exceeds the rounding bound of the two
        // products. Returns false for ties so the caller proceeds to the exact test.
        private static bool CrossCompCertainlyNonZero(double u1, double u2, double v1, double v2)
        {
            // Sixteen ulps of the product sum is a generous bound for one subtraction of two
            // rounded products.
            const double errBound = 16.0 * Eps;
            double prod1 = u1 * v2;
            double prod2 = u2 * v1;
            double res = prod1 - prod2;
            double tolerance = errBound * (Math.Abs(prod1) + Math.Abs(prod2));
            // Strict comparisons: a zero result against a zero tolerance counts as a tie, never as
            // non-zero.
            return res > tolerance || res < -tolerance;
        }

        #region Exactness support: scale-to-integer over a common power of two

        /// <summary>
        /// Decomposes the first <c>n</c> doubles of the scratch value buffer into signed
        /// mantissas and exponents, stores the result into the scratch Mant/Exp buffers and
        /// attempts to move them onto a common power-of-two grid (the minimum exponent), storing
        /// the signed integer results into the scratch K buffer.
        ///
        /// Returns false (leaving K unusable) if any scaled mantissa would exceed <c>limit</c>,
        /// in which case the caller falls back to <see cref="ScaleToIntegers"/>.
        /// </summary>
        private static bool TryScaleToLongs(Scratch s, int n, long limit)
        {
            double[] v = s.V;
            long[] m = s.Mant;
            int[] e = s.Exp;
            long[] k = s.K;

            // Zero mantissas are skipped when finding eMin because their exponent carries no
            // information; all zeros leave eMin at 0.
            int eMin = int.MaxValue;
            for (int i = 0; i < n; i++)
            {
                Decompose(v[i], out long mi, out int ei);
                m[i] = mi;
                e[i] = ei;
                if (mi != 0 && ei < eMin) eMin = ei;
            }

            if (eMin == int.MaxValue) eMin = 0;

            for (int i = 0; i < n; i++)
            {
                long mi = m[i];
                if (mi == 0)
                {
                    k[i] = 0;
                    continue;
                }

                // Shift is never negative since eMin is the smallest exponent among non-zero
                // values.
                int shift = e[i] - eMin;

                // mi << shift must stay within the limit, i.e. |mi| <= limit >> shift.
                if (shift > 62) return false;

                long absV = mi < 0 ? -mi : mi;
                // Checking the magnitude against limit >> shift avoids computing mi << shift
                // before knowing it fits. Example: limit 2^18, shift 3 allows |mi| up to 2^15.
                if (absV > (limit >> shift)) return false;

                k[i] = mi << shift;
            }

            return true;
        }

        /// <summary>
        /// Decomposes the first <c>n</c> doubles of the scratch value buffer into mantissa /
        /// exponent form and computes each scaled integer as a <see cref="BigInteger"/>, storing
        /// the full-precision results into the scratch Big buffer (no truncation). Intended only
        /// for the case where <see cref="TryScaleToLongs"/> fails.
        /// </summary>
        private static BigInteger[] ScaleToIntegers(Scratch s, int n)
        {
            // Same decomposition as TryScaleToLongs; values are recomputed rather than taken from
            // Mant and Exp, so this works without a prior call.
            double[] v = s.V;
            long[] m = s.Mant;
            int[] e = s.Exp;
            BigInteger[] big = s.Big;

            // First pass: decompose every value's mantissa/exponent and find eMin (the smallest
            // exponent over non-zero values).
            int eMin = int.MaxValue;
            for (int i = 0; i < n; i++)
            {
                Decompose(v[i], out long mi, out int ei);
                m[i] = mi;
                e[i] = ei;
                if (mi != 0 && ei < eMin) eMin = ei;
            }

            if (eMin == int.MaxValue) eMin = 0;

            for (int i = 0; i < n; i++)
            {
                long mi = m[i];
                if (mi == 0)
                {
                    big[i] = BigInteger.Zero;
                    continue;
                }
                // BigInteger shift has no width limit, so every finite input is represented
                // exactly, at the cost of allocations.
                big[i] = new BigInteger(mi) << (e[i] - eMin);
            }

            return big;
        }

        /// <summary>
        /// Returns the odd mantissa (sign-preserved integer) and exponent such that
        /// <c>v == mantissa * 2^exponent</c> exactly. Zero yields a zero mantissa and exponent;
        /// NaN and infinity are rejected.
        /// </summary>
        private static void Decompose(double v, out long m, out int e)
        {
            // Both signed zeros compare equal to 0.0 and map to mantissa 0.
            if (v == 0.0) { m = 0; e = 0; return; }
            if (double.IsNaN(v) || double.IsInfinity(v))
            {
                throw new ArgumentException("Non-finite coordinate in exact predicate.");
            }

            long bits = BitConverter.DoubleToInt64Bits(v);

            long sign = bits < 0L ? -1L : 1L;
            // IEEE 754 binary64 layout: 1 sign bit, 11 exponent bits, 52 fraction bits.
            int rawExp = (int)((bits >> 52) & 0x7FFL);
            long rawMant = bits & 0x000FFFFFFFFFFFFFL;

            long mant;
            int exp;

            if (rawExp == 0)
            {
                // subnormal: mantissa without implied bit, exponent -1074
                mant = rawMant;
                // Subnormals have value fraction × 2^-1074 with no hidden bit.
                exp = -1074;
            }
            else
            {
                // normal: mantissa has implied leading 1 (52 fractional bits)
                mant = rawMant | (1L << 52);
                // Bias 1023 plus the 52 fraction bits: value = (fraction | 2^52) × 2^(rawExp -
                // 1075). Example: 1.0 has rawExp 1023, giving 2^52 × 2^-52.
                exp = rawExp - 1075;
            }

            // Normalise mantissa to be odd (strip trailing zero bits) to keep the
            // scaled integers as small as possible.
            while ((mant & 1L) == 0L)
            {
                // Loop ends because mant is non-zero here. Example: 1.0 reduces to mantissa 1,
                // exponent 0.
                mant >>= 1;
                exp++;
            }

            m = sign * mant;
            e = exp;
        }

        #endregion
    }
}
