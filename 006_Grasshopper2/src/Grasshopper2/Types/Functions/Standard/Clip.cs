using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard
{
	/* CLIPPING */

	/// <summary>
	/// Clip a function between two limits.
	/// </summary>
	[IoId("00000000-9a60-4eab-bc98-08fe354e724f")]
	public sealed class ClipFunction : FunctionFGH<Function, Function, Function>
	{
		/// <summary>
		/// construct the default function
		/// </summary>
		public ClipFunction()
			: this(new SineFunction(1, 5, 0, 0, 0), 0, 1)
		{
		}

		/// <summary>
		/// construct from the base function and the two limits.
		/// </summary>
		public ClipFunction(Function f, Function g, Function h)
			: base(_nomen, f, g, h)
		{
		}

		/// <summary>
		/// construct from reader
		/// </summary>
		public ClipFunction(IReader reader)
			: base(reader)
		{
		}

		public override FunctionUi Ui
		{
			get
			{
				return new ClipFunctionUi(this);
			}
		}

		/// <summary>
		/// Evaluate the clipping function: if the base function lies outside the two limits, return NaN.
		/// </summary>
		public override double Y(double x)
		{
			var yf = F.Y(x);
			var yg = G.Y(x);
			var yh = H.Y(x);

			// If either limit is undefined at x, the base value passes through unclipped.
			if (double.IsNaN(yg) || double.IsNaN(yh))
				return yf;

			// After sorting, the limits may be given in either order; yg is the lower one.
			Maths.Sort(ref yg, ref yh);

			// The Clip call never changes yf here, since any value outside [yg, yh] has already
			// returned NaN. A NaN yf fails both comparisons and is returned as NaN.
			return (yf < yg || yf > yh) ? double.NaN : yf.Clip(yg, yh);
		}

		/// <summary>
		/// The derivative is the base function's derivative where the base function lies within the limits and undefined (NaN) where it is clipped out.
		/// </summary>
		protected override Function EmitDerivative()
		{
			return new ClipFunctionDerivative(this);
		}
		
		/// <summary>
		/// The domain estimate is that of the base function.
		/// </summary>
		public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
		{
			F.DomainEstimate(out x0, out x1, out y0, out y1);
		}

		static readonly Nomen _nomen = new Nomen(
			name: "Clip",
			info: "Cut away the parts of a function which exceed the limits.",
			chapter: "Operators",
			section: "Limits",
			slot: 3,
			rank: Rank.Obscure
			);
	}

	/// <summary>
	/// The derivative of a clipping function, produced by <see cref="ClipFunction.EmitDerivative"/>. It is the base function's derivative where the base function lies within the two limits and undefined (NaN) where it is clipped out of range.
	/// </summary>
	[IoId("00000000-4307-4b6e-9f22-0f71495b30bb")]
	internal sealed class ClipFunctionDerivative : FunctionF<ClipFunction>
	{
		/// <summary>
		/// construct from the clip function being differentiated
		/// </summary>
		public ClipFunctionDerivative(ClipFunction f)
			: base(new Nomen(
					name: "Derivative of Clip",
					info: "Derivative of the clipping function."), f)
		{
		}

		/// <summary>
		/// construct from reader
		/// </summary>
		public ClipFunctionDerivative(IReader reader)
			: base(reader)
		{
		}

		public override double Y(double x)
		{
			// mirrors ClipFunction.Y: outside the limits the base function is clipped out (undefined), inside it equals the base function's derivative.
			var yf = F.F.Y(x);
			// Limits are read in the same way as ClipFunction.Y, so the derivative is NaN exactly
			// where the function is.
			var yg = F.G.Y(x);
			var yh = F.H.Y(x);

			if (!double.IsNaN(yg) && !double.IsNaN(yh))
			{
				Maths.Sort(ref yg, ref yh);
				if (yf < yg || yf > yh)
					return double.NaN;
			}

			// Where the limits are NaN, the derivative passes through unclipped, matching the
			// pass-through in ClipFunction.Y.
			return F.F.Derivative.Y(x);
		}
	}

	/// <summary>
	/// Native ui for <see cref="ClipFunction"/>.
	/// </summary>
	[IoId("00000000-5d78-4dd8-a9db-203242297b4b")]
	internal sealed class ClipFunctionUi : FunctionUi<ClipFunction>
	{
		public ClipFunctionUi(ClipFunction a)
			: base(a, UI.Icon.AbstractIcon.FromName("ClipFunction"))
		{
			this.Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function."), UiNumber.Standard(-10, +10), a.F);
			// Slot order F, A, B matches the constructor's f, g, h order used in
			// CreateFromArguments.
			this.Arguments.AddReferent(1, 0, new Nomen("A", "First limit."), UiNumber.Standard(-10, +10), a.G);
			this.Arguments.AddReferent(2, 1, new Nomen("B", "Second limit."), UiNumber.Standard(-10, +10), a.H);
		}

		public ClipFunctionUi(IReader reader)
			: base(reader)
		{
		}

		protected override ClipFunction CreateFromArguments()
		{
			return new ClipFunction(
				Arguments[0].ToFunction(),
				Arguments[1].ToFunction(),
				Arguments[2].ToFunction());
		}
	}
}
