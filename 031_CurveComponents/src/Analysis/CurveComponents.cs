/*
 * Seven Grasshopper 2 components that divide, evaluate and explode curves, and measure rectangles.
 * In most of them Process reads inputs by the same indices AddInputs created them in. It gets the
 * curve together with an ICurveAssistant, which performs curve operations on whatever curve type
 * arrived. It then writes outputs by index. The two division components build an array of curve
 * parameters and share DivideByLength.ParametersToOutput to turn it into points, tangents, tangent
 * metadata and loci. ExplodeCurve can regroup consecutive linear fragments into polylines before
 * output, including across the seam of a closed curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Random;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Place points on a curve at equal parameter intervals along each span.
    /// </summary>
    [IoId("00000000-1b3e-48f1-ad86-2d83928d0f09")]
    [Author("ObleDor")]
    public sealed class DivideBySpan : Component
    {
        public DivideBySpan() : base(new Nomen("Divide By Span", "Place points on a curve at equal parameter intervals along each span.", "Curve", "Fragment", 2, (Rank)10)) { }
        public DivideBySpan(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter? curve;
            IParameter<int>? count;

            curve = inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item);
            // Default input is a line from the origin to (10,10,0), so the component produces
            // output before anything is wired in.
            curve.Set(new Line(0, 0, 0, 10, 10, 0));

            // The UiInteger settings only configure the input's interface; the range actually
            // accepted is enforced in Process by RectifyDomain.
            count = inputs.AddInteger("Count", "Cn", "Number of divisions per span.", new UiInteger(10, 1, 50), Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Twig access means each solution writes one list of points rather than a single item.
            outputs.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);

            outputs.AddVector("Tangents", "Tn", "Tangent vectors at fragment transitions.", Access.Twig);

            outputs.AddCurveLocus("Loci", "Lc", "Curve loci at fragment transitions.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            object curve;
            ICurveAssistant curvaceous;
            // The assistant is chosen for the incoming curve's type and is passed to every later
            // curve call, so this method never casts the curve itself.
            access.GetItemWithCurveAssistant(0, out curve, out curvaceous);

            int divisionCount;
            access.GetItem(1, out divisionCount);

            // Forces the count into 1..1000000, so the ratio d / divisionCount below never divides
            // by zero and the array size stays bounded.
            access.RectifyDomain(ref divisionCount, (1, 1000000), "span count");

            Interval[] spans;
            spans = curvaceous.GetSpans(curve);

            double[] parameters;
            // Each span contributes divisionCount parameters, including its start and excluding
            // its end, plus one final parameter for the curve end; 3 spans with count 4 give 3*4+1
            // = 13 entries.
            parameters = new double[spans.Length * divisionCount + 1];

            int i;
            i = 0;

            // For count 4, each span yields ratios 0, 0.25, 0.5 and 0.75 mapped into that span; a
            // span's end is left out because the next span starts there.
            foreach (Interval span in spans)
            for (int d = 0; d < divisionCount; d++)
                parameters[i++] = span.ParameterAt(d / (double)divisionCount);

            // Closes the sequence with the end of the last span, filling the one slot reserved
            // beyond the per-span entries.
            parameters[i++] = spans.Last().T1;

            Point3d[] points;
            Vector3d[] tangents;
            MetaData[] meta;
            CurveLocus[] loci;
            // Converts the parameter array into points, tangents, metadata for each tangent and
            // loci in one pass, in the same order as the parameters.
            DivideByLength.ParametersToOutput(curve, curvaceous, parameters, out points, out tangents, out meta, out loci);

            access.SetTwig(0, points);
            // The metadata travels with the tangents only, matching how EvaluateCurve attaches
            // display data to its tangent.
            access.SetTwig(1, tangents, meta);
            access.SetTwig(2, loci);
        }
    }

    /// <summary>
    /// Place a number of randomly spaced points on a curve.
    /// </summary>
    [IoId("00000000-93c7-4057-bc83-97e2bf341dbe")]
    [Author("ObleDor")]
    public sealed class DivideRandomly : Component
    {
        public DivideRandomly() : base(new Nomen("Divide Randomly", "Place a number of randomly spaced points on a curve.", "Curve", "Fragment", 2, (Rank)10)) { }
        public DivideRandomly(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter? curve;
            IParameter<int>? count;
            Parameter<ContinuousDistribution>? shaper;

            curve = inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item);
            curve.Set(new Line(-10, 0, 0, 10, 0, 0));

            // Default of 100 samples; Process only requires the value to be positive.
            count = inputs.AddInteger("Count", "Cn", "Number of segments.", new UiInteger(100, 1, 1000), Access.Item);

            shaper = inputs.AddContinuous("Distribution", "Cd", "Continuous distribution to apply.", Access.Item);
            // The default uniform distribution on [0,1] already matches the normalised range, so
            // samples map straight onto fractions of the curve length.
            shaper.Set(ContinuousDistribution.CreateUniform(0, 1));

            // The random engine becomes input index 3, read after the distribution in Process.
            inputs.AddRandom("Random engine used to sample distribution.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);
            outputs.AddVector("Tangents", "Tn", "Tangent vectors at fragment transitions.", Access.Twig);
            outputs.AddCurveLocus("Loci", "Lc", "Curve loci at fragment transitions.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            object curve;
            ICurveAssistant curvaceous;
            access.GetItemWithCurveAssistant(0, out curve, out curvaceous);

            int divisionCount;
            access.GetItem(1, out divisionCount);

            ContinuousDistribution shaper;
            access.GetItem(2, out shaper);

            RandomEngine engine;
            access.GetItem(3, out engine);

            access.RectifyPositive(ref divisionCount, "count");

            double[] parameters;
            // Draws divisionCount raw samples from the distribution using the supplied engine;
            // these are in the distribution's own units, not curve units.
            parameters = shaper.CreateSamplingConsistent(engine, divisionCount);

            double minimum, maximum;
            minimum = shaper.Minimum;
            maximum = shaper.Maximum;

            // A lower bound of double.MinValue or negative infinity cannot be used to normalise,
            // so the smallest drawn sample stands in for it and a warning reports the
            // substitution.
            if (minimum is double.MinValue or double.NegativeInfinity)
            {
                access.AddWarning("Unbounded Distribution", "The distribution has no lower bound, meaning the samples had to be measured to scale the parameters.");
                minimum = parameters.Min();
            }

            // Same substitution for an unbounded upper end, using the largest drawn sample.
            if (maximum is double.MaxValue or double.PositiveInfinity)
            {
                access.AddWarning("Unbounded Distribution", "The distribution has no upper bound, meaning the samples had to be measured to scale the parameters.");
                maximum = parameters.Max();
            }

            Interval samples;
            samples = new Interval(minimum, maximum);

            Interval domain;
            // Domain in arc length, from 0 to the full curve length.
            domain = new Interval(0, curvaceous.GetLength(curve));

            for (int i = 0; i < parameters.Length; i++)
            {
                double value;

                value = parameters[i];
                // Sample to fraction to arc length: with samples [0,1], a curve length of 20 and a
                // sample of 0.25, the fraction is 0.25 and the arc length is 5.
                value = samples.NormalizedParameterAt(value);
                value = domain.ParameterAt(value);

                // Turns the arc length into a curve parameter; the array entry is replaced only
                // when this conversion succeeds.
                if (curvaceous.ParameterAtLength(curve, value, out value))
                    parameters[i] = value;
            }

            // Samples arrive in random order, so sorting ascending makes the points, tangents and
            // loci follow the curve direction.
            Array.Sort(parameters);

            Point3d[] points;
            Vector3d[] tangents;
            MetaData[] meta;
            CurveLocus[] loci;
            DivideByLength.ParametersToOutput(curve, curvaceous, parameters, out points, out tangents, out meta, out loci);

            access.SetTwig(0, points);
            access.SetTwig(1, tangents, meta);
            access.SetTwig(2, loci);
        }
    }

    /// <summary>
    /// Create a sequence of equispaced curve loci.
    /// </summary>
    [IoId("00000000-dadc-4d4c-91af-4aead12408c6")]
    [Author("ObleDor")]
    public sealed class EquiSpacedLoci : ModularComponent
    {
        public EquiSpacedLoci() : base(new Nomen("Equispaced Loci", "Create a sequence of equispaced curve loci.", "Curve", "Analysis", 10, (Rank)10)) { }
        public EquiSpacedLoci(IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            IParameter<int>? count;

            // Default 10 steps; only negative values are corrected later.
            count = inputs.RegularAdder.AddInteger("Count", "N", "Number of steps between loci.", new UiInteger(10, 1, 100), Access.Item);

            // Both end-option inputs are hidden enums grouped under "Options" and default to
            // Normal.
            inputs.AddHiddenEnum<DivisionEndOptions>("Start Options", "Os", "Options for the start of the division sequence.", "Options", OpenColor.Yellow5, DivisionEndOptions.Normal, Access.Item);

            inputs.AddHiddenEnum<DivisionEndOptions>("End Options", "Oe", "Options for the end of the division sequence.", "Options", OpenColor.Yellow6, DivisionEndOptions.Normal, Access.Item);

            // Tags inputs 1 and 2 with icon names through their custom values.
            inputs[1].CustomValues.Set("__icon", "DivisionStartOptions");
            inputs[2].CustomValues.Set("__icon", "DivisionEndOptions");
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddCurveLocus("Loci", "Ls", "Equally spaced curve loci.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            int divisionCount;
            access.GetItem(0, out divisionCount);

            access.RectifyNonNegative(ref divisionCount, "division count");

            DivisionEndOptions startOptions;
            access.GetItem(1, out startOptions);

            DivisionEndOptions endOptions;
            access.GetItem(2, out endOptions);

            double min, max;
            min = 0;
            max = 1;

            double halfStep;
            // Half of one step on the 0..1 ratio range; with 10 steps it is 0.05.
            halfStep = 0.5 / divisionCount;

            // TrimHalf narrows the range before the values are built, so all values respace over
            // the shorter range.
            if (startOptions == DivisionEndOptions.TrimHalf)
                min += halfStep;

            if (endOptions == DivisionEndOptions.TrimHalf)
                max -= halfStep;

            // Guarantees min is not greater than max before the values are spread between them.
            Maths.Sort(ref min, ref max);

            double[] values;
            // Evenly spaced ratios from min to max, driven by divisionCount.
            values = min.ArrayTo(max, divisionCount);

            switch (startOptions)
            {
                case DivisionEndOptions.Omit:
                    // Omit drops the first ratio after spacing, so the remaining values keep their
                    // positions.
                    values = values.RemoveAt(0);
                    break;

                case DivisionEndOptions.MoveHalf:
                    // MoveHalf overwrites only the first ratio with halfStep and leaves the others
                    // in place; with 10 steps the first locus moves from 0 to 0.05.
                    values[0] = halfStep;
                    break;
            }

            // End options apply after start options, so [^1] and Length - 1 address the last
            // remaining value even if the first was removed.
            switch (endOptions)
            {
                case DivisionEndOptions.Omit:
                    values = values.RemoveAt(values.Length - 1);
                    break;

                case DivisionEndOptions.MoveHalf:
                    // With 10 steps the last ratio becomes 0.95.
                    values[^1] = 1 - halfStep;
                    break;
            }

            // Output loci are ratios only, so the same list can later be resolved against any
            // curve.
            access.SetTwig(0, values.Convert(CurveLocus.FromRatio));
        }
    }

    /// <summary>
    /// Compute the point and tangent vector at a curve locus.
    /// </summary>
    [IoId("00000000-e97e-4a5b-9a83-1e0a9d953b0d")]
    [Author("ObleDor")]
    public sealed class EvaluateCurve : Component
    {
        public EvaluateCurve() : base(new Nomen("Evaluate Curve", "Compute the point and tangent vector at a curve locus.", "Curve", "Analysis", 1, (Rank)173)) { }
        public EvaluateCurve(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter? curve;
            Parameter<CurveLocus>? locus;

            curve = inputs.AddCurve("Curve", "Cr", "Curve to evaluate.", Access.Item);
            // Defaults of a unit circle and the locus at ratio 0.5 give a visible result without
            // any wiring.
            curve.Set(new Circle(Plane.WorldXY, 1));

            locus = inputs.AddCurveLocus("Locus", "Lc", "Curve locus to evaluate at.", Access.Item);
            locus.Set(CurveLocus.FromRatio(0.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Point at locus.");
            outputs.AddVector("Tangent", "Tn", "Tangent vector at locus.");
        }

        protected override void Process(IDataAccess access)
        {
            object curve;
            ICurveAssistant curvaceous;
            access.GetItemWithCurveAssistant(0, out curve, out curvaceous);

            CurveLocus locus;
            access.GetItem(1, out locus);

            double parameter;
            // A locus must become a concrete curve parameter before evaluation; if that fails, an
            // error is added and no outputs are set.
            if (!locus.ResolveToParameter(curve, curvaceous, out parameter))
            {
                access.AddError("Invalid curve locus.", "Curve locus can not be resolved.");
                return;
            }

            Point3d point;
            Vector3d tangent;

            point = curvaceous.EvaluatePosition(curve, parameter);
            tangent = curvaceous.EvaluateTangent(curve, parameter, CurveEvaluationSide.Default);

            access.SetItem(0, point);
            // The tangent's anchor metadata is the evaluated point, so the tangent is associated
            // with the place it was measured.
            access.SetItem(1, tangent, MetaData.Empty.Add(StandardNames.Display.Anchor, point));
        }
    }

    /// <summary>
    /// Compute the point and tangent vector at a given length along a curve.
    /// </summary>
    [IoId("00000000-8ade-46bb-a617-f82c63fe3926")]
    [Author("ObleDor")]
    public sealed class EvaluateLength : Component
    {
        public EvaluateLength() : base(new Nomen("Evaluate At Length", "Compute the point and tangent vector at a given length along a curve.", "Curve", "Analysis", 1, (Rank)10)) { }
        public EvaluateLength(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter? curve;
            Parameter<double>? length;
            Parameter<bool>? usePercentage;

            curve = inputs.AddCurve("Curve", "Cr", "Curve to evaluate.", Access.Item);
            curve.Set(new Circle(Plane.WorldXY, 1));

            length = inputs.AddNumber("Length", "Ln", "Arc- or normalised length along the curve.", Access.Item);
            length.Set(0.5);

            // Defaults to true, so the default length of 0.5 means halfway along the curve.
            usePercentage = inputs.AddBoolean("Normalised", "Nr", "If true, the given length is assumed to be normalised. If false, the given length is taken to mean real-world length along the curve.", Access.Item);
            usePercentage.Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Point at locus.");
            outputs.AddVector("Tangent", "Tn", "Tangent vector at locus.");
            outputs.AddCurveLocus("Locus", "Lc", "Parameter locus at the specified length.");
        }

        protected override void Process(IDataAccess access)
        {
            object curve;
            ICurveAssistant curvaceous;
            access.GetItemWithCurveAssistant(0, out curve, out curvaceous);

            double length;
            access.GetItem(1, out length);

            bool use_pct;
            access.GetItem(2, out use_pct);

            // Only closed curves wrap out-of-range lengths; on open curves the raw value goes
            // straight to resolution, which may then fail.
            if (curvaceous.IsClosed(curve))
            {
                double lim;
                // The limit is 1 for a normalised length and the full arc length otherwise; for
                // example 6.28 for a unit circle.
                lim = use_pct ? 1 : curvaceous.GetLength(curve);

                // The lim > 0 check skips wrapping for zero-length curves, and values already
                // inside [0, lim] are left untouched.
                if (lim > 0 && (length < 0 || length > lim))
                    length = Maths.Wrap(length, 0, lim);
            }

            CurveLocus loc;
            // The Normalised flag picks a ratio locus or an arc-length locus for the same number.
            loc = use_pct ? CurveLocus.FromRatio(length) : CurveLocus.FromLength(length);

            double parameter;
            if (!loc.ResolveToParameter(curve, curvaceous, out parameter))
            {
                access.AddError("Invalid Locus", "Length cannot be resolved to a valid curve locus.");
                return;
            }

            Point3d point;
            Vector3d tangent;

            point = curvaceous.EvaluatePosition(curve, parameter);
            tangent = curvaceous.EvaluateTangent(curve, parameter, CurveEvaluationSide.Default);

            access.SetItem(0, point);
            access.SetItem(1, tangent, MetaData.Empty.Add(StandardNames.Display.Anchor, point));
            // Outputs the resolved locus as a plain parameter locus, so downstream components need
            // not resolve the length again.
            access.SetItem(2, CurveLocus.FromParameter(parameter));
        }
    }

    /// <summary>
    /// Measure a rectangle at normalised (u,v) coordinates.
    /// </summary>
    [IoId("00000000-7fe2-4934-99dc-75fb18cc3e4b")]
    [Author("ObleDor")]
    public sealed class EvaluateRectangle : Component
    {
        public EvaluateRectangle() : base(new Nomen("Evaluate Rectangle", "Measure a rectangle at normalised $(u,v)$ coordinates.", "Curve", "Analysis", 1, (Rank)21)) { }
        public EvaluateRectangle(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Rectangle3d>? rectangle;

            rectangle = inputs.AddRectangle("Rectangle", "Rc", "Rectangle to measure.", Access.Item);
            rectangle.Set(new Rectangle3d(Plane.WorldXY, 2, 3));

            // The UiNumber settings only shape the input's interface; Process does not clamp u or
            // v, so values outside 0..1 go straight to PointAt.
            inputs.AddNumber("U Parameter", "Ut", "Normalised $u$ parameter, along the width.", new UiNumber(3, 0.5M, 0M, 1M), Access.Item);

            inputs.AddNumber("V Parameter", "Vt", "Normalised $v$ parameter, along the height.", new UiNumber(3, 0.5M, 0M, 1M), Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane at $(u,v)$ parameters.");

            outputs.AddPoint("Corner", "Pt", "Rectangle corner closest to $(u,v)$ parameters.");

            outputs.AddLine("Edge", "Ln", "Edge closest to $(u,v)$ parameters.");
        }

        protected override void Process(IDataAccess access)
        {
            Rectangle3d rec;
            double 
                    u, 
                    v;

            access.GetItem(0, out rec);
            access.GetItem(1, out u);
            access.GetItem(2, out v);

            Plane plane;
            plane = rec.Plane;
            // The plane keeps the rectangle's orientation, but its origin moves to the point at
            // (u,v).
            plane.Origin = rec.PointAt(u, v);

            Point3d corner;
            // Picks the corner by quadrant, with ties at 0.5 going to the lower side: u 0.2, v 0.2
            // gives corner 0; u 0.7, v 0.2 gives corner 1; u 0.7, v 0.8 gives corner 2; u 0.2, v
            // 0.8 gives corner 3.
            corner = rec.Corner(u <= 0.5 ? (v <= 0.5 ? 0:3) : (v <= 0.5 ? 1:2));

            Line minE;
            double minD;

            minD = double.MaxValue;
            // The local function captures minD and minE and replaces them only when an edge is
            // strictly closer, so on a tie the edge checked first is kept.
            void consider(int i, int j)
            {
                Line l;
                double d;

                l = new Line(rec.Corner(i), rec.Corner(j));
                d = l.MinimumDistanceTo(plane.Origin);

                if (d < minD)
                { 
                    minD = d;
                    minE = l;
                }
            }

            // minE must be definitely assigned before the local function that captures it is
            // called; the edges are then tested in the order 0-1, 1-2, 2-3, 3-0.
            minE = default;
            consider(0, 1);
            consider(1, 2);
            consider(2, 3);
            consider(3, 0);

            access.SetItem(0, plane);
            access.SetItem(1, corner);
            access.SetItem(2, minE);
        }
    }

    /// <summary>
    /// Explode a curve into its constituent fragments.
    /// </summary>
    [IoId("00000000-8ab7-4c6a-beec-9fe060b32d85")]
    [Author("ObleDor")]
    public sealed class ExplodeCurve : Component
    {
        public ExplodeCurve() : base(new Nomen("Explode Curve", "Explode a curve into its constituent fragments.", "Curve", "Fragment", 3, (Rank)43)) { }
        /// <summary>
        /// A read instance with only one input gets the retain input appended, so index 1 exists
        /// when Process reads it.
        /// </summary>
        public ExplodeCurve(IReader reader) : base(reader) { if (Parameters.InputCount == 1) Parameters.AddInput(CreateRetainParameter()); }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to explode.", Access.Item).Set(new Circle(Plane.WorldXY, 1));

            // The retain input is declared with Requirement.MustExist, so Process always reads a
            // value at index 1.
            inputs.Add(CreateRetainParameter(), Requirement.MustExist);
        }

        static BooleanParameter CreateRetainParameter()
        {
            BooleanParameter
                retain;
            // The retain parameter is built outside the input adder so that both AddInputs and the
            // reader constructor can create an identical one.
            retain = new BooleanParameter(new Nomen("Retain Polylines", "Keep consecutive linear segments together as polylines.", null, null, 0, (Rank)21), Access.Item);
            retain.UserName = "Rp";

            retain.Presets.Add("Retain", "Consecutive lines and polylines stay one polyline.", true);
            retain.Presets.Add("Explode", "Polylines explode into their individual lines.", false);
            // new bool() is false, so the default is Explode: linear fragments are not merged.
            retain.Set(new bool());

            return retain;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Fragments", "Fr", "Curve fragments which make up the input curve.", Access.Twig);

            outputs.AddPoint("Vertices", "Vt", "Vertices at fragment transitions.", Access.Twig);

            outputs.AddInteger("Count", "Fn", "Explosion fragment count.");
        }

        protected override void Process(IDataAccess access)
        {
            object curve;
            ICurveAssistant curvaceous;
            access.GetItemWithCurveAssistant(0, out curve, out curvaceous);

            bool retain;
            access.GetItem(1, out retain);

            object[] curves;
            curves = curvaceous.ExplodeRecursive(curve);

            // If explosion yields nothing, the input curve itself becomes the single fragment.
            if (curves.IsNullOrEmpty())
            {
                curves = new object[] { curve };
            }
            else if (retain)
            {
                // The closed flag lets the merge join the last linear run onto the first across
                // the seam.
                curves = RetainPolylines(curves, curvaceous.IsClosed(curve));
            }

            List<Point3d>
                    vertices;
            vertices = new List<Point3d>();

            for (int i = 0; i < curves.Length; i++)
            {
                // Each fragment may be a different type, so an assistant is looked up per
                // fragment; fragments without one add no vertices but still appear in the
                // fragments output and the count.
                TypeAssistantServer.FindCurveAssistant(curves[i].GetType(), out ICurveAssistant? curvature);

                if (curvature is null)
                    continue;

                Point3d
                    start,
                    end;
                start = end = default;

                curvature.GetEndPoints(curves[i], out start, out end);

                // Only the first fragment contributes its start; every fragment adds its end, so
                // shared junctions appear once and n fragments give n+1 vertices.
                if (i is 0)
                    vertices.Add(start);

                vertices.Add(end);
            }

            access.SetTwig(0, curves);
            access.SetTwig(1, vertices.ToArray());
            // The count reflects the fragments after any polyline merging, not the raw explosion.
            access.SetItem(2, curves.Length);
        }

        // Merges consecutive linear fragments into polylines.
        // Non-linear fragments pass through untouched.
        static object[] RetainPolylines(object[] fragments, bool closed)
        {
            // Each entry is either a non-linear fragment in Other, or a merged Polyline together
            // with the fragments it was built from.
            List<(object? Other, Polyline? Polyline, List<object>? Sources)>
                    runs;
            runs = new List<(object?, Polyline?, List<object>?)>();

            Polyline?
                    run;
            List<object>?
                    sources;
            run = null;
            sources = null;

            // Closes the current linear run, if any, and records it with its sources.
            void flush()
            {
                if (run is null)
                    return;

                runs.Add((null, run, sources));
                run = null;
                sources = null;
            }

            foreach (object fragment in fragments)
            {
                Polyline? polyline;

                if (TryAsPolyline(fragment, out polyline))
                {
                    if (run is null)
                    {
                        // Copies the polyline, because for a Polyline fragment TryAsPolyline
                        // returns the fragment itself and appending to it would change the input.
                        run = new Polyline(polyline!);
                        sources = new List<object> { fragment };
                    }
                    else
                    {
                        run.AddRange(polyline!.Skip(1));
                        sources!.Add(fragment);
                    }
                }
                else
                {
                    // A non-linear fragment ends the current run and is kept as its own entry.
                    flush();
                    runs.Add((fragment, null, null));
                }
            }

            // Records a run that lasts to the end of the list.
            flush();

            // Rejoin across the seam of a closed curve so the output forms one closed ring.
            if (closed && runs.Count > 1)
            {
                (object? Other, Polyline? Polyline, List<object>? Sources)
                        first,
                        last;
                // The merge applies only when the first and last entries are both runs:
                // [poly(L1,L2), arc, poly(L3,L4)] becomes [poly(L3,L4,L1,L2), arc].
                first = runs[0];
                last = runs[^1];

                if (first.Polyline != null && last.Polyline != null)
                {
                    Polyline
                            joined;
                    joined = new Polyline(last.Polyline);
                    joined.AddRange(first.Polyline.Skip(1));

                    // The merged run takes both source lists, so it has more than one source and
                    // is output as a polyline.
                    last.Sources!.AddRange(first.Sources!);
                    runs[0] = (null, joined, last.Sources);
                    runs.RemoveAt(runs.Count - 1);
                }
            }

            object[]
                    result;
            result = new object[runs.Count];

            for (int i = 0; i < runs.Count; i++)
            {
                var entry = runs[i];

                // A run with a single source outputs the original fragment, so a lone Line is not
                // replaced by a two-point polyline; only multi-source runs output the merged
                // polyline.
                result[i] = entry.Polyline is null
                        ? entry.Other!
                        : entry.Sources!.Count == 1
                                ? entry.Sources[0]
                                : entry.Polyline;
            }

            return result;
        }

        /// <summary>
        /// A Line becomes a two-point polyline, a Polyline is returned as it is, and a Curve
        /// qualifies only when TryGetPolyline succeeds; any other type is not linear.
        /// </summary>
        static bool TryAsPolyline(object fragment, out Polyline? polyline)
        {
            switch (fragment)
            {
                case Line line:
                    Polyline result;
                    result = new Polyline();
                    result.Add(line.From);
                    result.Add(line.To);
                    polyline = result;
                    return true;

                case Polyline source:
                    polyline = source;
                    return true;

                case Curve curve:
                    return curve.TryGetPolyline(out polyline);

                default:
                    polyline = null;
                    return false;
            }
        }
    }
}
