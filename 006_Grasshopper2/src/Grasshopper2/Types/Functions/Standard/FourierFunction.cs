/*
 * Interpolates a row of equally spaced samples with a sum of cosines taken from a discrete Fourier
 * transform. FourierFrequency is one immutable cosine term that evaluates its value and its
 * derivative. The FourierFunction constructor runs a forward FFT and keeps the non-constant bins
 * as terms. It then fits a vertical scale and offset so that the lowest and highest samples are
 * reproduced, and maps world x onto sample indices using the anchor and spacing. Y and
 * DerivativeAt share this mapping, and FourierDerivative wraps DerivativeAt. FourierFunctionUi
 * shows one grip per sample: the end grips move freely, and the inner grips move vertically and
 * are re-spaced evenly whenever the arguments change.
 */
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using MathNet.Numerics.IntegralTransforms;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;

namespace Grasshopper2.Types.Functions.Standard
{
    /// <summary>
    /// One term, Amplitude·cos(Normalised·x + Phase). The sample index is the unit of x.
    /// </summary>
    public sealed class FourierFrequency : IStorable
    {
        public FourierFrequency(double frequency, double amplitude, double phase)
        {
            Frequency = frequency;
            // Converts cycles per sample into an angular rate with Maths.Tau. The rate is kept so
            // each evaluation saves a multiplication.
            Normalised = frequency * Maths.Tau;

            Amplitude = amplitude;
            Phase = phase;

            // Terms whose amplitude is below 1e-32 contribute nothing and are left out of the
            // notation.
            IsZero = Math.Abs(amplitude) < 1e-32;
        }

        public FourierFrequency(IReader reader)
        {
            Frequency = reader.Number64("f");
            Normalised = reader.Number64("n");
            Amplitude = reader.Number64("a");
            Phase = reader.Number64("p");
            // IsZero is read back as stored rather than recomputed from the amplitude.
            IsZero = reader.Boolean("z");
        }

        public void Store(IWriter writer)
        {
            writer.Number64("f", Frequency);
            writer.Number64("n", Normalised);
            writer.Number64("a", Amplitude);
            writer.Number64("p", Phase);
            writer.Boolean("z", IsZero);
        }

        public double Amplitude { get; }
        public double Phase { get; }

        public double Frequency { get; }
        public double Normalised { get; }

        public bool IsZero { get; }

        public double Contribution(double x)
        {
            if (IsZero)
                return 0.0;

            return Amplitude * Math.Cos( Normalised * x + Phase);
        }

        public double Derivative(double x)
        {
            if (IsZero)
                return 0.0;

            // Chain rule: d/dx of A·cos(ωx + φ) is −A·ω·sin(ωx + φ).
            return Amplitude * Normalised * -Math.Sin(Normalised * x + Phase);
        }
    }

    [IoId("00000000-ECBB-41D3-AF81-2CE8731A6D90")]
    public sealed class FourierFunction : FunctionWithCaching
    {
        /// <summary>
        /// Y computes sum(((x + _xOffset)·_xScale))·_yScale + _yOffset over all terms.
        /// </summary>
        private readonly double _xOffset;
        private readonly double _yOffset;
        private readonly double _xScale;
        private readonly double _yScale;

        internal static readonly Nomen _nomen = new Nomen(
            "Fourier",
            "Fourier transform interpolation of equidistant samples.",
            "Functions", "Periodic",
            3, Rank.Normal);

        /// <summary>
        /// The default function has six samples, anchored at the origin with unit spacing.
        /// </summary>
        public FourierFunction() : this(
            true,
            new Point2d(0.0, 0.0),
            1.0,
            new double[] { 0.0, 1.0, 2.0, 2.5, 1.5, 0.0 })
        {
        }

