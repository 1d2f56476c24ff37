/*
 * Fits a one-variable function of a chosen kind to 2D sample points and returns it as a Function.
 * The kinds are a polynomial up to degree eight, a Gaussian, a halving decay, a shifted logarithm,
 * or a sinusoid with a linear trend. Fit drops invalid samples and builds a Model. It then
 * repeatedly fits the active samples through Minimise and, when trimming is on, deactivates the
 * worst residuals through SelectDiscards. Minimise starts from the model's least-squares fit and
 * reweights it for the other metrics. Linear models solve through SolveLinear, while nonlinear
 * ones iterate through Refine; exceptions are logged and yield null.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Functions.Standard;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Grasshopper2.Types.Functions
{
	public static class FunctionFitter
	{
		/// <summary>
		/// Convenience overload with no trimming that discards the kept indices.
		/// </summary>
		public static Function? Fit(Point2d[] samples, FitKind kind, FitMetric metric)
			=> Fit(samples, kind, metric, FitTrimming.None, 0.0, out _);

		/// <summary>
		/// Returns null for null input, an unknown kind, too few distinct X values, a failed solve
		/// or non-finite parameters. The threshold means a percentage of valid samples for
		/// Percentage, an absolute residual for Deviation, a multiple of the RMS residual for
		/// Sigma, and a target normalised error for Target.
		/// </summary>
		public static Function? Fit(Point2d[] samples, FitKind kind, FitMetric metric, FitTrimming trimming, double threshold, out int[] indices)
		{
			// Assigned first so every early null return still leaves an empty array.
			indices = [];
			if (samples is null) return null;

			try
			{
				var x = new List<double>(samples.Length);
				var y = new List<double>(samples.Length);
				var source = new List<int>(samples.Length);
				for (int i = 0; i < samples.Length; i++)
				{
					// Invalid points are skipped; source maps each compacted position back to the
					// caller's index.
					if (!samples[i].IsValid) continue;
					x.Add(samples[i].X); y.Add(samples[i].Y); source.Add(i);
				}

				var sampleX = x.ToArray();
				var sampleY = y.ToArray();
				// Distinct X values both cap polynomial degree and gate the fit. For x = 0, 0, 1
				// there are two distinct values, so Quadratic drops to Linear (two parameters) and
				// passes, while Gaussian (three parameters) returns null. With no valid samples
				// every kind ends up null here or below.
				int distinct = CountDistinct(sampleX);
				var model = CreateModel(kind, sampleX, distinct);
				if (model is null) return null;
				if (distinct < model.ParameterCount) return null;

				// Flags index the compacted arrays, not the caller's array.
				var active = new bool[sampleX.Length];
				for (int i = 0; i < active.Length; i++) active[i] = true;
				int activeCount = sampleX.Length;
				double[]? parameters = null, modelX = null, modelY = null;

				// Each pass refits the active subset from scratch and then removes one batch; the
				// loop stops when trimming is None, nothing more is discarded, or 1000 passes have
				// run.
				for (int iteration = 0; iteration < 1000; iteration++)
				{
					modelX = Subset(sampleX, active, activeCount);
					modelY = Subset(sampleY, active, activeCount);
					parameters = Minimise(model, modelX, modelY, metric);
					// A failed solve fails the whole fit, even after earlier passes succeeded.
					if (parameters is null) return null;
					if (trimming == FitTrimming.None) break;

					var discard = SelectDiscards(model, parameters, sampleX, sampleY, active, activeCount, trimming, threshold, metric);
					if (discard.Count == 0) break;
					foreach (int index in discard) active[index] = false;
					activeCount -= discard.Count;
				}

				// Non-null here because the loop body runs at least once and returns on a null
				// result.
				foreach (double value in parameters!)
				{
					if (double.IsNaN(value) || double.IsInfinity(value)) return null;
				}

				// Caller indices of the surviving samples, in ascending order.
				var ids = new int[activeCount];
				int n = 0;
				for (int i = 0; i < active.Length; i++)
				{
					if (active[i]) ids[n++] = source[i];
				}

				indices = ids;
				// modelX and modelY are the subset the final parameters were fitted to, which the
				// polynomial model uses to validate its conversion.
				return model.ToFunction(parameters, modelX!, modelY!);
			}
			catch (Exception ex) { Logger.Add(ex, "FunctionFitter.Fit()"); return null; }
		}

		/// <summary>
		/// Copies the flagged values in order; activeCount must equal the number of true flags for
		/// the result to be filled exactly.
		/// </summary>
		static double[] Subset(double[] values, bool[] active, int activeCount)
		{
			var result = new double[activeCount];
			int n = 0;
			for (int i = 0; i < values.Length; i++)
			{
				if (active[i]) result[n++] = values[i];
			}
			return result;
		}

		/// <summary>
		/// Returns compacted indices to deactivate next. Absolute residuals are ranked worst first,
		/// with NaN treated as infinite. A total removal count is chosen from the trimming mode and
		/// then limited by a per-pass batch size and guards that keep the system solvable.
		/// </summary>
		static List<int> SelectDiscards(Model model, double[] parameters, double[] x, double[] y,
			bool[] active, int activeCount, FitTrimming trimming, double threshold, FitMetric metric)
		{
			var result = new List<int>();
			var residual = new List<KeyValuePair<int, double>>(activeCount);
			foreach (int index in ActiveIndices(active))
			{
				double error = model.Y(parameters, x[index]) - y[index];
				residual.Add(new KeyValuePair<int, double>(index, double.IsNaN(error) ? double.PositiveInfinity : Math.Abs(error)));
			}

			// Percentage counts against all valid samples minus those already removed. With 200
			// samples, 10% and 5 already gone, the result is floor(20) - 5 = 15. Target asks for
			// every active sample whenever the error exceeds the threshold, and the cap and guards
			// below shrink that.
			int discardCount = trimming switch
			{
				FitTrimming.Percentage => (int)Math.Floor(Maths.Clip(threshold, 0, 100) / 100.0 * x.Length) - (x.Length - activeCount),
				FitTrimming.Deviation or FitTrimming.Sigma => CountDeviation(),
				FitTrimming.Target => NormalisedError(model, parameters, x, active, y, metric) > threshold ? activeCount : 0,
				_ => 0
			};
			if (discardCount <= 0) return result;

			residual.Sort((a, b) => b.Value.CompareTo(a.Value));
			// At most 2% of active samples, and at least one, are removed per pass so residuals
			// are re-ranked after each refit. With 120 active and 15 wanted, min(15, max(1, 2))
			// gives 2.
			int perStep = Math.Min(discardCount, Math.Max(1, activeCount / 50));
			// Counts active samples per exact X value so the loop can tell when removing a sample
			// would erase an X position.
			var uniqueCounts = new Dictionary<double, int>();
			foreach (int index in ActiveIndices(active))
			{
				uniqueCounts.TryGetValue(x[index], out int count);
				uniqueCounts[x[index]] = count + 1;
			}

			int distinct = uniqueCounts.Count;
			int remainingActive = activeCount;
			foreach (var item in residual)
			{
				if (result.Count == perStep) break;
				// Never leaves fewer active samples than the model has parameters.
				if (remainingActive == model.ParameterCount) break;
				int index = item.Key;
				// When the distinct X count already equals the parameter count, the last sample at
				// an X is kept and the next worst residual is tried instead. Removing it would
				// leave fewer distinct X values than unknowns.
				if (uniqueCounts[x[index]] == 1 && distinct == model.ParameterCount) continue;
				result.Add(index);
				remainingActive--;
				// When an X value's count reaches zero it no longer counts as distinct for later
				// candidates.
				if (--uniqueCounts[x[index]] == 0) distinct--;
			}
			return result;

			// Counts residuals strictly above the cutoff, with negative thresholds treated as
			// zero. Sigma scales the threshold by the RMS of active residuals. For residuals 1, 1,
			// 1, 3 the RMS is √3 ≈ 1.73, so sigma 1.5 gives a cutoff near 2.6 and one sample
			// counts.
			int CountDeviation()
			{
				double cutoff = Math.Max(threshold, 0);
				if (trimming == FitTrimming.Sigma)
				{
					double sum = 0;
					foreach (var item in residual) sum += item.Value * item.Value;
					cutoff *= Math.Sqrt(sum / residual.Count);
				}
				int result = 0;
				foreach (var item in residual)
				{
					if (item.Value > cutoff) result++;
				}
				return result;
			}
		}

		/// <summary>
		/// Lazily yields the compacted indices whose flag is set, in ascending order.
		/// </summary>
		static IEnumerable<int> ActiveIndices(bool[] active)
		{
			for (int i = 0; i < active.Length; i++)
			{
				if (active[i]) yield return i;
			}
		}

		/// <summary>
		/// Gives the RMS error for LeastSquares, the mean absolute error for LeastDeviations and
		/// the largest absolute error for Minimax. Any NaN residual returns infinity, and no active
		/// samples returns zero.
		/// </summary>
		static double NormalisedError(Model model, double[] parameters, double[] x, bool[] active, double[] y, FitMetric metric)
		{
			double sum = 0;
			int count = 0;
			foreach (int index in ActiveIndices(active))
			{
				double error = model.Y(parameters, x[index]) - y[index];
				if (double.IsNaN(error)) return double.PositiveInfinity;
				count++;
				switch (metric)
				{
					case FitMetric.LeastSquares: sum += error * error; break;
					case FitMetric.LeastDeviations: sum += Math.Abs(error); break;
					case FitMetric.Minimax: sum = Math.Max(sum, Math.Abs(error)); break;
				}
			}
			if (count == 0) return 0;
			return metric == FitMetric.LeastSquares ? Math.Sqrt(sum / count) : metric == FitMetric.LeastDeviations ? sum / count : sum;
		}

		/// <summary>
		/// Model constructors take the valid X values to fix normalisation constants such as
		/// centre, scale, minimum or span. These stay unchanged while trimming removes samples
		/// later.
		/// </summary>
		static Model? CreateModel(FitKind kind, double[] x, int distinct) => kind switch
		{
			FitKind.Linear => CreatePolynomialModel(1, x, distinct),
			FitKind.Quadratic => CreatePolynomialModel(2, x, distinct),
			FitKind.Cubic => CreatePolynomialModel(3, x, distinct),
			FitKind.Quartic => CreatePolynomialModel(4, x, distinct),
			FitKind.Quintic => CreatePolynomialModel(5, x, distinct),
			FitKind.Sextic => CreatePolynomialModel(6, x, distinct),
			FitKind.Septic => CreatePolynomialModel(7, x, distinct),
			FitKind.Octic => CreatePolynomialModel(8, x, distinct),
			FitKind.Gaussian => new GaussianModel(),
			FitKind.Decay => new DecayModel(x),
			FitKind.Logarithm => new LogarithmModel(x),
			FitKind.Sinusoid => new SinusoidModel(x),
			_ => null
		};

		/// <summary>
		/// Degree is capped at distinct - 1, so Octic over four distinct X values becomes a cubic.
		/// </summary>
		static Model? CreatePolynomialModel(int degree, double[] x, int distinct)
			=> distinct == 0 ? null : new PolynomialModel(Math.Min(degree, distinct - 1), x);

		/// <summary>
		/// Counts strict increases in a sorted copy, so equal X values count once.
		/// </summary>
		static int CountDistinct(double[] x)
		{
			if (x.Length == 0) return 0;
			var sorted = (double[])x.Clone();
			Array.Sort(sorted);
			int result = 1;
			for (int i = 1; i < sorted.Length; i++)
			{
				if (sorted[i] > sorted[i - 1]) result++;
			}
			return result;
		}

		/// <summary>
		/// LeastSquares returns the initial fit directly. Other metrics use iterative reweighting:
		/// LeastDeviations sets each weight to 1/|residual|, while Minimax multiplies each weight
		/// by |residual| every round so the largest errors gain weight cumulatively. The best
		/// parameters by MetricError are returned, which may be the initial fit.
		/// </summary>
		static double[]? Minimise(Model model, double[] x, double[] y, FitMetric metric)
		{
			double[]? fit = model.InitialFit(x, y);
			if (fit is null) return null;
			if (metric == FitMetric.LeastSquares) return fit;

			// Keeps weights finite when a residual is exactly zero, scaled to the data. A largest
			// |y| of 1000 gives a floor of about 1.001e-6.
			double floor = 1e-9 * (1 + MaximumAbsolute(y));
			var weights = new double[x.Length];
			for (int i = 0; i < weights.Length; i++) weights[i] = 1.0;

			double[] best = fit;
			double bestError = MetricError(model, fit, x, y, metric);
			int iterations = metric == FitMetric.LeastDeviations ? 30 : 60;
			int stalled = 0;
			for (int iteration = 0; iteration < iterations; iteration++)
			{
				double maxWeight = 0;
				for (int i = 0; i < weights.Length; i++)
				{
					double residual = model.Y(fit, x[i]) - y[i];
					// A NaN residual is treated as zero, so it takes the floored value.
					if (double.IsNaN(residual)) residual = 0;
					if (metric == FitMetric.LeastDeviations)
						weights[i] = 1.0 / Math.Max(Math.Abs(residual), floor);
					else
						weights[i] *= Math.Max(Math.Abs(residual), floor);
					maxWeight = Math.Max(maxWeight, weights[i]);
				}
				// All-zero weights end the loop, since normalising would divide by zero.
				if (maxWeight <= 0) break;
				// Dividing by the largest weight keeps every weight in (0, 1].
				for (int i = 0; i < weights.Length; i++) weights[i] /= maxWeight;

				// The previous parameters are passed as a seed; nonlinear models refine from them
				// and the polynomial model ignores them.
				var candidate = model.WeightedFit(x, y, weights, fit);
				if (candidate is null) break;
				fit = candidate;
				double error = MetricError(model, fit, x, y, metric);
				if (error < bestError)
				{
					best = fit;
					bestError = error;
					stalled = 0;
				}
				else if (++stalled > 12)
				{
					break;
				}
			}
			return best;
		}

		/// <summary>
		/// Raw sum of squares, sum of absolute values or maximum absolute residual. NaN gives
		/// infinity, so such parameters never become best.
		/// </summary>
		static double MetricError(Model model, double[] parameters, double[] x, double[] y, FitMetric metric)
		{
			double result = 0;
			for (int i = 0; i < x.Length; i++)
			{
				double residual = model.Y(parameters, x[i]) - y[i];
				if (double.IsNaN(residual)) return double.PositiveInfinity;
				switch (metric)
				{
					case FitMetric.LeastSquares: result += residual * residual; break;
					case FitMetric.LeastDeviations: result += Math.Abs(residual); break;
					case FitMetric.Minimax: result = Math.Max(result, Math.Abs(residual)); break;
				}
			}
			return result;
		}

		static double MaximumAbsolute(double[] values)
		{
			double result = 0;
			foreach (double value in values) result = Math.Max(result, Math.Abs(value));
			return result;
		}

		/// <summary>
		/// Least-squares solution for one unknown per column, each column holding one entry per
		/// row. Rows are scaled by the square root of their weight, so the weighted sum of squared
		/// residuals is minimised. Any exception or non-finite component yields null.
		/// </summary>
		static double[]? SolveLinear(double[][] columns, double[] rhs, double[]? weights)
		{
			int rows = rhs.Length, n = columns.Length;
			Matrix<double> system = Matrix<double>.Build.Dense(rows, n);
			Vector<double> right = Vector<double>.Build.Dense(rows);
			for (int r = 0; r < rows; r++)
			{
				double w = weights is null ? 1.0 : Math.Sqrt(weights[r]);
				for (int c = 0; c < n; c++) system[r, c] = w * columns[c][r];
				right[r] = w * rhs[r];
			}

			try
			{
				Vector<double> solution = system.QR(QRMethod.Thin).Solve(right);
				var result = new double[n];
				for (int i = 0; i < n; i++)
				{
					if (double.IsNaN(solution[i]) || double.IsInfinity(solution[i])) return null;
					result[i] = solution[i];
				}
				return result;
			}
			catch { return null; }
		}

		/// <summary>
		/// Levenberg–Marquardt minimisation of WeightedSquares starting from seed, for at most the
		/// given number of outer steps. Each step builds a central-difference Jacobian and the
		/// weighted normal equations, then tries up to eight damped solves. Returns seed unchanged
		/// when its error is already infinite, otherwise the best parameters found.
		/// </summary>
		static double[] Refine(Model model, double[] x, double[] y, double[]? weights, double[] seed, int iterations)
		{
			int points = x.Length, count = seed.Length;
			double[] current = (double[])seed.Clone();
			double currentError = WeightedSquares(model, current, x, y, weights);
			if (double.IsInfinity(currentError)) return seed;

			double[] best = (double[])current.Clone();
			double bestError = currentError, damping = 1e-3;
			var jacobian = new double[points, count];
			var residual = new double[points];
			for (int iteration = 0; iteration < iterations; iteration++)
			{
				for (int i = 0; i < points; i++)
				{
					double value = model.Y(current, x[i]);
					// A NaN model value gives a zero residual, so that point does not pull the
					// step.
					residual[i] = double.IsNaN(value) ? 0 : y[i] - value;
				}

				for (int p = 0; p < count; p++)
				{
					// Step size is relative to the parameter: 1000 gives h ≈ 1.001e-3, and 0 gives
					// 1e-6. The parameter is restored before the next one is perturbed.
					double h = 1e-6 * (1 + Math.Abs(current[p]));
					double save = current[p];
					current[p] = save + h;
					double[] plus = Evaluate(model, current, x);
					current[p] = save - h;
					double[] minus = Evaluate(model, current, x);
					current[p] = save;
					for (int i = 0; i < points; i++) jacobian[i, p] = (plus[i] - minus[i]) / (2.0 * h);
				}

				var normal = Matrix<double>.Build.Dense(count, count);
				var right = Vector<double>.Build.Dense(count);
				for (int i = 0; i < points; i++)
				{
					double w = weights is null ? 1 : weights[i];
					for (int p = 0; p < count; p++)
					{
						right[p] += w * jacobian[i, p] * residual[i];
						// Only the upper triangle is accumulated; the next loop mirrors it.
						for (int q = p; q < count; q++) normal[p, q] += w * jacobian[i, p] * jacobian[i, q];
					}
				}
				for (int p = 0; p < count; p++) for (int q = 0; q < p; q++) normal[p, q] = normal[q, p];

				bool accepted = false;
				for (int attempt = 0; attempt < 8; attempt++)
				{
					Matrix<double> trial = normal.Clone();
					// Damping scales each diagonal entry, floored at 1e-12, so a parameter with no
					// sensitivity is still regularised.
					for (int p = 0; p < count; p++) trial[p, p] += damping * Math.Max(normal[p, p], 1e-12);
					Vector<double> step;
					try { step = trial.Solve(right); }
					catch { damping *= 4; continue; }

					var candidate = new double[count];
					bool valid = true;
					for (int p = 0; p < count; p++)
					{
						candidate[p] = current[p] + step[p];
						valid &= !double.IsNaN(candidate[p]) && !double.IsInfinity(candidate[p]);
					}
					double candidateError = valid ? WeightedSquares(model, candidate, x, y, weights) : double.PositiveInfinity;
					// Only a strict decrease is accepted; damping then shrinks by three (floor
					// 1e-12), while each rejection or failed solve multiplies it by four.
					if (candidateError < currentError)
					{
						current = candidate; currentError = candidateError;
						damping = Math.Max(damping / 3.0, 1e-12);
						accepted = true;
						break;
					}
					damping *= 4.0;
				}
				// Eight rejected attempts mean no downhill step was found, so refinement ends.
				if (!accepted) break;
				if (currentError < bestError)
				{
					// An improvement smaller than a relative 1e-12 is recorded and treated as
					// convergence.
					if (currentError > bestError * 0.999999999999)
					{
						best = (double[])current.Clone(); bestError = currentError;
						break;
					}
					best = (double[])current.Clone(); bestError = currentError;
				}
			}
			return best;
		}

		/// <summary>
		/// Model values with NaN replaced by zero, used only for the Jacobian differences.
		/// </summary>
		static double[] Evaluate(Model model, double[] parameters, double[] x)
		{
			var result = new double[x.Length];
			for (int i = 0; i < x.Length; i++)
			{
				double y = model.Y(parameters, x[i]);
				result[i] = double.IsNaN(y) ? 0 : y;
			}
			return result;
		}

		/// <summary>
		/// Sum of weight times squared residual, with missing weights counting as 1. Any non-finite
		/// model value makes the total infinite.
		/// </summary>
		static double WeightedSquares(Model model, double[] parameters, double[] x, double[] y, double[]? weights)
		{
			double result = 0;
			for (int i = 0; i < x.Length; i++)
			{
				double value = model.Y(parameters, x[i]);
				if (double.IsNaN(value) || double.IsInfinity(value)) return double.PositiveInfinity;
				double residual = value - y[i];
				double w = weights is null ? 1 : weights[i];
				result += w * residual * residual;
			}
			return result;
		}

		/// <summary>
		/// InitialFit starts from the data alone, and WeightedFit refits from weights and a seed of
		/// earlier parameters. Y may return NaN where the model is undefined, which callers treat
		/// as a failed point.
		/// </summary>
		abstract class Model
		{
			public abstract int ParameterCount { get; }
			public abstract double[]? InitialFit(double[] x, double[] y);
			public abstract double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed);
			public abstract double Y(double[] parameters, double x);
			public abstract Function ToFunction(double[] parameters, double[] x, double[] y);
		}

		/// <summary>
		/// Fits in t = (x - centre) / scale, which maps the sample range onto [-1, 1]. For x in
		/// [10, 30], centre is 20, scale is 10 and x = 25 gives t = 0.5. A single X value gives
		/// scale 0, which is replaced by 1.
		/// </summary>
		sealed class PolynomialModel : Model
		{
			readonly int _degree;
			readonly double _centre, _scale;
			public PolynomialModel(int degree, double[] x)
			{
				_degree = degree;
				double min = double.MaxValue, max = double.MinValue;
				foreach (double value in x) { min = Math.Min(min, value); max = Math.Max(max, value); }
				_centre = x.Length == 0 ? 0 : 0.5 * (min + max);
				_scale = x.Length == 0 ? 1 : 0.5 * (max - min);
				if (_scale <= 0) _scale = 1;
			}
			public override int ParameterCount => _degree + 1;
			public override double[]? InitialFit(double[] x, double[] y) => WeightedFit(x, y, null, null);
			public override double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed)
			{
				// Column p holds t^p, so parameters[p] is the coefficient of t^p.
				var columns = new double[_degree + 1][];
				for (int p = 0; p <= _degree; p++) columns[p] = new double[x.Length];
				for (int i = 0; i < x.Length; i++)
				{
					double term = (x[i] - _centre) / _scale;
					double power = 1;
					for (int p = 0; p <= _degree; p++) { columns[p][i] = power; power *= term; }
				}
				return SolveLinear(columns, y, weights);
			}
			public override double Y(double[] parameters, double x)
			{
				double term = (x - _centre) / _scale;
				double result = 0;
				// Horner evaluation in t.
				for (int p = _degree; p >= 0; p--) result = result * term + parameters[p];
				return result;
			}
			public override Function ToFunction(double[] parameters, double[] x, double[] y)
			{
				// Expands the sum of parameters[n]·t^n with t = scale·x + offset into plain powers
				// of x. Convolving with [offset, scale] each round turns factors into the x
				// coefficients of the next power of t. For degree 1 with [a, b], native becomes [a
				// + b·offset, b·scale].
				double scale = 1.0 / _scale, offset = -_centre / _scale;
				var native = new double[_degree + 1];
				var factors = new[] { 1.0 };
				for (int n = 0; n <= _degree; n++)
				{
					for (int i = 0; i < factors.Length; i++) native[i] += parameters[n] * factors[i];
					factors = PolynomialFunction.Convolve(factors, [offset, scale]);
				}

				var result = PolynomialFunction.FromFactors(native);
				// Despite their names, these hold maximum absolute errors. The expanded polynomial
				// is kept when its error stays within four times the normalised model's error plus
				// 1e-9(1 + largest |y|). Otherwise a chain of the normalised polynomial and the
				// linear map is returned.
				double shiftedRms = 0, validationRms = 0, scaleRms = 0;
				for (int i = 0; i < x.Length; i++)
				{
					shiftedRms = Math.Max(shiftedRms, Math.Abs(Y(parameters, x[i]) - y[i]));
					scaleRms = Math.Max(scaleRms, Math.Abs(y[i]));
					double candidate = result.Y(x[i]);
					if (double.IsNaN(candidate) || double.IsInfinity(candidate)) validationRms = double.PositiveInfinity;
					else validationRms = Math.Max(validationRms, Math.Abs(candidate - y[i]));
				}
				if (validationRms <= 4 * shiftedRms + 1e-9 * (1 + scaleRms)) return result;
				var inner = PolynomialFunction.FromFactors(parameters);
				var outer = new LinearFunction(scale, offset);
				return new ChainFunction(inner, outer);
			}
		}

		/// <summary>
		/// Parameters are centre, width (sign ignored) and amplitude. The seed amplitude carries
		/// the same constant factor that Y divides out, so the seeded peak equals the
		/// largest-magnitude y.
		/// </summary>
		sealed class GaussianModel : Model
		{
			public override int ParameterCount => 3;
			public override double[]? InitialFit(double[] x, double[] y)
			{
				double sign = 1, magnitude = 0;
				// The sign of the largest-magnitude y lets troughs fit as well as peaks.
				foreach (double value in y) if (Math.Abs(value) > magnitude) { magnitude = Math.Abs(value); sign = value < 0 ? -1 : 1; }
				double min = double.MaxValue, max = double.MinValue;
				foreach (double value in x) { min = Math.Min(min, value); max = Math.Max(max, value); }
				double span = Math.Max(max - min, 1e-12), weight = 0, centre = 0;
				// Centre and variance are moments of y on the peak's side, clipped at zero.
				// Without positive weight, the seed uses the middle of the range and a quarter of
				// the span.
				for (int i = 0; i < x.Length; i++) { double w = Math.Max(sign * y[i], 0); weight += w; centre += w * x[i]; }
				double scale;
				if (weight > 0)
				{
					centre /= weight;
					double variance = 0;
					for (int i = 0; i < x.Length; i++) { double d = x[i] - centre; variance += Math.Max(sign * y[i], 0) * d * d; }
					variance /= weight;
					// Width is floored at 0.1% of the X span.
					scale = Math.Max(Math.Sqrt(variance), 1e-3 * span);
				}
				else { centre = 0.5 * (min + max); scale = 0.25 * span; }
				double amplitude = sign * magnitude * scale * 2.5066282746310007;
				var seed = new[] { centre, scale, amplitude };
				return Refine(this, x, y, null, seed, 80);
			}
			public override double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed)
				=> Refine(this, x, y, weights, seed!, 25);
			public override double Y(double[] parameters, double x)
			{
				// The sign of the width is ignored; a width near zero makes Y undefined.
				double scale = Math.Abs(parameters[1]);
				if (scale < 1e-300) return double.NaN;
				double z = (x - parameters[0]) / scale;
				return parameters[2] * Math.Exp(-0.5 * z * z) / (scale * 2.5066282746310007);
			}
			public override Function ToFunction(double[] parameters, double[] x, double[] y)
				=> new GaussianFunction(parameters[0], Math.Abs(parameters[1]), parameters[2]);
		}

		/// <summary>
		/// Parameters are amplitude and half-life measured from x0, the smallest valid X. Y =
		/// A·2^(-(x - x0)/h), and Y stays A at or left of x0. With A = 8 and h = 2, x0 + 4 gives 2.
		/// </summary>
		sealed class DecayModel : Model
		{
			readonly double _x0;
			public DecayModel(double[] x)
			{
				_x0 = double.MaxValue;
				foreach (double value in x) _x0 = Math.Min(_x0, value);
				if (x.Length == 0) _x0 = 0;
			}
			public override int ParameterCount => 2;
			public override double[]? InitialFit(double[] x, double[] y)
			{
				double maxX = double.MinValue, amplitude = 0, nearest = double.MaxValue, mean = 0;
				// The amplitude seed is the y of the first sample with the smallest X, falling
				// back to the mean y when that is zero.
				for (int i = 0; i < x.Length; i++) { maxX = Math.Max(maxX, x[i]); mean += y[i] / x.Length; if (x[i] - _x0 < nearest) { nearest = x[i] - _x0; amplitude = y[i]; } }
				if (Math.Abs(amplitude) < 1e-300) amplitude = mean;
				double half = Math.Max(maxX - _x0, 1e-12);
				double sign = amplitude < 0 ? -1 : 1;
				var samples = new List<double>(x.Length);
				var logs = new List<double>(x.Length);
				// Regresses log|y| on x for samples matching the amplitude's sign, where slope s
				// gives h = -ln 2 / s. Halving every 3 units gives s = -ln 2 / 3 and h = 3.
				// Otherwise h stays the X span.
				for (int i = 0; i < x.Length; i++) if (sign * y[i] > 0) { samples.Add(x[i]); logs.Add(Math.Log(sign * y[i])); }
				if (samples.Count >= 2)
				{
					double slope = RegressionSlope(samples, logs);
					if (Math.Abs(slope) > 1e-12) half = -Math.Log(2.0) / slope;
				}
				var seed = new[] { amplitude, half };
				return Refine(this, x, y, null, seed, 80);
			}
			public override double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed)
				=> Refine(this, x, y, weights, seed!, 25);
			/// <summary>
			/// Ordinary least-squares slope, or zero when all X values are equal.
			/// </summary>
			static double RegressionSlope(List<double> x, List<double> y)
			{
				double mx = 0, my = 0;
				for (int i = 0; i < x.Count; i++) { mx += x[i] / x.Count; my += y[i] / y.Count; }
				double xy = 0, xx = 0;
				for (int i = 0; i < x.Count; i++) { xy += (x[i] - mx) * (y[i] - my); xx += (x[i] - mx) * (x[i] - mx); }
				return xx <= 0 ? 0 : xy / xx;
			}
			public override double Y(double[] parameters, double x)
			{
				if (x <= _x0) return parameters[0];
				if (Math.Abs(parameters[1]) < 1e-300) return double.NaN;
				return parameters[0] * Math.Pow(2.0, -(x - _x0) / parameters[1]);
			}
			public override Function ToFunction(double[] parameters, double[] x, double[] y)
				=> new DecayFunction(_x0, parameters[0], parameters[1]);
		}

		/// <summary>
		/// Y = b·ln(x - offset) + c with offset = xMin - exp(parameters[0]). The offset therefore
		/// always lies below the smallest fitted X, which keeps the logarithm defined there.
		/// </summary>
		sealed class LogarithmModel : Model
		{
			readonly double _xMin, _span;
			public LogarithmModel(double[] x)
			{
				double min = double.MaxValue, max = double.MinValue;
				foreach (double value in x) { min = Math.Min(min, value); max = Math.Max(max, value); }
				_xMin = x.Length == 0 ? 0 : min;
				_span = x.Length == 0 ? 1 : Math.Max(max - min, 1e-12);
			}
			public override int ParameterCount => 3;
			public override double[]? InitialFit(double[] x, double[] y)
			{
				double[]? best = null;
				double bestError = double.PositiveInfinity;
				// Tries gaps of 1%, 10% and 100% of the X span, solving b and c linearly for each
				// and refining all three. Keeps the lowest squared error and returns null only if
				// every linear solve fails.
				foreach (double factor in new[] { 0.01, 0.1, 1.0 })
				{
					double logOffset = Math.Log(factor * _span);
					double offset = _xMin - Math.Exp(logOffset);
					var columns = new double[2][];
					columns[0] = new double[x.Length];
					columns[1] = new double[x.Length];
					for (int i = 0; i < x.Length; i++) { columns[0][i] = Math.Log(x[i] - offset); columns[1][i] = 1; }
					var l = SolveLinear(columns, y, null);
					if (l is null) continue;
					var seed = new[] { logOffset, l[0], l[1] };
					var candidate = Refine(this, x, y, null, seed, 80);
					double error = WeightedSquares(this, candidate, x, y, null);
					if (error < bestError) { best = candidate; bestError = error; }
				}
				return best;
			}
			public override double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed)
				=> Refine(this, x, y, weights, seed!, 25);
			public override double Y(double[] parameters, double x)
			{
				double offset = _xMin - Math.Exp(parameters[0]);
				double shifted = x - offset;
				if (shifted <= 0) return double.NaN;
				return parameters[1] * Math.Log(shifted) + parameters[2];
			}
			/// <summary>
			/// b·ln(s) equals log base e^(1/b) of s, and source0 is the X where b·ln(x - offset) +
			/// c reaches zero. b is clamped to magnitude 1/300 or more and the exponent to ±300,
			/// which keeps both exponentials finite.
			/// </summary>
			public override Function ToFunction(double[] parameters, double[] x, double[] y)
			{
				double offset = _xMin - Math.Exp(parameters[0]);
				double b = parameters[1], c = parameters[2];
				if (Math.Abs(b) < 1.0 / 300.0) b = b < 0 ? -1.0 / 300.0 : 1.0 / 300.0;
				double Base = Math.Exp(1.0 / b);
				double power = Maths.Clip(-c / b, -300, 300);
				double source0 = offset + Math.Exp(power);
				return new LogarithmFunction(Base, offset, source0);
			}
		}

		/// <summary>
		/// Y = a·sin(fx) + b·cos(fx) + d·x + e, with _gap as the mean sample spacing over the X
		/// span.
		/// </summary>
		sealed class SinusoidModel : Model
		{
			readonly double _span, _gap;
			public SinusoidModel(double[] x)
			{
				double min = double.MaxValue, max = double.MinValue;
				foreach (double value in x) { min = Math.Min(min, value); max = Math.Max(max, value); }
				_span = x.Length == 0 ? 1 : Math.Max(max - min, 1e-12);
				_gap = x.Length < 2 ? _span : _span / (x.Length - 1);
			}
			public override int ParameterCount => 5;
			/// <summary>
			/// Scans steps + 1 evenly spaced frequencies from π/span to π/gap, solving a, b, d and
			/// e linearly for each. The best seed is then refined. For X from 0 to 10 with 11
			/// samples, this scans 0.314 to 3.14 with steps = 64.
			/// </summary>
			public override double[]? InitialFit(double[] x, double[] y)
			{
				double lowFrequency = 1.0 * Math.PI / _span;
				double highFrequency = Math.PI / _gap;
				int steps = Maths.Clip(2 * x.Length, 64, 2048);
				double[]? bestSeed = null;
				double bestError = double.PositiveInfinity;
				var columns = new double[4][];
				for (int p = 0; p < 4; p++) columns[p] = new double[x.Length];
				for (int step = 0; step <= steps; step++)
				{
					double frequency = lowFrequency + (highFrequency - lowFrequency) * step / steps;
					for (int i = 0; i < x.Length; i++)
					{
						columns[0][i] = Math.Sin(frequency * x[i]);
						columns[1][i] = Math.Cos(frequency * x[i]);
						columns[2][i] = x[i];
						columns[3][i] = 1;
					}
					var linear = SolveLinear(columns, y, null);
					if (linear is null) continue;
					var seed = new[] { linear[0], linear[1], frequency, linear[2], linear[3] };
					double error = WeightedSquares(this, seed, x, y, null);
					if (error < bestError) { bestSeed = seed; bestError = error; }
				}
				return bestSeed is null ? null : Refine(this, x, y, null, bestSeed, 80);
			}
			public override double[]? WeightedFit(double[] x, double[] y, double[]? weights, double[]? seed)
				=> Refine(this, x, y, weights, seed!, 25);
			public override double Y(double[] parameters, double x)
			{
				double argument = parameters[2] * x;
				return parameters[0] * Math.Sin(argument) + parameters[1] * Math.Cos(argument) + parameters[3] * x + parameters[4];
			}
			public override Function ToFunction(double[] parameters, double[] x, double[] y)
			{
				double a = parameters[0], b = parameters[1], frequency = parameters[2];
				// Negating both frequency and a leaves Y unchanged, since sine is odd and cosine
				// even, so the frequency passed on is never negative.
				if (frequency < 0) { frequency = -frequency; a = -a; }
				// Amplitude and phase restate the sine and cosine pair; the trend and offset pass
				// through unchanged.
				double amplitude = Math.Sqrt(a * a + b * b);
				double phase = Math.Atan2(-b, a);
				return new SineFunction(amplitude, frequency, phase, parameters[3], parameters[4]);
			}
		}
	}
}
