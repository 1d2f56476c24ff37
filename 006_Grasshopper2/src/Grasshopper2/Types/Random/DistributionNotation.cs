/*
 * Converts distributions to and from text such as 'Normal(mean:0, deviation:1)', driven by two
 * signature tables, one for continuous and one for discrete distributions. Each table entry pairs
 * a distribution type with its accepted names, its parameter slots (aliases, defaults, bounds,
 * unit conversions), a factory and a function that reads the parameters back out. Format uses an
 * entry's read-out function to print 'Name(label:value, …)'. Parse resolves a call against one
 * table, or reads an 'a to b' interval as the uniform entry; both paths end in Build, which runs
 * the entry's cross-parameter check before calling the factory. The slot definitions are static
 * readonly fields shared by several entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Types.Random
{
	/// <summary>
	/// Name-based parsing and formatting for distribution values.
	/// </summary>
	static class DistributionNotation
	{
		/// <summary>
		/// Default format used by toString methods.
		/// </summary>
		public static readonly NumberFormat Display = CreateFormat(1, 4);
		/// <summary>
		/// Maximum precision "formatting".
		/// </summary>
		public static readonly NumberFormat Precise = CreateFormat(1, 6);

		/// <summary>
		/// The minimum and maximum decimal counts are each passed twice, filling both decimal pairs
		/// of the NumberFormat constructor. All other arguments are fixed, so Display and Precise
		/// differ only in their maximum of 4 or 6 decimals.
		/// </summary>
		static NumberFormat CreateFormat(int minDecimals, int maxDecimals) =>
			new NumberFormat(false, false, false, false, false, minDecimals, maxDecimals, false, minDecimals, maxDecimals, -100, 21, false);

		/// <summary>
		/// Format all the parameters.
		/// </summary>
		public static string Format<T>(DistributionSignature<T>[] table, DistributionType type, T value, NumberFormat numbers)
		{
			// A type with no entry in the table is printed as 'Type(?)' instead of throwing.
			var signature = Find(table, type);
			if (signature == null)
				return (string)$"{type}(?)";

			// The read-out array lines up index for index with Slots, so values[i] is printed
			// under the label of Slots[i].
			var values = signature.Values(value);
			var slots = new string[signature.Slots.Length];
			for (int i = 0; i < slots.Length; i++)
			{
				var slot = signature.Slots[i];
				// Integer slots are rounded and written in the invariant culture, so 3.0000001
				// prints as '3'. Every other slot goes through the supplied NumberFormat.
				string number = slot.IsInteger
					? ((int)Math.Round(values[i])).ToString(System.Globalization.CultureInfo.InvariantCulture)
					: numbers.Format(values[i]);

				// Each parameter is written under its slot label, so the text can be parsed back
				// by name whatever the argument order.
				slots[i] = slot.Label + ":" + number;
			}
			return signature.Name + "(" + String.Join(", ", slots) + ")";
		}

		/// <summary>
		/// Entry for the type, or null if none.
		/// </summary>
		static DistributionSignature<T> Find<T>(DistributionSignature<T>[] table, DistributionType type)
		{
			// A linear scan in which the first entry with a matching type wins.
			foreach (var entry in table)
			{
				if (entry.Type == type) return entry;
			}
			return null;
		}

		/// <summary>
		/// Entry for a constructor name, or null if none.
		/// </summary>
		static DistributionSignature<T> Find<T>(DistributionSignature<T>[] table, string name)
		{
			foreach (var entry in table)
			{
				// The first entry whose names match wins, so the order of entries decides any name
				// shared within one table. 'Uniform' appears in both tables but is resolved only
				// against the table being searched.
				if (entry.Matches(name)) return entry;
			}
			return null;
		}

		/// <summary>
		/// All the constructor names, with duplicate (synonym) and requested names skipped.
		/// </summary>
		public static IEnumerable<string> Constructors<T>(DistributionSignature<T>[] table, params string[] except) =>
			table.SelectMany((DistributionSignature<T> s) => s.Names)
				.Where((string n) => !except.Contains(n, StringComparer.InvariantCultureIgnoreCase))
				.Distinct(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Interpret a distribution call, with either name case or space insensitive matching.
		/// </summary>
		public static Result<T> Parse<T, Q>(DistributionSignature<T>[] table, DistributionSignature<Q>[] others, string kind,
			DistributionType uniform, string constructor, string text)
		{
			// A null input is handled like empty text, which then fails with the generic 'expected
			// a distribution' message.
			if (text == null) text = String.Empty;

			string name;
			Fragments fragments;
			int start, after;
			// With no constructor, the text holds the whole call or an interval. With a
			// constructor, the text is only the argument list that follows that name.
			if (constructor == null)
			{
				var all = Fragments.Create(text, Fragmentation.Default);
				Grasshopper2.Parsing.WordFragment call;
				// On success this splits the text into the called name and the fragments of its
				// arguments, which are bound further down.
				bool isCall = Interpret.IsFunctionCall(all, out call, out fragments);
				// The interval reading is tried only when the text is not a call, or when its name
				// is unknown to both tables. A name known to either table therefore never falls
				// back to an interval and gets a precise error instead. For example, '2 to 8'
				// becomes the uniform entry with min 2 and max 8.
				if (!isCall || Find(table, call.Text) == null && Find(others, call.Text) == null)
				{
					var from = Interpret.Interval(all);
					if (from.Success)
						return FromInterval(table, uniform, from.Value, text);
				}
				// A call with an unknown name does not stop here; it falls through so the name
				// lookup can report an error spanning the name.
				if (!isCall)
					return Result<T>.Fail($@"Expected a {kind} distribution such as 'Normal(mean:0, deviation:1)' or an interval such as '2 to 8'.", text);

				name = call.Text;
				start = call.Start;
				after = call.After;
			}
			else
			{
				// With a given constructor, errors about the name highlight the whole text, from 0
				// to text.Length.
				fragments = Fragments.Create(text, Fragmentation.Default);
				name = constructor;
				start = 0;
				after = text.Length;
			}

			// Only this table can supply the result; the other table is consulted purely to choose
			// the error message.
			var signature = Find(table, name);
			if (signature == null)
			{
				// A name found only in the other table, such as 'Poisson' in a continuous context,
				// is reported as the wrong kind rather than as unknown.
				if (Find(others, name) != null)
					return Result<T>.Fail($@"'{name}' is not a {kind} distribution.", text, start, after);

				return Result<T>.Fail($@"'{name}' is not a known {kind} distribution.", text, start, after);
			}

			// Bind maps positional and named arguments onto the entry's syntax, so arguments[i]
			// belongs to Slots[i]. A null argument means that slot was omitted.
			if (!Interpret.Bind<T>(fragments, signature.Syntax, out var arguments, out var failure))
				return failure;

			var values = new double[signature.Slots.Length];
			for (int i = 0; i < values.Length; i++)
			{
				var slot = signature.Slots[i];
				var argument = arguments[i];
				if (argument == null)
				{
					// Omitted slots take the slot default and skip the conversions and bound
					// tests. The default may be NaN, as for the triangular mode, which the factory
					// later replaces with the midpoint.
					values[i] = slot.Default;
					continue;
				}

				// Integer slots must parse as 32-bit integers. A failure passes on the
				// interpreter's own message and span, recast to Result<T>.
				if (slot.IsInteger)
				{
					var number = Interpret.Integer32(argument.Value);
					if (!number.Success) return number.WithValue<T>(default);
					values[i] = number.Value;
				}
				else
				{
					var number = Interpret.Number(argument.Value);
					if (!number.Success) return number.WithValue<T>(default);
					values[i] = number.Value;
				}
				// A conversion applies when the argument was written under one of its aliases. For
				// example, 'variance:9' becomes a deviation of 3 through Math.Sqrt, and a Gamma
				// 'scale:0.5' becomes a rate of 2 through Inverse. Conversions run before the
				// bound test, so the converted value is the one checked.
				foreach (var conversion in slot.Conversions)
				{
					if (argument.Matches(conversion.Item1))
						values[i] = conversion.Item2(values[i]);
				}

				// Test returns null for an acceptable value, otherwise a message. The error span
				// covers the fragments of this argument's value.
				string reason = slot.Test(values[i]);
				if (reason != null)
					return Result<T>.Fail(reason, text, argument.Value.Head.Start, argument.Value.Tail.Start);
			}
			// Checks that involve more than one slot, such as min differing from max, happen only
			// after every slot has been read and converted.
			return Build(signature, values, text);
		}

		/// <summary>
		/// Read "a to b" styles.
		/// </summary>
		static Result<T> FromInterval<T>(DistributionSignature<T>[] table, DistributionType uniform, Rhino.Geometry.Interval interval, string text)
		{
			// The caller chooses which entry an interval maps to: continuous or discrete uniform,
			// depending on the table.
			var signature = Find(table, uniform);
			// The interval ends are taken in the order written and not sorted, so '8 to 2' gives
			// min 8 and max 2.
			var values = new double[] { interval.T0, interval.T1 };
			for (int i = 0; i < values.Length; i++)
			{
				// Discrete uniform bounds must be whole and fit in Int32 before the factory casts
				// them. For example, '1.5 to 4' fails here.
				if (signature.Slots[i].IsInteger)
				{
					if (values[i] != Math.Round(values[i]))
						return Result<T>.Fail("Discrete uniform limits must be whole numbers.", text);
					if (values[i] < Int32.MinValue || values[i] > Int32.MaxValue)
						return Result<T>.Fail("Discrete uniform limits may not exceed extreme values of roughly 2 billion.", text);
				}
				// Unlike Parse, bound-test failures here carry no span, so the whole text is
				// reported.
				string reason = signature.Slots[i].Test(values[i]);
				if (reason != null)
					return Result<T>.Fail(reason, text);
			}
			// Interval input also goes through the entry's cross-check, so '3 to 3' fails for the
			// continuous uniform entry.
			return Build(signature, values, text);
		}

		/// <summary>
		/// Build and check a value from parsed arguments.
		/// </summary>
		static Result<T> Build<T>(DistributionSignature<T> signature, double[] values, string text)
		{
			// Check is optional; entries built without one, such as Normal, go straight to the
			// factory.
			string reason = signature.Check?.Invoke(values);
			if (reason != null)
				return Result<T>.Fail(reason, text);

			// Any exception thrown by the factory becomes a failed result carrying the exception's
			// message, so Parse never throws from construction.
			try
			{
				return Result<T>.Succeed(signature.Create(values), text);
			}
			catch (Exception exception)
			{
				return Result<T>.Fail(exception.Message, text);
			}
		}

		/// <summary>
		/// Supplies the omitted triangular mode: min 2 and max 8 give a mode of 5.
		/// </summary>
		static double Midpoint(double a, double b) => 0.5 * (a + b);

		/// <summary>
		/// Converts between scale and rate for the Gamma, Erlang and Gompertz entries: a scale of 4
		/// becomes a rate of 0.25.
		/// </summary>
		static double Inverse(double x) => 1.0 / x;

		/// <summary>
		/// Compares only the first two values, so every entry that uses it must put min and max in
		/// slots 0 and 1.
		/// </summary>
		static string Distinct(double[] v)
		{
			if (v[0] == v[1])
				return "'min' and 'max' may not be the same.";
			return null;
		}

		/// <summary>
		/// Min and Max carry no default here; entries that let the bounds be omitted attach one
		/// with Or, as Uniform does with 0 and 1.
		/// </summary>
		static readonly DistributionSlot Min = DistributionSlot.Number("min", "lower", "a", "from");
		static readonly DistributionSlot Max = DistributionSlot.Number("max", "upper", "b", "to");
		/// <summary>
		/// The mean defaults to 0, so 'Normal()' needs no arguments.
		/// </summary>
		static readonly DistributionSlot Mean = DistributionSlot.Number("mean", "μ", "µ", "mu", "location").Or(0.0);
		/// <summary>
		/// Deviation defaults to 1, must be positive, and also accepts a variance, which is
		/// square-rooted: 'var:4' gives 2.
		/// </summary>
		static readonly DistributionSlot Deviation = DistributionSlot.Number("deviation", "dev", "sd", "stdev", "σ", "sigma")
			.Or(1.0).Within(DistributionBound.Positive).Converts(Math.Sqrt, "variance", "var");
		/// <summary>
		/// Shared by Chi and ChiSquare, which both need a positive number of degrees of freedom.
		/// </summary>
		static readonly DistributionSlot Dof = DistributionSlot.Number("dof", "k", "df", "freedom").Within(DistributionBound.Positive);

		/// <summary>
		/// Continuous distribution examples and logic.
		/// </summary>
		public static readonly DistributionSignature<ContinuousDistribution>[] Continuous = new DistributionSignature<ContinuousDistribution>[]
		{
			new DistributionSignature<ContinuousDistribution>(DistributionType.Uniform, new string[] { "Uniform", "ContinuousUniform" },
				new DistributionSlot[] { Min.Or(0.0), Max.Or(1.0) }, (double[] v) => ContinuousDistribution.CreateUniform(v[0], v[1]),
				(ContinuousDistribution d) => new double[] { d.A, d.B }, Distinct),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Triangular, new string[] { "Triangular" },
				new DistributionSlot[] { Min, Max, DistributionSlot.Number("mode", "peak", "c").Or(double.NaN) },
				(double[] v) => ContinuousDistribution.CreateTriangular(v[0], double.IsNaN(v[2]) ? Midpoint(v[0], v[1]) : v[2], v[1]),
				(ContinuousDistribution d) => new double[] { d.A, d.C, d.B }, (double[] v) =>
				{
					// Equal bounds are rejected first, using the same message as the other bounded
					// entries.
					if (v[0] == v[1]) return Distinct(v);
					// A NaN mode means it was omitted and will become the midpoint, so there is
					// nothing to range-check.
					if (double.IsNaN(v[2])) return null;
					// The range test uses Math.Min and Math.Max, so reversed bounds still work:
					// min 8, max 2, mode 5 passes.
					if (v[2] < Math.Min(v[0], v[1]) || v[2] > Math.Max(v[0], v[1])) return "'mode' must lie between 'min' and 'max'.";
					return null;
				}),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Wigner, new string[] { "Wigner", "SemiCircle", "WignerSemicircle" },
				new DistributionSlot[] { Min.Or(0.0), Max.Or(1.0) }, (double[] v) => ContinuousDistribution.CreateWignerSemiCircle(v[0], v[1]),
				(ContinuousDistribution d) => new double[] { d.A, d.B }, Distinct),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Normal, new string[] { "Normal", "Gaussian", "Gauss" },
				new DistributionSlot[] { Mean, Deviation }, (double[] v) => ContinuousDistribution.CreateNormal(v[0], v[1]),
				(ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.FoldedNormal, new string[] { "FoldedNormal" },
				new DistributionSlot[] { Mean, Deviation }, (double[] v) => ContinuousDistribution.CreateFoldedNormal(v[0], v[1]),
				(ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.IrwinHall, new string[] { "IrwinHall", "UniformSum" },
				new DistributionSlot[] { DistributionSlot.Integer("n", "count", "terms").Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateIrwinHall((int)v[0]), (ContinuousDistribution d) => new double[] { d.K }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.LogNormal, new string[] { "LogNormal" },
				new DistributionSlot[] { DistributionSlot.Number("mu", "μ", "µ", "location").Or(0.0), DistributionSlot.Number("sigma", "σ").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateLogNormal(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Chi, new string[] { "Chi" },
				new DistributionSlot[] { Dof }, (double[] v) => ContinuousDistribution.CreateChi(v[0]), (ContinuousDistribution d) => new double[] { d.A }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.ChiSquare, new string[] { "ChiSquared", "ChiSquare", "Chi2" },
				new DistributionSlot[] { Dof }, (double[] v) => ContinuousDistribution.CreateChiSquare(v[0]), (ContinuousDistribution d) => new double[] { d.A }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Beta, new string[] { "Beta" },
				new DistributionSlot[] { DistributionSlot.Number("alpha", "a", "α").Within(DistributionBound.Positive), DistributionSlot.Number("beta", "b", "β").Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateBeta(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Gamma, new string[] { "Gamma" },
				new DistributionSlot[] { DistributionSlot.Number("shape", "k", "α", "alpha").Within(DistributionBound.Positive),
					DistributionSlot.Number("rate", "β", "beta").Within(DistributionBound.Positive).Converts(Inverse, "scale", "θ", "theta") },
				(double[] v) => ContinuousDistribution.CreateGamma(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.UPower, new string[] { "UPower" },
				new DistributionSlot[] { Min, Max, DistributionSlot.Integer("power", "pow", "k").Or(1.0).Within(DistributionBound.NonNegative) },
				(double[] v) => ContinuousDistribution.CreateUPower(Math.Min(v[0], v[1]), Math.Max(v[0], v[1]), (int)v[2]),
				(ContinuousDistribution d) => new double[] { d.A, d.B, d.K }, Distinct),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Cauchy, new string[] { "Cauchy", "Lorentz" },
				new DistributionSlot[] { DistributionSlot.Number("location", "x0", "median", "mode", "loc").Or(0.0), DistributionSlot.Number("scale", "γ", "gamma").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateCauchy(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Laplace, new string[] { "Laplace" },
				new DistributionSlot[] { DistributionSlot.Number("location", "μ", "µ", "mu", "mode", "loc").Or(0.0), DistributionSlot.Number("scale", "b").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateLaplace(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Pareto, new string[] { "Pareto" },
				new DistributionSlot[] { DistributionSlot.Number("shape", "α", "alpha").Within(DistributionBound.Positive), DistributionSlot.Number("scale", "xm", "min").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreatePareto(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Weibull, new string[] { "Weibull" },
				new DistributionSlot[] { DistributionSlot.Number("shape", "k").Within(DistributionBound.Positive), DistributionSlot.Number("scale", "λ", "lambda").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateWeibull(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Erlang, new string[] { "Erlang" },
				new DistributionSlot[] { DistributionSlot.Integer("shape", "k").Within(DistributionBound.Positive),
					DistributionSlot.Number("rate", "λ", "lambda").Or(1.0).Within(DistributionBound.Positive).Converts(Inverse, "scale") },
				(double[] v) => ContinuousDistribution.CreateErlang((int)v[0], v[1]), (ContinuousDistribution d) => new double[] { d.K, d.A }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Gompertz, new string[] { "Gompertz" },
				new DistributionSlot[] { DistributionSlot.Number("shape", "η", "eta").Within(DistributionBound.Positive),
					DistributionSlot.Number("scale", "b").Or(1.0).Within(DistributionBound.Positive).Converts(Inverse, "rate") },
				(double[] v) => ContinuousDistribution.CreateGompertz(v[0], v[1]), (ContinuousDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.Rayleigh, new string[] { "Rayleigh" },
				new DistributionSlot[] { DistributionSlot.Number("scale", "σ", "sigma").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateRayleigh(v[0]), (ContinuousDistribution d) => new double[] { d.A }),

			new DistributionSignature<ContinuousDistribution>(DistributionType.StudentT, new string[] { "StudentT", "Student" },
				new DistributionSlot[] { DistributionSlot.Number("dof", "ν", "nu", "df", "freedom").Within(DistributionBound.Positive),
					DistributionSlot.Number("location", "μ", "µ", "mu", "mode", "loc").Or(0.0), DistributionSlot.Number("scale", "σ", "sigma").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => ContinuousDistribution.CreateStudentT(v[1], v[2], v[0]),
				(ContinuousDistribution d) => new double[] { d.C, d.A, d.B }),
		};

		/// <summary>
		/// Shared by Bernoulli, Binomial and Geometric: it defaults to 0.5 and is bounded as a
		/// probability. Geometric adds its own check that p is above zero.
		/// </summary>
		static readonly DistributionSlot Chance = DistributionSlot.Number("p", "probability", "chance").Or(0.5).Within(DistributionBound.Probability);

		/// <summary>
		/// Discrete distribution examples and logic.
		/// </summary>
		public static readonly DistributionSignature<DiscreteDistribution>[] Discrete = new DistributionSignature<DiscreteDistribution>[]
		{
			new DistributionSignature<DiscreteDistribution>(DistributionType.UniformDiscreet, new string[] { "Uniform", "DiscreteUniform" },
				new DistributionSlot[] { DistributionSlot.Integer("min", "lower", "a", "from").Or(0.0), DistributionSlot.Integer("max", "upper", "b", "to").Or(1.0) },
				(double[] v) => DiscreteDistribution.CreateUniform((int)v[0], (int)v[1]),
				(DiscreteDistribution d) => new double[] { d.A, d.B }),

			new DistributionSignature<DiscreteDistribution>(DistributionType.Bernoulli, new string[] { "Bernoulli" },
				new DistributionSlot[] { Chance }, (double[] v) => DiscreteDistribution.CreateBernoulli(v[0]),
				(DiscreteDistribution d) => new double[] { d.A }),

			new DistributionSignature<DiscreteDistribution>(DistributionType.Binomial, new string[] { "Binomial" },
				new DistributionSlot[] { DistributionSlot.Integer("n", "trials", "count").Within(DistributionBound.NonNegative), Chance },
				(double[] v) => DiscreteDistribution.CreateBinomial(v[1], (int)v[0]), (DiscreteDistribution d) => new double[] { d.K, d.A }),

			new DistributionSignature<DiscreteDistribution>(DistributionType.Geometric, new string[] { "Geometric" },
				new DistributionSlot[] { Chance }, (double[] v) => DiscreteDistribution.CreateGeometric(v[0]), (DiscreteDistribution d) => new double[] { d.A },
				(double[] v) => v[0] > 0.0 ? null : "'p' must be larger than zero."),

			new DistributionSignature<DiscreteDistribution>(DistributionType.HyperGeometric, new string[] { "HyperGeometric" },
				new DistributionSlot[] { DistributionSlot.Integer("total", "population", "pop").Within(DistributionBound.NonNegative),
					DistributionSlot.Integer("hits", "successes", "success", "marked", "k").Within(DistributionBound.NonNegative),
					DistributionSlot.Integer("draws", "n", "samples").Within(DistributionBound.NonNegative) },
				(double[] v) => DiscreteDistribution.CreateHyperGeometric((int)v[0], (int)v[1], (int)v[2]),
				(DiscreteDistribution d) => new double[] { d.K, d.A, d.B }, (double[] v) =>
				{
					// A hypergeometric draw cannot have more marked items than the population:
					// total 10 with hits 12 fails here.
					if (v[1] > v[0]) return "'hits' may not exceed 'total'.";
					// Draws are bounded by the population in the same way. Hits and draws are not
					// compared with each other.
					if (v[2] > v[0]) return "'draws' may not exceed 'total'.";
					return null;
				}),

			new DistributionSignature<DiscreteDistribution>(DistributionType.Zipf, new string[] { "Zipf" },
				new DistributionSlot[] { DistributionSlot.Number("exponent", "s", "shape").Within(DistributionBound.Positive), DistributionSlot.Integer("n", "count", "elements").Within(DistributionBound.Positive) },
				(double[] v) => DiscreteDistribution.CreateZipf(v[0], (int)v[1]), (DiscreteDistribution d) => new double[] { d.A, d.K }),

			new DistributionSignature<DiscreteDistribution>(DistributionType.Poisson, new string[] { "Poisson" },
				new DistributionSlot[] { DistributionSlot.Number("lambda", "λ", "rate", "mean").Or(1.0).Within(DistributionBound.Positive) },
				(double[] v) => DiscreteDistribution.CreatePoisson(v[0]), (DiscreteDistribution d) => new double[] { d.A }),

			new DistributionSignature<DiscreteDistribution>(DistributionType.ConwayMaxwell, new string[] { "ConwayMaxwell", "COMPoisson", "ConwayMaxwellPoisson" },
				new DistributionSlot[] { DistributionSlot.Number("lambda", "λ").Within(DistributionBound.Positive),
					DistributionSlot.Number("nu", "ν").Or(1.0).Within(DistributionBound.NonNegative) },
				(double[] v) => DiscreteDistribution.CreateConwayMaxwell(v[0], v[1]), (DiscreteDistribution d) => new double[] { d.A, d.B },
				(double[] v) => {
					// The validator's result is compared with nu; any difference marks nu as too
					// small for this lambda.
					double low = DiscreteDistribution.ValidateConwayMaxwellNuParameter(v[0], v[1]);
					// The message reports the validator's value and lambda in the Precise format,
					// with up to 6 decimals.
					if (low != v[1]) return "'nu' must be at least " + Precise.Format(low) + " when 'lambda' is " + Precise.Format(v[0]) + ".";
					return null;
				}),
		};
	}
}