        public FourierFunction(bool ignoreNegative, Point2d anchor, double spacing, IEnumerable<double> time) : base(_nomen)
        {
            IgnoreNegativeFrequencies = ignoreNegative;

            double[] ya = time.ToArrayUnsafe();
            int n = ya.Length;

            // An empty sample set cannot be interpolated and throws.
            if (n == 0)
                throw new ArgumentNullException(nameof(time));

            // A single sample gives a constant: one zero-amplitude term, with _yScale 0 and
            // _yOffset equal to the sample. The frequency of 1 lets the UI recover a sample count
            // of 1.
            if (n == 1)
            {
                Frequencies = new FourierFrequency[] { new FourierFrequency(1.0, 0.0, 0.0) };
                _xOffset = 0.0;
                _xScale = 1.0;
                _yScale = 0.0;
                _yOffset = ya[0];
                return;
            }

            var y = new Complex[n];
            for (int i = 0; i < n; i++)
                y[i] = new Complex(ya[i], 0.0);

            // The transform works in place on y. Whatever overall scaling it applies is absorbed
            // by the linear min/max fit below.
            Fourier.Forward(y, FourierOptions.Default);

            // Bins 1..n−1 are every non-constant bin. With negative frequencies ignored, only the
            // lower half, 1..n/2, is kept. Example n = 6: five terms, or three when ignoring.
            int count = n - 1;
            if (ignoreNegative)
                count = n / 2;
            count = Math.Max(count, 1);

            // Term i completes i cycles over the n samples. Example n = 6: frequencies 1/6, 2/6,
            // 3/6 and so on.
            double frq = 1.0 / n;

            Frequencies = new FourierFrequency[count];
            // Bin 0 holds the constant level and is skipped; the level comes back through
            // _yOffset.
            for (int i = 1; i <= count; i++)
            {
                Frequencies[i-1] = new FourierFrequency(frq * i, y[i].Magnitude, y[i].Phase);
            }

            // Identity mapping is set first, because the fit below calls Y at sample indices and Y
            // reads these fields.
            _xScale = 1.0;
            _yScale = 1.0;
            _xOffset = 0.0;
            _yOffset = 0.0;

            int minIndex = Maths.MinIndex(ya);
            int maxIndex = Maths.MaxIndex(ya);

            double y0 = ya[minIndex];
            double y1 = ya[maxIndex];
            // Evaluates the raw cosine sum at the positions of the lowest and highest samples.
            double u0 = Y(minIndex);
            double u1 = Y(maxIndex);
            double den = (y1 - y0);
            double div = (u1 - u0);

            // A flat raw sum, as when all samples are equal, cannot be scaled to fit. The function
            // becomes the constant midway between the two fits.
            if (Math.Abs(div) < 1e-12)
            {
                _yOffset = (0.5 * y0 + 0.5 * y1) - (0.5 * u0 + 0.5 * u1);
                _yScale = 0.0;
            }
            else
            {
                // Linear map u → y through (u0, y0) and (u1, y1). Check: u1·s + y0 − u0·s = y0 +
                // (u1 − u0)·s = y1.
                _yScale = (den / div);
                _yOffset = y0 - (u0 * den / div);
            }

            // Set after the fit, so the fit worked in index space. Example anchor.X = 2, spacing
            // 0.5: x = 3 maps to (3 − 2)·2 = sample index 2.
            _xOffset = -anchor.X;
            _xScale = 1.0 / spacing;
        }

        public override void Store(IWriter writer)
        {
            writer.Number64("xo", _xOffset);
            writer.Number64("yo", _yOffset);
            writer.Number64("xs", _xScale);
            writer.Number64("ys", _yScale);

            writer.StorableArray("Frequencies", Frequencies);
        }

        public FourierFunction(IReader reader) : base(_nomen)
        {
            _xOffset = reader.Number64("xo");
            _yOffset = reader.Number64("yo");
            _xScale = reader.Number64("xs");
            _yScale = reader.Number64("ys");

            Frequencies = reader.StorableArray<FourierFrequency>("Frequencies");
        }

        public bool IgnoreNegativeFrequencies { get; }

        public FourierFrequency[] Frequencies { get; }

        public Point2d Origin => new Point2d(_xOffset, _yOffset);

        public Vector2d Scale => new Vector2d(_xScale, _yScale);

