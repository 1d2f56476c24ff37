using System;

namespace Eto.Drawing {
    /// <summary>
    /// Represents a 2-dimensional ellipse.
    /// </summary>
    /// <remarks>
    /// In contrast to rotated ellipses, aligned ellipses can be represented using a canonical equation.
    /// The canonical equation is, for a point P upon the ellipse, with a center at C and with semi-axes lengths A and B:
    /// ((P.X - C.X) / A)² + ((P.Y - C.Y) / B)² = 1
    /// A rotated ellipse can be represented by rotating the point P around the centre C for
    /// an angle, α, equal to the ellipse angle. This gives us the equation for a rotated
    /// ellipse as:
    /// (((P.X - C.X)cos(α) - (P.Y - C.Y)sin(α)) / A)² + (((P.X - C.X)sin(α) + (P.Y - C.Y)cos(α)) / B)² = 1
    /// </remarks>
    public  struct EllipseF: IComparable<EllipseF>, IEquatable<EllipseF> {

        /// <summary>
        /// Length of each Bezier control handle as a fraction of the radius, used when one cubic
        /// curve spans a quarter of the ellipse.
        /// </summary>
        internal const float BezierFactor = 0.5522F;

        #region Constructors

        /// <summary>
        /// Builds an axis-aligned ellipse, so the angle is zero.
        /// </summary>
        public EllipseF(PointF centre, float radiusX, float radiusY)
        : this(centre, radiusX, radiusY, 0F) {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="EllipseF"/> structure.
        /// </summary>
        /// <param name="centre"></param>
        /// <param name="radiusX">The radius along the local X axis.</param>
        /// <param name="radiusY">The radius along the local Y axis.</param>
        /// <param name="angle">Angle, in degrees, between the local X axis and the model X axis.</param>
        public EllipseF(PointF centre, float radiusX, float radiusY, float angle) {
            Centre = centre;
            RadiusX = radiusX;
            RadiusY = radiusY;
            Angle = angle;
        }

        #endregion Constructors

        #region Common Constructs

        /// <summary>
        /// Represents an ellipse where all extents are zero length.
        /// </summary>
        /// <seealso cref="IsEmpty"/>
        /// <seealso cref="IsUnset"/>
        public static EllipseF Empty {
            get { return new EllipseF(PointF.Empty, 0F, 0F); }
        }

        /// <summary>
        /// All fields are NaN, so IsUnset reports true. NaN never equals itself, so
        /// Unset.Equals(Unset) is false.
        /// </summary>
        public static EllipseF Unset {
            get {return new EllipseF(new PointF(float.NaN, float.NaN), float.NaN, float.NaN, float.NaN); }
        }

        #endregion Common Constructs

        public PointF Centre { get; set; }
        public float Angle { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }


        /// <summary>
        /// The angle is stored in degrees but the equation takes radians. An exact zero angle uses
        /// the cheaper aligned form.
        /// </summary>
        public EllipseImplicitEquation ImplicitEquation {
            get {
                if (Angle.Equals(0F)) {
                    return new EllipseImplicitEquation(
                            Centre.X, Centre.Y,
                            RadiusX, RadiusY);
                }

                // Converts degrees to radians, for example 90 degrees becomes about 1.5708.
                var angle = (float) (System.Math.PI / 180) * Angle;
                return new EllipseImplicitEquation(
                        Centre.X, Centre.Y, angle,
                        RadiusX, RadiusY);
            }
        }

        /// <summary>
        /// Definition: <code>x = centerX + (radiusX * cos(t) * cos(angle) - radiusY * sin(t) *
        /// sin(angle))</code>
        /// <code>y = centerY + (radiusX * cos(t) * sin(angle) + radiusY * sin(t) *
        /// cos(angle))</code>
        /// </summary>
        public EllipseParametricEquation ParametericEquation {
            get {
                if (Angle.Equals(0F)) {
                    return new EllipseParametricEquation(
                            Centre.X, Centre.Y,
                            RadiusX, RadiusY);
                }

                var angle = (float) (System.Math.PI / 180) * Angle;
                return new EllipseParametricEquation(
                        Centre.X, Centre.Y, angle,
                        RadiusX, RadiusY);
            }
        }

        #region Queries

        /// <summary>
        /// Gets a value indicating whether the ellipse is empty.
        /// </summary>
        /// <value><see langword="true"/> if the ellipse is empty;
        /// otherwise, <see langword="false"/>.</value>
        /// <seealso cref="Empty"/>
        /// <seealso cref="IsUnset"/>
        public bool IsEmpty {
            // A single zero radius is enough to make the ellipse empty, since it then collapses to
            // a line segment. NaN radii do not count as empty.
            get => RadiusX.Equals(0) || RadiusY.Equals(0);
        }

        /// <summary>
        /// Gets a value indicating whether the ellipse is unset or not.
        /// </summary>
        /// <value><see langword="true"/> if the ellipse is unset;
        /// otherwise, <see langword="false"/>.</value>
        /// <seealso cref="Unset"/>
        /// <seealso cref="IsEmpty"/>
        public bool IsUnset {
            get {
                if (global::System.Single.IsNaN(RadiusX) || global::System.Single.IsNaN(RadiusY)) {
                    return true;
                }

                if (global::System.Single.IsNaN(Centre.X) || global::System.Single.IsNaN(Centre.Y)) {
                    return true;
                }

                return false;
            }
        }

        #endregion Queries

        /// <summary>
        /// End of the local X semi-axis, found by turning the model X direction through Angle. For
        /// a centre of (0,0), RadiusX 2 and Angle 90, this is about (0,2).
        /// </summary>
        public PointF QuadXPositive {
            get {
                var cosine = (float)global::System.Math.Cos((System.Math.PI / 180) * Angle);
                var sine = (float)global::System.Math.Sin((System.Math.PI / 180) * Angle);

                var direction = new SizeF(cosine, sine);
                return Centre + (direction * RadiusX);
            }
        }

        public PointF QuadXNegative {
            get {
                var cosine = (float)global::System.Math.Cos((System.Math.PI / 180) * Angle);
                var sine = (float)global::System.Math.Sin((System.Math.PI / 180) * Angle);

                var direction = new SizeF(cosine, sine);
                return Centre - (direction * RadiusX);
            }
        }

        /// <summary>
        /// The local Y axis is the local X axis turned a further 90 degrees, so this point is
        /// scaled by RadiusY rather than RadiusX.
        /// </summary>
        public PointF QuadYPositive {
            get {
                var cosine = (float)global::System.Math.Cos((System.Math.PI / 180) * (Angle + 90));
                var sine = (float)global::System.Math.Sin((System.Math.PI / 180) * (Angle + 90));

                var direction = new SizeF(cosine, sine);
                return Centre + (direction * RadiusY);
            }
        }

        public PointF QuadYNegative {
            get {
                var cosine = (float)global::System.Math.Cos((System.Math.PI / 180) * (Angle + 90));
                var sine = (float)global::System.Math.Sin((System.Math.PI / 180) * (Angle + 90));

                var direction = new SizeF(cosine, sine);
                return Centre - (direction * RadiusY);
            }
        }

        public override string ToString() {
            return string.Format("{0} ({1:0.0##}, {2:0.##}) + {3:0.##}°", Centre, RadiusX, RadiusY, Angle);
        }

        /// <summary>
        /// Calculates a set of Bezier control points for this <see cref="EllipseF"/>.
        /// </summary>
        /// <returns>An array of <see cref="PointF"/> representing Bezier curves.</returns>
        /// <remarks>
        /// Calculates four four-point Bezier curves, one per quadrant, to provide as close
        /// as possible an approximation to this <see cref="EllipseF"/>.
        /// </remarks>
        public PointF[][] BezierPoints() {
            // The curves run counter-clockwise from QuadXPositive through the Y-positive,
            // X-negative and Y-negative points. Each curve ends where the next one starts, so the
            // outline stays closed.
            var curves = new PointF[4][];

            var maxima = RadiusX * BezierFactor;
            var minima = RadiusY * BezierFactor;

            var vMaxima = new PointF(maxima, 0f);
            var vMinima = new PointF(0f, minima);

            // rotate...
            vMaxima.Rotate(Angle);
            vMinima.Rotate(Angle);

            var quadrant = new PointF[4] {
                this.QuadXPositive,
                this.QuadYPositive,
                this.QuadXNegative,
                this.QuadYNegative
            };

            curves[0] = new[] {
                quadrant[0],
                quadrant[0] + vMinima,
                quadrant[1] + vMaxima,
                quadrant[1]
            };
            curves[1] = new[] {
                quadrant[1],
                quadrant[1] - vMaxima,
                quadrant[2] + vMinima,
                quadrant[2]
            };
            curves[2] = new[] {
                quadrant[2],
                quadrant[2] - vMinima,
                quadrant[3] - vMaxima,
                quadrant[3]
            };
            curves[3] = new[] {
                quadrant[3],
                quadrant[3] + vMaxima,
                quadrant[0] - vMinima,
                quadrant[0]
            };

            return curves;
        }

        public GraphicsPath ToPath() {
            var path = new GraphicsPath();
            // An exact zero angle lets the path add a native ellipse. A rotated ellipse is built
            // from the four Bezier quadrants instead.
            if (Angle.Equals(0)) {
                path.AddEllipse(RectangleF.FromCenter(Centre, new SizeF(2f * RadiusX, 2f * RadiusY)));
            } else {
                var beziers = BezierPoints();
                foreach (PointF[] bezier in beziers) {
                    path.AddBezier(
                        bezier[0],
                        bezier[1],
                        bezier[2],
                        bezier[3]);
                }
                path.CloseFigure();
            }
            return path;
        }

        public GraphicsPath ToPath(float angle, float sweep) {
            // A sweep of a full turn or more, in either direction, draws the whole closed ellipse.
            if (sweep <= -360F || sweep >= 360F) {
                return ToPath();
            }

            var path = new GraphicsPath();
            var equation = ParametericEquation;
            // Uses one point per two degrees of sweep, held between 5 and 180 points. For a sweep
            // of 90 this gives 45 points. A negative sweep uses its magnitude.
            var n = (int)Grasshopper2.Extensions.FloatingPointExtensionMethods.Clip(System.Math.Abs(sweep) / 2F, 5F, 180F);

            var points = new PointF[n];
            // i/(n-1) reaches 1 on the last point, so it sits on angle + sweep, and the
            // figure stays open.
            for (int i = 0; i < n; i++) {
                var local = i / (float)(n - 1);
                var a = angle + (local * sweep);
                points[i] = equation.Evaluate((float)(System.Math.PI / 180) * a);
            }

            path.AddLines(points);
            return path;
        }

        /// <summary>
        /// Compares fields in a fixed order: Centre.X, Centre.Y, RadiusX, RadiusY, then Angle. The
        /// first field that differs decides the result.
        /// </summary>
        public int CompareTo(EllipseF other) {
            int result;

            result = Centre.X.CompareTo(other.Centre.X);
            if (result != 0) {
                return result;
            }

            result = Centre.Y.CompareTo(other.Centre.Y);
            if (result != 0) {
                return result;
            }

            result = RadiusX.CompareTo(other.RadiusX);
            if (result != 0) {
                return result;
            }

            result = RadiusY.CompareTo(other.RadiusY);
            if (result != 0) {
                return result;
            }

            result = Angle.CompareTo(other.Angle);
            if (result != 0) {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Compares exact float values, so an angle of 0 and an angle of 180 count as different
        /// ellipses even though they trace the same curve.
        /// </summary>
        public bool Equals(EllipseF other) {
            if (!Centre.Equals(other.Centre)) {
                return false;
            }

            if (!Angle.Equals(other.Angle)) {
                return false;
            }

            if (!RadiusX.Equals(other.RadiusX)) {
                return false;
            }

            if (!RadiusY.Equals(other.RadiusY)) {
                return false;
            }

            return true;
        }
    }
}
