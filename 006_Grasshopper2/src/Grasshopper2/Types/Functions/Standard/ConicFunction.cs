using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
	/* CONIC CURVE */

	/// <summary>
	/// A conic curve from a corner to a corner through an interior grip, optionally with tangent circular fillets of radius r at the corner joints. With r = 0 it is the bare conic.
	/// </summary>
	[IoId("00000000-c0a1-4c02-9e71-8b1d3f5a6e20")]
	public sealed class ConicFunction : FunctionWithCaching
	{
		/// <summary>
		/// Left corner.
		/// </summary>
		readonly Point2d _p0;

		/// <summary>
		/// Right corner.
		/// </summary>
		readonly Point2d _p1;

		/// <summary>
		/// Interior grip, as fractions of the chord in [0,1].
		/// </summary>
		readonly double _interiorU, _interiorV;

		readonly double _radius;

		readonly double _w;

		/// <summary>
		/// True if the interior grip is below the chord.
		/// </summary>
		readonly bool _below;

		readonly Fillet _cornerArc, _smoothArc;

		const double Tolerance = 1.0e-9;

		/// <summary>
		/// Construct the default conic: p0 = origin, p1 = (1, 1), interior grip (0.25, 0.75).
		/// </summary>
		public ConicFunction()
			: this(new Point2d(0.0, 0.0), new Point2d(1.0, 1.0), 0.25, 0.75, 0.0)
		{
		}

		/// <summary>
		/// The primary constructor.
		/// </summary>
		/// <param name="left">Left corner.</param>
		/// <param name="right">Right corner.</param>
		/// <param name="u">Horizontal grip, fraction of the chord.</param>
		/// <param name="v">Vertical grip, fraction of the chord.</param>
		/// <param name="r">Fillet radius; negative values are treated as zero.</param>
		public ConicFunction(Point2d left, Point2d right, double u, double v, double r)
			: base(_nomen)
		{
			_p0 = left; _p1 = right;
			// The grips are clamped to [0, 1] here, but the reader constructor stores them without
			// clamping.
			_interiorU = u <= 0.0 ? 0.0 : (u >= 1.0 ? 1.0 : u);
			_interiorV = v <= 0.0 ? 0.0 : (v >= 1.0 ? 1.0 : v);
			_radius = Math.Max(0.0, r);
			// The grip lies below the chord when v < u; for example u = 0.75, v = 0.25 is below.
			_below = _interiorV < _interiorU;
			_w = SolveWeight(_interiorU, _interiorV);

			BuildFillets(out _cornerArc, out _smoothArc);
		}

		/// <summary>
		/// construct from reader
		/// </summary>
		public ConicFunction(IReader reader) : base(reader)
		{
			_p0 = reader.Point2d("_p0"); _p1 = reader.Point2d("_p1");
			_interiorU = reader.Number64("_interiorU"); _interiorV = reader.Number64("_interiorV");
			// Streams without a radius keep the default value 0, which gives the bare conic.
			if (reader.HasItem("_radius"))
				_radius = reader.Number64("_radius");

			_below = _interiorV < _interiorU;
			_w = SolveWeight(_interiorU, _interiorV);

			// Fillets are not stored; both constructors rebuild them from the stored values.
			BuildFillets(out _cornerArc, out _smoothArc);
		}

		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.Point2d("_p0", _p0); writer.Point2d("_p1", _p1);
			writer.Number64("_interiorU", _interiorU);
			writer.Number64("_interiorV", _interiorV);
			writer.Number64("_radius", _radius);
		}

		/// <summary>
		/// Left corner on the curve.
		/// </summary>
		public Point2d Corner0 { get { return _p0; } }

		/// <summary>
		/// Right corner on the curve.
		/// </summary>
		public Point2d Corner1 { get { return _p1; } }

		/// <summary>
		/// Horizontal grip, a fraction of the chord between the corners.
		/// </summary>
		public double InteriorU { get { return _interiorU; } }

		/// <summary>
		/// Vertical grip, a fraction of the chord between the corners.
		/// </summary>
		public double InteriorV { get { return _interiorV; } }

		/// <summary>Fillet radius (r = 0 is the bare conic).</summary>
		public double FilletRadius { get { return _radius; } }

		/// <summary>
		/// True if the interior grip lies below the chord.
		/// </summary>
		public bool IsBelow { get { return _below; } }

		/// <summary>
		/// The interior grip in function space.
		/// </summary>
		public Point2d Interior
		{
			get
			{
				return new Point2d(
					_p0.X + _interiorU * (_p1.X - _p0.X),
					_p0.Y + _interiorV * (_p1.Y - _p0.Y));
			}
		}

		public override FunctionUi Ui
		{
			get
			{
				return new ConicFunctionUi(this);
			}
		}

		#region maths

		/// <summary>Rational Bezier blending functions (unnormalised).</summary>
		static double Cx(double t, double w)
		{
			double blend = t * (1.0 - t);
			double denom = 1.0 + 2.0 * (w - 1.0) * blend;
			// Cx and Cv share the denominator 1 + 2(w-1)t(1-t). With w = 1 it equals 1, so Cx = t²
			// and Cv = 2t - t², a parabola.
			return (t * t) / denom;
		}

		static double Cv(double t, double w)
		{
			double blend = t * (1.0 - t);
			double denom = 1.0 + 2.0 * (w - 1.0) * blend;
			double numer = 2.0 * w * blend + t * t;
			return numer / denom;
		}

		/// <summary>
		/// Derivatives of Cx and Cv with respect to the canonical parameter,
		/// computed analytically.
		/// </summary>
		static double dCx(double t, double w)
		{
			double blend = t * (1.0 - t);
			double dblend = 1.0 - 2.0 * t;
			double denom = 1.0 + 2.0 * (w - 1.0) * blend;
			double ddenom = 2.0 * (w - 1.0) * dblend;
			double numer = t * t;
			double dnumer = 2.0 * t;

			return (dnumer * denom - numer * ddenom) / (denom * denom);
		}

		static double dCv(double t, double w)
		{
			double blend = t * (1.0 - t);
			double dblend = 1.0 - 2.0 * t;
			double denom = 1.0 + 2.0 * (w - 1.0) * blend;
			double ddenom = 2.0 * (w - 1.0) * dblend;
			double numer = 2.0 * w * blend + t * t;
			double dnumer = 2.0 * w * dblend + 2.0 * t;

			return (dnumer * denom - numer * ddenom) / (denom * denom);
		}

		/// <summary>
		/// Canonical curve height at a fraction along the unit chord.
		/// </summary>
		static double CanonicalHeight(double u, double w)
		{
			double qa = 1.0 + 2.0 * u * (w - 1.0);
			double qb = 1.0 - qa;
			double qc = -u;
			// Solving Cx(t) = u for t gives a quadratic, which is then turned into a height
			// through Cv. For u = 0.5 and w = 1, t ≈ 0.707 and the height ≈ 0.914.
			double t = SolveUnit(qa, qb, qc, u);
			return Cv(t, w);
		}

		/// <summary>
		/// Weight that places the canonical curve through the interior grip.
		/// </summary>
		static double SolveWeight(double u, double v)
		{
			// Clamping keeps u and v away from 0 and 1, so a / (1 - b) and the denominator below
			// stay finite.
			u = u.Clip(Tolerance, 1.0 - Tolerance);
			v = v.Clip(Tolerance, 1.0 - Tolerance);

			// A grip on the chord gives weight 0.
			if (Math.Abs(v - u) < Tolerance)
				return 0.0;

			double a, b;
			if (v > u)
			{
				a = u; b = v;
			}
			else
			{
				a = v; b = u;
			}

			// tStar is the parameter where the curve passes the grip, found from the ratio of the
			// grip's distances to the two edges.
			double s = Math.Sqrt(a / (1.0 - b));
			double tStar = s / (1.0 + s);
			double numer = (b - a) * tStar;
			double denom = 2.0 * (1.0 - tStar) * a;
			double result = numer / denom;

			if (double.IsNaN(result) || double.IsInfinity(result) || result < 0.0)
				result = 0.0;

			// Weights are capped at 1e6; negative, NaN or infinite results become 0.
			return Math.Min(result, 1.0e6);
		}

		/// <summary>
		/// Smallest root in [0, 1] of the linear or quadratic qa t^2 + qb t + qc = 0.
		/// </summary>
		static double SolveUnit(double qa, double qb, double qc, double fallback)
		{
			// if the value is basically 0
			if (Math.Abs(qa) < Tolerance)
			{
				if (Math.Abs(qb) < Tolerance)
					return fallback;

				// In the linear case the root is clamped into [0, 1] rather than rejected.
				double loot = -qc / qb;
				return loot.Clip(0.0, 1.0);
			}

			double disc = qb * qb - 4.0 * qa * qc;
			// A slightly negative discriminant, from rounding, is treated as a double root.
			if (disc < 0.0)
				disc = 0.0;

			double sq = Math.Sqrt(disc);
			double r1 = (-qb + sq) / (2.0 * qa);
			double r2 = (-qb - sq) / (2.0 * qa);

			bool ok1 = r1 >= -Tolerance && r1 <= 1.0 + Tolerance;
			bool ok2 = r2 >= -Tolerance && r2 <= 1.0 + Tolerance;

			if (ok1 && !ok2)
				return r1.Clip(0.0, 1.0);
			if (ok2 && !ok1)
				return r2.Clip(0.0, 1.0);

			// When both roots are in range, or neither is, the root nearer an end of [0, 1] wins.
			double e1 = Math.Min(Math.Abs(r1), Math.Abs(r1 - 1.0));
			double e2 = Math.Min(Math.Abs(r2), Math.Abs(r2 - 1.0));

			return (e1 <= e2 ? r1 : r2).Clip(0.0, 1.0);
		}

		/// <summary>
		/// Corner-fillet piece in the unit function space (factored by the chord).
		/// </summary>
		void CornerLocal(double t, out double a, out double b, out double da, out double db)
		{
			double dx = (_p1.X - _p0.X);
			// The absolute height is used because the orientation sign is applied later, in
			// BuildFillets and MakeArc.
			double dy = Math.Abs(_p1.Y - _p0.Y);

			a = Cx(t, _w) * dx;
			b = Cv(t, _w) * dy;
			da = dCx(t, _w) * dx;
			db = dCv(t, _w) * dy;
		}

		/// <summary>
		/// Smooth-fillet piece: the mirrored canonical conic.
		/// </summary>
		void SmoothLocal(double t, out double a, out double b, out double da, out double db)
		{
			double dx = (_p1.X - _p0.X);
			double dy = Math.Abs(_p1.Y - _p0.Y);

			a = (1.0 - Cx(t, _w)) * dx;
			b = (1.0 - Cv(t, _w)) * dy;
			da = -dCx(t, _w) * dx;
			db = -dCv(t, _w) * dy;
		}

		/// <summary>
		/// Solve one tangency condition for a fillet of nominal radius rho.
		/// </summary>
		bool SolveFillet(bool smooth, double rho, out double oa, out double asc, out double bsc)
		{
			oa = asc = bsc = 0.0;

			double dx = _p1.X - _p0.X;
			if (rho <= Tolerance || dx <= Tolerance) return false;

			double H(double tt)
			{
				double a, b, da, db;
				if (smooth)
					SmoothLocal(tt, out a, out b, out da, out db);
				else
					CornerLocal(tt, out a, out b, out da, out db);

				double s = Math.Sqrt(da * da + db * db);
				// H is zero where a circle of radius rho resting on the base line touches the
				// curve tangentially.
				return (rho - b) * s - rho * Math.Abs(da);
			}

			double t0 = 1e-7, f0 = H(t0);
			bool bracketed = false;
			double t1 = 0.9999;

			// A scan of 256 steps finds the first sign change; the bisection after it halves that
			// bracket 80 times.
			for (int i = 1; i <= 256; i++)
			{
				double tb = 1e-7 + (0.9999 - 1e-7) * i / 256.0, fb = H(tb);

				if (f0 * fb <= 0.0)
				{
					t1 = tb; bracketed = true; break;
				}

				t0 = tb; f0 = fb;
			}

			if (!bracketed) return false;

			for (int i = 0; i < 80; i++)
			{
				double mid = 0.5 * (t0 + t1), fm = H(mid);

				if (f0 * fm <= 0.0) t1 = mid;
				else { t0 = mid; f0 = fm; }
			}

			double tHit = 0.5 * (t0 + t1);

			double a0, a1, d0, d1;
			if (smooth) SmoothLocal(tHit, out a0, out a1, out d0, out d1);
			else CornerLocal(tHit, out a0, out a1, out d0, out d1);

			// horizontal offset of the fillet centre from the tangency condition
			double disc = rho * rho - (rho - a1) * (rho - a1);

			if (disc < 0.0) return false;

			double oaHit = a0 - Math.Sqrt(disc);

			// The fillet is rejected if its centre would fall ahead of the corner, or if the
			// tangent point reaches the far end of the chord.
			if (oaHit > Tolerance || a0 >= 0.999 * dx) return false;

			oa = oaHit;
			asc = a0;
			bsc = a1;

			return true;

		}

		/// <summary>
		/// Build both fillet arcs for the current radius.
		/// </summary>
		void BuildFillets(out Fillet corner, out Fillet smooth)
		{
			corner = new Fillet();
			smooth = new Fillet();

			double dx = _p1.X - _p0.X;

			if (dx <= Tolerance || _radius <= Tolerance) return;

			Point2d gripLow = _below ? _p1 : _p0;
			Point2d gripHigh = _below ? _p0 : _p1;

			double s = gripHigh.Y >= gripLow.Y ? 1.0 : -1.0;
			double sOpp = -s;

			double aDirLow = _below ? -1.0 : +1.0;
			double aDirHigh = _below ? +1.0 : -1.0;

			double oaLow, ascLow, bscLow;

			bool lowOk = SolveFillet(false, _radius, out oaLow, out ascLow, out bscLow);

			if (lowOk)
				corner = MakeArc(gripLow, aDirLow, s, oaLow, ascLow);

			double oaHigh, ascHigh, bscHigh;

			bool highCorner = SolveFillet(true, _radius, out oaHigh, out ascHigh, out bscHigh);

			if (highCorner)
			{
				// If the two fillets together are wider than the chord, they would overlap, so the
				// smooth fillet is dropped.
				if (lowOk && ascLow + ascHigh > dx)
					highCorner = false;
			}

			if (highCorner)
				smooth = MakeArc(gripHigh, aDirHigh, sOpp, oaHigh, ascHigh);
		}

		/// <summary>
		/// Build the actual arc from a solved tangency. 
		/// </summary>
		Fillet MakeArc(Point2d grip, double aDir, double s, double oa, double asc)
		{
			double oX = grip.X + aDir * oa;
			double jX = grip.X + aDir * asc;
			double cX = oX;
			// The centre sits one radius from the corner height, on the side given by s.
			double cY = grip.Y + s * _radius;
			double lo = Math.Min(oX, jX);
			double hi = Math.Max(oX, jX);

			return new Fillet(lo, hi, cX, cY, _radius, s);
		}

		/// <summary>
		/// Largest radius for which the corner fillet is valid and no wider than the chord.
		/// </summary>
		public static double MaxFillet(Point2d p0, Point2d p1, double u, double v)
		{
			double dx = p1.X - p0.X;
			if (dx <= Tolerance) return 0.0;

			// The upper bracket is 200 times the larger span, and 70 halvings bring it close to
			// the boundary. Each step builds a whole ConicFunction.
			double hi = 200.0 * Math.Max(dx, Math.Max(Math.Abs(p1.Y - p0.Y), 1.0e-6));
			double lo = 0.0;

			for (int i = 0; i < 70; i++)
			{
				double m = 0.5 * (lo + hi);
				Fillet f = new ConicFunction(p0, p1, u, v, m)._cornerArc;

				// A fillet is accepted only if it is valid and no wider than the chord.
				if (f.Valid && (f.UpperX - f.LowerX) <= dx) lo = m;
				else hi = m;
			}

			return lo;
		}

		/// <summary>
		/// Raw conic at a function domain position.
		/// </summary>
		double RawConic(double x)
		{
			double dx = _p1.X - _p0.X;

			double tx = (x - _p0.X) / dx;

			// Curves below the chord are evaluated mirrored, so a single canonical form covers
			// both cases.
			double idx = _below ? 1.0 - tx : tx;

			double m = CanonicalHeight(idx.Clip(0.0, 1.0), _w);

			double raw = _below ? 1.0 - m : m;
			return _p0.Y + raw * (_p1.Y - _p0.Y);
		}

		#endregion

		public override double Y(double x)
		{
			// A vertical or reversed chord collapses to the right corner's height.
			if (_p1.X - _p0.X < Tolerance)
				return _p1.Y;

			// The corner fillet is checked first, so it wins where both ranges overlap.
			if (_cornerArc.Valid && x >= _cornerArc.LowerX && x <= _cornerArc.UpperX)
				return _cornerArc.Y(x);

			if (_smoothArc.Valid && x >= _smoothArc.LowerX && x <= _smoothArc.UpperX)
				return _smoothArc.Y(x);

			Fillet low = _below ? _smoothArc : _cornerArc;
			Fillet high = _below ? _cornerArc : _smoothArc;

			// Outside the fillets, or outside the corners when there are no fillets, the function
			// is flat at the nearer corner's height.
			double lo = low.Valid ? low.LowerX : _p0.X;
			double hi = high.Valid ? high.UpperX : _p1.X;

			if (x <= lo) return _p0.Y;
			if (x >= hi) return _p1.Y;

			return RawConic(x);
		}

		public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
		{
			x0 = _p0.X;
			x1 = _p1.X;
			y0 = Math.Min(_p0.Y, _p1.Y);
			y1 = Math.Max(_p0.Y, _p1.Y);

			if (_cornerArc.Valid)
			{
				x0 = Math.Min(x0, _cornerArc.LowerX);
				x1 = Math.Max(x1, _cornerArc.UpperX);
			}

			if (_smoothArc.Valid)
			{
				x0 = Math.Min(x0, _smoothArc.LowerX);
				x1 = Math.Max(x1, _smoothArc.UpperX);
			}

			// A margin of 15% of the width is added on each side, with a small minimum span. The
			// height margin is at least 0.15.
			double spanX = Math.Max(x1 - x0, 1.0e-6);
			x0 -= 0.15 * spanX;
			x1 += 0.15 * spanX;
			double spanY = 0.15 * Math.Max(y1 - y0, 1.0);

			y0 -= spanY;
			y1 += spanY;
		}

		#region nested types

		/// <summary>
		/// A tangent circle arc that welds a corner.
		/// </summary>
		readonly struct Fillet
		{
			public readonly bool Valid;

			public readonly double LowerX, UpperX;

			public readonly double CentreX, CentreY, Radius;

			/// <summary>
			/// +1 picks the lower of the two circle heights, -1 the upper.
			/// </summary>
			public readonly double Scale;

			public Fillet(double lower, double upper, double cx, double cy, double radius, double scale)
			{
				Valid = true;
				LowerX = lower;
				UpperX = upper;
				CentreX = cx;
				CentreY = cy;
				Radius = radius;
				Scale = scale;
			}

			/// <summary>
			/// Evaluate the arc's function height at the horizontal position x.
			/// </summary>
			public double Y(double x)
			{
				double dx = x - CentreX;
				double t = Radius * Radius - dx * dx;

				// Rounding just past the circle's reach is clamped, so the arc returns its centre
				// height instead of NaN.
				if (t < 0.0) t = 0.0;

				// A default Fillet has Valid false; callers check Valid before reading its range.
				return CentreY - Scale * Math.Sqrt(t);
			}
		}

		#endregion

		static readonly Nomen _nomen = new Nomen(
			name: "Conic",
			info: "A conic curve with optional filleted transitions.",
			chapter: "Functions",
			section: "Piecewise",
			slot: 2,
			rank: Rank.Obscure
		);
	}
}