        public override string Notation
        {
            get
            {
                string result = string.Empty;

                string xTerm = "x";
                // The x term mirrors the mapping in Y, so the offset goes inside the brackets and
                // the scale after them.
                if (_xOffset != 0.0)
                    xTerm = "(x" + Num(_xOffset, true, true) + ")";
                if (_xScale != 1.0)
                    xTerm = xTerm + "·" + Num(_xScale, false, false);

                for (int i = 0; i < Frequencies.Length; i++)
                {
                    FourierFrequency freq = Frequencies[i];
                    // Negligible terms are omitted from the text but still counted in the loop.
                    if (freq.IsZero)
                        continue;

                    string nFreq = string.Empty;

                    // The angular factor is written only when it differs from exactly 1.
                    if (freq.Normalised != 1.0)
                        nFreq = Num(freq.Normalised, false, false) + "·";

                    // The first visible term starts the string. Later terms are appended with
                    // Num's third flag set, unlike the first.
                    if (result.Length == 0)
                        result = Num(freq.Amplitude, false, false) + "·cos(" + nFreq + xTerm + Num(freq.Phase, true, true) + ")";
                    else
                        result = result + Num(freq.Amplitude, false, true) + "·cos(" + nFreq + xTerm + Num(freq.Phase, true, true) + ")";
                }

                // With every term negligible, the function is shown as its constant offset.
                if (result.Length == 0)
                    return Num(_yOffset, false, false);

                if (_yScale != 1.0)
                    result = Num(_yScale, false, false) + "·(" + result + ")";
                if (_yOffset != 0.0)
                    result = result + Num(_yOffset, false, true);

                return result;
            }
        }

        public override FunctionUi Ui => new FourierFunctionUi(this);

        public override double Y(double x)
        {
            x = (x + _xOffset) * _xScale;

            double y = 0.0;
            for (int i = 0; i < Frequencies.Length; i++)
                y += Frequencies[i].Contribution(x);

            return y * _yScale + _yOffset;
        }

        internal double DerivativeAt(double x)
        {
            x = (x + _xOffset) * _xScale;

            double y = 0.0;
            for (int i = 0; i < Frequencies.Length; i++)
                y += Frequencies[i].Derivative(x);

            // By the chain rule, the inner x mapping contributes _xScale and the outer one
            // _yScale. _yOffset drops out.
            y *= _yScale * _xScale;

            return y;
        }

        protected override Function EmitDerivative()
        {
            // The derivative is another function object that keeps a reference to this one and
            // evaluates DerivativeAt on demand.
            return new FourierDerivative(this);
        }
    }

    [IoId("00000000-A7BB-4D70-AE25-3146D7EEEC88")]
    internal sealed class FourierDerivative : FunctionF<FourierFunction>
    {
        /// <summary>
        /// Its value at x is the analytic derivative of the wrapped Fourier function.
        /// </summary>
        public FourierDerivative(FourierFunction f) : base(
            new Nomen("Fourierʹ", "Derivative of the fourier function."), f)
        {
        }

        public FourierDerivative(IReader reader) : base(reader)
        {
        }

        public override double Y(double x) => F.DerivativeAt(x);
    }

    [IoId("00000000-2b5c-422c-a924-9890f8e69beb")]
    class FourierFunctionUi : FunctionUi<FourierFunction>
    {
        /// <summary>
        /// One Nomen is shared by every sample grip.
        /// </summary>
        private static readonly Nomen GripNomen = new Nomen(
            "Frequency Sample",
            "A sample in a fourier frequency transform.");

