using System;
using System.Linq;
using System.Text;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
	/* CHAIN */

	/// <summary>
	/// Chain of functions f(g(x)).
	/// </summary>
	[IoId("00000000-de7d-4214-bb7f-02bc8befd3ea")]
	public sealed class ChainFunction : FunctionFG<Function, Function>
	{
		/// <summary>
		/// Superscript digits, used to recognise power markers in a notation.
		/// </summary>
		private const string Superscripts = "⁰¹²³⁴⁵⁶⁷⁸⁹⁻⁺";

		/// <summary>
		/// construct the default function
		/// </summary>
		public ChainFunction()
			: this(new CosineFunction(), new ParabolaFunction(.2, 0.0, 0.0))
		{
		}

		/// <summary>
		/// construct from primary and secondary function
		/// </summary>
		public ChainFunction(Function f, Function g)
			: base(_nomen, f, g)
		{
		}

		/// <summary>
		/// construct from reader
		/// </summary>
		public ChainFunction(IReader reader)
			: base(reader)
		{
		}

		public override FunctionUi Ui
		{
			get
			{
				return new ChainFunctionUi(this);
			}
		}

		/// <summary>
		/// Composes the primary and secondary notations by substituting every standalone
		/// x in the primary with the secondary. The secondary is wrapped in parentheses
		/// when it needs shielding or when it is raised to a power.
		/// </summary>
		public override string Notation
		{
			get
			{
				var fn = F.Notation;
				var gn = G.Notation;
				bool shield = NeedsShielding(gn);
				var sb = new StringBuilder(fn.Length + gn.Length);

				for (int i = 0; i < fn.Length; i++)
				{
					char c = fn[i];
					// Only a standalone x is replaced; an x touching a letter on either side
					// belongs to a longer name and is copied unchanged.
					if (c != 'x' || (i > 0 && char.IsLetter(fn[i - 1])) || (i < fn.Length - 1 && char.IsLetter(fn[i + 1])))
					{
						sb.Append(c);
						continue;
					}

					// When both the x and the end of the secondary carry a superscript power,
					// brackets keep the two powers from running together.
					bool superscript = i < fn.Length - 1 && Superscripts.IndexOf(fn[i + 1]) >= 0 && gn.Length > 0 && Superscripts.IndexOf(gn[gn.Length - 1]) >= 0;
					// An x that already sits alone between brackets, as in f(x), needs no second
					// pair around a shielded secondary.
					bool inBracket = i > 0 && fn[i - 1] == '(' && i < fn.Length - 1 && fn[i + 1] == ')';
					if ((shield && !inBracket) || superscript)
					{
						sb.Append('(').Append(gn).Append(')');
					}
					else
					{
						sb.Append(gn);
					}
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Whether text needs shielding when used as a pre-composed chain: it does once an operator appears at bracket depth zero, so a chain of names and brackets (e.g. f(g(x))) stays bare and unchanged.
		/// </summary>
		private static bool NeedsShielding(string notation)
		{
			int depth = 0;
			foreach (char c in notation)
			{
				// Depth counting treats all three bracket kinds alike and does not check that they
				// pair up; only characters at depth zero can trigger shielding.
				if (c == '(' || c == '[' || c == '{') { depth++; continue; }
				if (c == ')' || c == ']' || c == '}') { depth--; continue; }
				if (depth != 0) continue;

				switch (c)
				{
					// A space counts as an operator, so any notation with a space at depth zero,
					// such as "a x", gets bracketed.
					case ' ': case '%': case '*': case '+': case '-': case '/':
					case '^': case '·': case '×': case '÷': case '−':
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Evaluate the chained function at x: y = f(g(x)).
		/// </summary>
		public override double Y(double x)
		{
			// The secondary is evaluated first; any NaN it returns passes straight into the
			// primary.
			double v = G.Y(x);
			return F.Y(v);
		}

		/// <summary>
		/// Poles of the composition, taken from the secondary function.
		/// </summary>
		public override Pole[] Poles(double x0, double x1) => G.Poles(x0, x1);

		/// <summary>
		/// Gaps of the composition, taken from the secondary function.
		/// </summary>
		public override Interval[] Holes(double x0, double x1) => G.Holes(x0, x1);

		/// <summary>
		/// Starts from the secondary's domain, widens it while this noticeably increases how much of the primary's domain is covered by the secondary, then estimates the co-domain by sampling.
		/// </summary>
		public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
		{
			double f0, f1;
			G.DomainEstimate(out x0, out x1, out _, out _);
			F.DomainEstimate(out f0, out f1, out _, out _);

			// 1) Widen the secondary domain while the coverage of the primary domain keeps growing.
			if (!double.IsNaN(x0) && !double.IsInfinity(x0) &&
				!double.IsNaN(x1) && !double.IsInfinity(x1) && x1 > x0 &&
				!double.IsNaN(f0) && !double.IsInfinity(f0) &&
				!double.IsNaN(f1) && !double.IsInfinity(f1) && f1 > f0)
			{
				double best = Coverage(x0, x1, f0, f1);

				// At most six doublings, so the secondary domain grows by at most a factor of 64.
				for (int it = 0; it < 6; it++)
				{
					// Keeping the midpoint and using the full width as the new half-width doubles
					// the span: [0, 2] becomes [-1, 3].
					double mid = 0.5 * (x0 + x1), half = x1 - x0;
					double cov = Coverage(mid - half, mid + half, f0, f1);

					// A doubling is kept only if coverage grows by at least 20%; the 1e-6 floor
					// stops the loop at once when coverage starts at zero.
					if (cov < Math.Max(1.20 * best, 1.0e-6))
						break;

					x0 = mid - half; x1 = mid + half; best = cov;
				}
			}

			// 2) Co-domain estimate
			AutoCoDomain(x0, x1, out y0, out y1, 100);
		}

		/// <summary>
		/// Fraction of the primary domain interval [f0, f1] reached by the secondary over x0..x1. Used by DomainEstimate() to steer toward domains where the secondary actually covers the primary's domain.
		/// </summary>
		private double Coverage(double x0, double x1, double f0, double f1)
		{
			// very crude coarse sampling enough to decide if the secondary spans the primary domain
			const int N = 64;

			double gmin = double.PositiveInfinity, gmax = double.NegativeInfinity;
			for (int i = 0; i <= N; i++)
			{
				double g = G.Y(x0 + (x1 - x0) * i / (double)N);
				// Non-finite samples are skipped; if every sample is skipped, gmin stays +inf and
				// gmax stays -inf, cov goes negative, and 0 is returned.
				if (double.IsNaN(g) || double.IsInfinity(g)) continue;
				gmin = Math.Min(gmin, g);
				gmax = Math.Max(gmax, g);
			}

			// Overlap of the sampled range with [f0, f1], e.g. g in [-1, 1] against [0, 4] gives
			// 1, so coverage is 1/4.
			double cov = Math.Min(gmax, f1) - Math.Max(gmin, f0);
			if (double.IsNaN(cov) || cov <= 0.0) return 0.0;

			return cov / (f1 - f0);
		}

		/// <summary>
		/// Builds the derivative by the chain rule: (f o g)'(x) = f'(g(x)) * g'(x).
		/// </summary>
		protected override Function EmitDerivative()
		{
			Function fd = F.Derivative;
			Function gd = G.Derivative;

			// The derivative is rebuilt as a new chain of f' around the unchanged inner G, then
			// multiplied by g'.
			Function fogp = new ChainFunction(fd, G) * gd;

			return fogp;
		}

		static readonly Nomen _nomen = new Nomen(
			name: "Chain",
			info: "Chain of functions: $f(g(x))$",
			chapter: "Operators",
			section: "Calculus",
			slot: 1
			);
	}

	/// <summary>
	/// Native ui for <see cref="ChainFunction"/>.
	/// </summary>
	[IoId("00000000-61c9-4ff4-a358-8b3996d8be8f")]
	sealed class ChainFunctionUi : FunctionUi<ChainFunction>
	{
		public ChainFunctionUi(ChainFunction function)
			: base(function, UI.Icon.AbstractIcon.FromName("ChainFunction"))
		{
			// Slot 0 is the outer function F and slot 1 the inner G; CreateFromArguments reads
			// them back in the same order.
			this.Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Primary, outer function."), UiNumber.Standard(-10, +10), function.F);
			this.Arguments.AddReferent(1, 0, new Nomen("G", "Secondary, inner function."), UiNumber.Standard(-10, +10), function.G);
		}

		public ChainFunctionUi(IReader reader)
			: base(reader)
		{
		}

		protected override ChainFunction CreateFromArguments()
		{
			return new ChainFunction(
					Arguments[0].ToFunction(),
					Arguments[1].ToFunction());
		}
	}
}