        public FourierFunctionUi(FourierFunction function) : base(function, UI.Icon.AbstractIcon.FromName("FourierFunction"))
        {
            // The UI copies the flag so the menu can toggle it without changing the function until
            // it is rebuilt.
            IgnoreNegativeFrequencies = function.IgnoreNegativeFrequencies;

            var frequencies = function.Frequencies;
            // The first term has frequency 1/n, which gives back the sample count n.
            int sampleCount = (int)Math.Round(1.0 / frequencies[0].Frequency);
            for (int i = 0; i < sampleCount; i++)
            {
                // The grips start at the sample positions anchor.X + i·spacing. Their y is taken
                // from the function, and FixGripLocations then re-spaces the x positions.
                double x = -function.Origin.X + i / function.Scale.X;
                var pt = new Point2d(x, function.Y(x));
                Arguments.AddVector(i, GripNomen, pt);
            }

            // Spacing is applied first, then the shapes and motion, which depend on which grips
            // are the ends.
            FixGripLocations();
            FixGripDisplay();

            // Every argument change re-spaces the inner grips evenly between the two ends.
            Arguments.ArgumentsChanged += (sender, e) => { FixGripLocations(); };
        }

        public FourierFunctionUi(IReader reader) : base(reader)
        {
            IgnoreNegativeFrequencies = reader.Boolean("IgnoreNegativeFrequencies");

            // The grips themselves are restored by the base reader; only their display needs
            // setting again.
            FixGripDisplay();

            Arguments.ArgumentsChanged += (sender, e) => { FixGripLocations(); };
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Boolean("IgnoreNegativeFrequencies", IgnoreNegativeFrequencies);
        }

        public bool IgnoreNegativeFrequencies { get; set; }

        protected override FourierFunction CreateFromArguments()
        {
            // lim is the index of the last grip. The end grips give the anchor and the spacing.
            // Example: ends at x = 0 and x = 10 with six grips give lim = 5 and spacing 2.
            int lim = Arguments.VectorCount - 1;
            var a = Arguments.FindVector(0);
            var b = Arguments.FindVector(lim);

            double x0 = a.Location.X;
            double sp = (b.Location.X - x0) / lim;

            double[] y = new double[lim + 1];
            // Each grip writes its height into the slot given by its own index, so the sample
            // order follows the index rather than the enumeration order.
            foreach (VectorArgument v in Arguments.AllVectors)
                y[v.Index] = v.Location.Y;

            return new FourierFunction(IgnoreNegativeFrequencies, a.Location, sp, y);
        }

        private void FixGripDisplay()
        {
            int lim = Arguments.VectorCount - 1;
            var a = Arguments.FindVector(0);
            var b = Arguments.FindVector(lim);

            // The end grips are open discs that move freely, so dragging them changes the anchor
            // and spacing.
            a.Shape = GripShape.OpenDisc;
            b.Shape = GripShape.OpenDisc;
            a.Flourish = GripFlourish.None;
            b.Flourish = GripFlourish.None;
            a.Motion = GripMotion.Free;
            b.Motion = GripMotion.Free;

            // Inner grips are solid and move only vertically; their x comes from FixGripLocations.
            for (int i = 1; i < lim; i++)
            {
                var grip = Arguments.FindVector(i);
                grip.Shape = GripShape.SolidDisc;
                grip.Flourish = GripFlourish.VerticalAxis;
                grip.Motion = GripMotion.Vertical;
            }
        }

        private void FixGripLocations()
        {
            int lim = Arguments.VectorCount - 1;
            var a = Arguments.FindVector(0);
            var b = Arguments.FindVector(lim);

            double x0 = a.Location.X;
            double sp = (b.Location.X - x0) / lim;

            // Argument events are suspended while the grips are moved, so these assignments do not
            // raise ArgumentsChanged, whose handler calls this method again.
            Arguments.SuspendEvents = true;
            for (int i = 1; i < lim; i++)
            {
                var grip = Arguments.FindVector(i);

                // Example: with x0 = 0, the last grip at 10 and lim = 5, the inner grips go to 2,
                // 4, 6 and 8.
                double x = x0 + i * sp;
                double y = grip.Location.Y;

                grip.TryAssignValue(new Point2d(x, y));
            }
            Arguments.SuspendEvents = false;
        }

        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            var ignoreNeg = Cmd.CreateCheck(
                "Negative frequencies",
                "Include negative frequencies in the Fourier frequency space",
                !IgnoreNegativeFrequencies,
                NegativeFrequencyHandler);
            var increment = Cmd.Create(
                "Increment",
                "Increment the number of interpolation samples.",
                IncrementHandler);
            var decrement = Cmd.Create(
                "Decrement",
                "Decrement the number of interpolation samples.",
                DecrementHandler);
            // Decrement is disabled at two grips, the minimum that still defines a spacing.
            decrement.Enabled = Arguments.VectorCount > 2;

            menu.Items.Add(ignoreNeg, 0);
            menu.Items.AddSeparator(0);
            menu.Items.Add(increment, 0);
            menu.Items.Add(decrement, 0);
            menu.Items.AddSeparator(0);

            int[] values = new int[] { 2, 3, 5, 7, 9, 11, 13, 15, 17, 19, 31, 63 };

            foreach (int count in values)
            {
                var nCount = Cmd.Create(
                    string.Format("Samples = {0}", count),
                    string.Format("Set the sample count to {0}.", count), SetCountHandler, count);
                menu.Items.Add(nCount, 0);
            }
        }

        private void SetCountHandler(object sender, System.EventArgs eventArgs)
        {
            if (!(sender is Command cmd))
                return;

            // The requested count comes from the command parameter attached to each preset entry.
            // A count equal to the current one does nothing.
            int count = (int) cmd.CommandParameter;
            int vend = Arguments.VectorCount;
            if (vend == count)
                return;

            CreateNewGrips(count);
        }

        private void NegativeFrequencyHandler(object sender, System.EventArgs eventArgs)
        {
            IgnoreNegativeFrequencies = !IgnoreNegativeFrequencies;
            // Only the UI flag changes here. The new setting takes effect when the function is
            // rebuilt from the arguments.
            OnFunctionChanged();
        }

        private void IncrementHandler(object sender, System.EventArgs eventArgs)
        {
            CreateNewGrips(Arguments.VectorCount + 1);
        }

        private void DecrementHandler(object sender, System.EventArgs eventArgs)
        {
            if (Arguments.VectorCount > 2)
                CreateNewGrips(Arguments.VectorCount - 1);
        }

        private void CreateNewGrips(int count)
        {
            // At least two grips are needed, since the spacing is measured between the first and
            // last.
            if (count < 2)
                throw new ArgumentException("Count must be equal to or larger than 2.");

            int imxend = Arguments.VectorCount - 1;
            int imxncount = count - 1;

            if (imxend == imxncount)
                return;

            // Takes a snapshot of the current grip positions before any grip moves, so the
            // interpolation sees the old shape.
            Point2d[] imxpts = Arguments.AllVectors.ToArray().Convert((VectorArgument v) => v.Location);

            var imxmpts = new Point2d[count];
            // The end points stay where they are; only the inner points are resampled.
            imxmpts[0] = imxpts[0];
            imxmpts[imxncount] = imxpts[imxend];

            // A cubic curve through the old grips supplies the heights at the new, evenly spaced x
            // positions.
            var imxinter = new InterpolationFunction(InterpolationAlgorithm.Cubic, imxpts);

            double x0 = imxpts[0].X;
            double x1 = imxpts[imxend].X;
            var nxs = x0.ArrayTo(x1, imxncount);

            for (int i = 1; i < imxncount; i++)
            {
                double x = nxs[i];
                double y = imxinter.Y(x);

                imxmpts[i] = new Point2d(x, y);
            }

            for (int i = 0; i < imxmpts.Length; i++)
            {
                VectorArgument value = Arguments.FindVector(i);

                // Indices without a grip get a new one. Existing grips are moved to their
                // resampled position.
                if (value == null)
                    Arguments.AddVector(i, GripNomen, imxmpts[i]);
                else
                    value.TryAssignValue(imxmpts[i]);
            }

            // The display is refreshed because the end grip may now sit at a different index. The
            // positions are then re-spaced before the change is announced.
            FixGripDisplay();
            FixGripLocations();

            OnFunctionChanged();
        }
    }
}
