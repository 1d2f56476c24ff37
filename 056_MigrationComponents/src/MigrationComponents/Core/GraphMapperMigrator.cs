/*
 * Turns a GH1 graph mapper into a GraphMapperComponent, or leaves it as a GH1InteropParameter when
 * its graph can't be rebuilt. Migrate calls TryConvert, which reads the GH1 object through dynamic
 * calls and picks a ConvertX method by graph type id. Each ConvertX reads the grips in unit-square
 * coordinates and uses a FoldDomainInto helper to fold the container's x and y domain into one
 * Function. Migrate then sets the editor's frame and constraints from that domain and copies over
 * the GH1 size and instance id.
 */
using Grasshopper2.Doc.Migration;
using Grasshopper2.UI.Graphing;
using Grasshopper2.Types;
using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Interop;
using System;
using Eto.Drawing;
using Grasshopper2.Doc;

namespace MigrationComponents.Core
{
    // Migrates a GH1 graph mapper into a GraphMapperComponent, rebuilding the mapping function
    // from the graph type and its grips inside the container's domain.
    public sealed class GraphMapperMigrator : IMigrateParameter
    {
        /// <summary>
        /// The GH1 type id that this migrator handles.
        /// </summary>
        Guid IMigrateBase.Grasshopper1Id => new Guid(
            "BC984576-7AA6-491F-A91D-E444C33675A7");

        /// <summary>
        /// Returns the migrated component, or wraps the original parameter whenever TryConvert
        /// gives null.
        /// </summary>
        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
        {
            Function function;
            double x0, x1, y0, y1;
            // TryConvert always sets all four bounds, so they are assigned even on the null path.
            if ((function = TryConvert(wrapper, out x0, out x1, out y0, out y1)) is null)
                return new GH1InteropParameter(wrapper);

            // The function is already built from the container's own domain, so these swaps only
            // reach the frame limits and constraints set below, which need lower-then-upper
            // bounds.
            if (x1 < x0) { var t = x1; x1 = x0; x0 = t; }
            if (y1 < y0) { var t = y1; y1 = y0; y0 = t; }

            var migrated = new GraphMapperComponent();
            // Both axes span exactly the converted domain, so the migrated graph shows the same
            // region the GH1 container did.
            migrated.Editor.SetFrameLimits(x0, x1, y0, y1);
            migrated.Editor.Constraints = new GraphConstraints(1.0,
                new Rhino.Geometry.Interval(x0, x1), true,
                new Rhino.Geometry.Interval(y0, y1), true);
            // GraphSizeFor subtracts a fixed margin from the GH1 bounds; for example, bounds of
            // 150 by 100 store a size of 116 by 78.
            migrated.CustomValues.Set("GraphMapper.Size",
                GraphSizeFor(((IGH_DocumentObject)wrapper).Bounds.Size));
            // Only the single converted function is restored; its Ui is what the editor keeps.
            migrated.RestoreFunctions(new FunctionUi[] { function.Ui });

            ((IDocumentObject)((Component)migrated).Parameters.Output(0)).UserName = "y";
            // The same GH1 instance id is stored on the component and on its first input and
            // output, so each of them can be traced back to the GH1 object.
            var guid = ((IGH_DocumentObject)wrapper).InstanceId;
            migrated.CustomValues.Set("Grasshopper1InstanceId", guid);
            ((IDocumentObject)((Component)migrated).Parameters.Input(0)).CustomValues.Set(
                "Grasshopper1InstanceId", guid);
            ((IDocumentObject)((Component)migrated).Parameters.Output(0)).CustomValues.Set(
                "Grasshopper1InstanceId", guid);

            return migrated;
        }

        // The graph type ids used by GH1 graph mappers.
        private static readonly Guid Linear = new Guid("71629651-0343-46D7-AC9E-D6041F9FE66B");
        private static readonly Guid Bezier = new Guid("7026A6D2-9B94-4314-B6D3-6850EFF942FE");
        private static readonly Guid Parabola = new Guid("30D3A94F-E362-43F1-9CE1-2E2DABBF7265");
        private static readonly Guid Conic = new Guid("C6FB0727-30DA-47FF-AC6A-692624676835");
        private static readonly Guid Sinc = new Guid("DAA9ECB9-8839-4BE7-B0CC-00324C695249");
        private static readonly Guid Gaussian = new Guid("FC8A272C-7C77-4916-90D8-926409E00B74");
        private static readonly Guid Power = new Guid("AC3E5C39-06E7-4C49-8906-2B02418A924C");
        private static readonly Guid Sine = new Guid("7D54F77A-A866-49ED-95EB-B1F9FB25A1F1");
        private static readonly Guid SineSummation = new Guid("9F521F71-1B63-41A1-BE58-993B4EECC773");

        /// <summary>
        /// Returns null when the mapper must stay an interop parameter. The out values give the
        /// domain the function was built for, in the container's orientation; they fall back to the
        /// unit square when there is no container.
        /// </summary>
        private static Function TryConvert(IGH_Param wrapper, out double x0, out double x1,
            out double y0, out double y1)
        {
            // Unit-square defaults cover the returns that happen before the container is read.
            x0 = 0.0; x1 = 1.0; y0 = 0.0; y1 = 1.0;

            try
            {
                // A mapper fed points, vectors or intervals is left as an interop parameter.
                if (IsFedSomethingOtherThanNumbers(wrapper)) return null;

                // Dynamic access lets a missing member throw, and the catch block below turns that
                // into a null result.
                dynamic container = ((dynamic)((IGH_DocumentObject)wrapper).UnderlyingObject).Container;
                // With no container there is nothing to map, so the identity line over the default
                // unit square is used.
                if (container is null)
                    return new Grasshopper2.Types.Functions.Standard.LinearFunction(1.0, 0.0);

                x0 = container.X0;
                x1 = container.X1;
                y0 = container.Y0;
                y1 = container.Y1;
                // A reversed domain still counts as usable; only NaN, infinite or zero-width
                // ranges are rejected.
                bool usable = IsUsableDomain(x0, x1) && IsUsableDomain(y0, y1);

                dynamic graph = container.Graph;
                if (graph is null)  // no graph attached: identity mapping
                {
                    // An unusable domain is tolerated only when there is no graph, by resetting to
                    // the unit square around an identity line.
                    if (!usable) { x0 = 0.0; x1 = 1.0; y0 = 0.0; y1 = 1.0; }
                    return new Grasshopper2.Types.Functions.Standard.LinearFunction(1.0, 0.0);
                }
                // Every graph conversion divides by the domain width, so a zero-width or
                // non-finite domain can't be folded in.
                if (!usable) return null;

                Guid type = graph.GraphTypeID;
                if (type == Linear)
                    return ConvertLinear(graph, x0, x1, y0, y1);
                if (type == Bezier)
                    return ConvertBezier(graph, x0, x1, y0, y1);
                if (type == Parabola)
                    return ConvertParabola(graph, x0, x1, y0, y1);
                if (type == Conic)
                    return ConvertConic(graph, x0, x1, y0, y1);
                if (type == Sinc)
                    return ConvertSinc(graph, x0, x1, y0, y1);
                if (type == Gaussian)
                    return ConvertGaussian(graph, x0, x1, y0, y1);
                if (type == Power)
                    return ConvertPower(graph, x0, x1, y0, y1);
                if (type == Sine)
                    return ConvertSine(graph, x0, x1, y0, y1);
                if (type == SineSummation)
                    return ConvertSineSummation(graph, x0, x1, y0, y1);
                // Unknown graph types are not migrated.
                return null;
            }
            catch (Exception e)
            {
                // The error is logged, and the null result keeps the original GH1 object through
                // the interop fallback.
                Grasshopper2.Diagnostics.Logger.Add(e, "GraphMapperMigrator.TryConvert()");
                return null;
            }
        }

        /// <summary>
        /// For example, (2, 2) is rejected as zero-width, while (3, 1) passes even though it is
        /// reversed.
        /// </summary>
        internal static bool IsUsableDomain(double x0, double x1) =>
            !(double.IsNaN(x0) || double.IsInfinity(x0) || double.IsNaN(x1) || double.IsInfinity(x1) || x0 == x1);

        // True when any source of the GH1 parameter carries points, vectors or intervals.
        private static bool IsFedSomethingOtherThanNumbers(IGH_Param wrapper)
        {
            // Sources with no type are skipped, and a parameter with no sources counts as fed only
            // numbers.
            dynamic underlying = ((IGH_DocumentObject)wrapper).UnderlyingObject;
            foreach (dynamic source in underlying.Sources)
            {
                Type type = source.Type;
                if (type is null) continue;
                // Types are matched by simple name only, so a type with the same name from another
                // namespace also matches.
                if (type.Name == "GH_Point" || type.Name == "GH_Vector" || type.Name == "GH_Interval")
                    return true;
            }
            return false;
        }

        private static Function ConvertLinear(object graph, double x0, double x1, double y0, double y1)
        {
            // The linear graph needs exactly two grips, read as g[0..3] = ax, ay, bx, by.
            if (!TryReadGrips(graph, 2, out var g)) return null;  // corrupt or unrecognized graph
            if (!TryLineFromGrips(g[0], g[1], g[2], g[3], out var a, out var b)) return null;
            return FoldDomainIntoLine(a, b, x0, x1, y0, y1);
        }

        // Solves y = a*x + b through two grips. Returns false for vertical grip pairs, which
        // correspond to no y = a*x + b function; coincident grips give the constant y = ay.
        internal static bool TryLineFromGrips(double ax, double ay, double bx, double by, out double a, out double b)
        {
            // Zeroed outputs are what a caller sees when false is returned.
            a = 0; b = 0;
            double dx = bx - ax, dy = by - ay;
            // Equal x values with unequal y values describe a vertical line, so no function is
            // returned.
            if (dx == 0.0)
            {
                if (dy != 0.0) return false;
                b = ay;
                return true;
            }
            // Example: grips (0, 1) and (2, 5) give dx 2 and dy 4, so a = 2 and b = 1 - 0 * 2 = 1.
            a = dy / dx;
            b = ay - ax * a;  // y = a * x + b
            return true;
        }

        private static Function ConvertBezier(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 4, out var g)) return null;
            // Grips are placed at z = 0 so the planar curve can be scaled in x and y alone.
            var grips = new Rhino.Geometry.Point3d[4];
            for (int i = 0; i < 4; i++)
                grips[i] = new Rhino.Geometry.Point3d(g[2 * i], g[2 * i + 1], 0.0);
            // Four control points at degree 3 give a single cubic Bezier span in unit-square
            // coordinates.
            var curve = Rhino.Geometry.Curve.CreateControlPointCurve(grips, 3);
            if (curve is null) return null;  // degenerate grips
            // The curve is stretched from the unit square into the container domain rather than
            // folding the domain into coefficients.
            if (!curve.Transform(UnitSquareTo(x0, x1, y0, y1))) return null;
            return new Grasshopper2.Types.Functions.Standard.CurveFunction(curve);
        }

        private static Function ConvertParabola(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 2, out var g)) return null;
            // Equal x values would make the squared distance in FoldDomainIntoParabola zero.
            if (g[0] == g[2]) return null;  // no unique vertex to center it on
            return FoldDomainIntoParabola(g[0], g[1], g[2], g[3], x0, x1, y0, y1);
        }

        /// <summary>
        /// The first grip (ox, oy) is the vertex and the second grip (px, py) is a point on the
        /// curve, both in unit coordinates.
        /// </summary>
        internal static Grasshopper2.Types.Functions.Standard.ParabolaFunction FoldDomainIntoParabola(
            double ox, double oy, double px, double py, double x0, double x1, double y0, double y1)
        {
            double dx = x1 - x0, dy = y1 - y0;
            double c = px - ox;
            // Example: vertex (0.5, 0) and point (1, 1) give c = 0.5 and a = 4; on domain x 0..2,
            // y 0..1 the values passed on are 4 / 4 = 1, vertex x 1 and y 0.
            double a = (py - oy) / (c * c);
            return new Grasshopper2.Types.Functions.Standard.ParabolaFunction(
                dy * a / (dx * dx), x0 + ox * dx, y0 + dy * oy);
        }

        private static Function ConvertSinc(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 2, out var g)) return null;
            if (g[0] == g[2]) return null;  // no unique center to center it on
            return FoldDomainIntoSinc(g[0], g[1], g[2], g[3], x0, x1, y0, y1);
        }

        /// <summary>
        /// b scales the grip x distance to π, so the two grips sit π apart in the sinc argument.
        /// </summary>
        internal static Grasshopper2.Types.Functions.Standard.SincFunction FoldDomainIntoSinc(
            double ax, double ay, double bx, double by, double x0, double x1, double y0, double y1)
        {
            double dx = x1 - x0, dy = y1 - y0;
            double b = Math.PI / (bx - ax);
            double c = b * ax;
            // Amplitude is the height of the first grip above the second, and the second grip's y
            // becomes the baseline lifted by y0.
            return new Grasshopper2.Types.Functions.Standard.SincFunction(
                dy * (ay - by), b / dx, c + b * x0 / dx, y0 + dy * by);
        }

        private static Function ConvertConic(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 1, out var g)) return null;
            double b0 = g[0], b1 = g[1];
            // Equal weights fall back to the identity line stretched over the domain.
            if (b0 == b1) return FoldDomainIntoLine(1.0, 0.0, x0, x1, y0, y1);
            // Weights must lie strictly inside (1e-06, 0.999999); values at or near 0 or 1 are
            // rejected.
            if (b0 <= 1e-06 || b0 >= 0.999999) return null;
            if (b1 <= 1e-06 || b1 >= 0.999999) return null;
            // The conic runs from (x0, y0) to (x1, y1), so a reversed or zero-width x domain is
            // rejected here.
            if (x1 <= x0) return null;
            return new Grasshopper2.Types.Functions.Standard.ConicFunction(
                new Rhino.Geometry.Point2d(x0, y0), new Rhino.Geometry.Point2d(x1, y1),
                b0, b1, 0.0);
        }

        private static Function ConvertGaussian(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 4, out var g)) return null;
            // Center is the x of grip 0, amplitude the y of grip 1, and half-width half the x gap
            // between grips 2 and 3.
            double center = g[0], amplitude = g[3];
            double halfWidth = 0.5 * Math.Abs(g[4] - g[6]);
            if (halfWidth == 0.0) return null;
            if (amplitude == 0.0) return null;
            // Center and width scale by the domain width; amplitude is also multiplied by |dx|
            // before it is passed on.
            double dx = x1 - x0, dy = y1 - y0;
            var gaussian = new Grasshopper2.Types.Functions.Standard.GaussianFunction(
                x0 + center * dx, halfWidth * Math.Abs(dx), dy * amplitude * Math.Abs(dx));
            // A nonzero lower bound needs the baseline added back on.
            if (y0 == 0.0) return gaussian;
            return new Grasshopper2.Types.Functions.Standard.AdditionFunction(
                gaussian, new Grasshopper2.Types.Functions.ScalarFunction(y0));
        }

        private static Function ConvertPower(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 1, out var g)) return null;
            double b0 = g[0];
            double b1 = g[1];

            // Equal coordinates mean an exponent of 1, so the identity line over the domain is
            // used.
            if (b0 == b1) return FoldDomainIntoLine(1.0, 0.0, x0, x1, y0, y1);
            if (b0 <= 0.0 || b0 >= 1.0) return null;
            if (b1 <= 0.0 || b1 >= 1.0) return null;
            // The exponent makes x^e pass through the grip; for example, grip (0.5, 0.25) gives ln
            // 0.25 / ln 0.5 = 2.
            double exponent = Math.Log(b1) / Math.Log(b0);
            if (double.IsNaN(exponent) || double.IsInfinity(exponent)) return null;
            return FoldDomainIntoPower(exponent, x0, x1, y0, y1);
        }

        internal static Grasshopper2.Types.Functions.Standard.LinearMapFunction FoldDomainIntoPower(
            double exponent, double x0, double x1, double y0, double y1)
        {
            // x^exponent is built on the unit square and then linearly mapped so (0, 0) lands on
            // (x0, y0) and (1, 1) on (x1, y1).
            return new Grasshopper2.Types.Functions.Standard.LinearMapFunction(
                new Rhino.Geometry.Point2d(0.0, 0.0), new Rhino.Geometry.Point2d(1.0, 1.0),
                new Rhino.Geometry.Point2d(x0, y0), new Rhino.Geometry.Point2d(x1, y1),
                new Grasshopper2.Types.Functions.Standard.ExponentiationFunction(
                    new Grasshopper2.Types.Functions.IdentityFunction(),
                    new Grasshopper2.Types.Functions.ScalarFunction(exponent)));
        }

        private static Function ConvertSine(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 2, out var g)) return null;
            // Equal x values would make the division by bx - ax in FoldDomainIntoSine zero.
            if (g[0] == g[2]) return null;
            return FoldDomainIntoSine(g[0], g[1], g[2], g[3], x0, x1, y0, y1);
        }

        internal static Grasshopper2.Types.Functions.Standard.SineFunction FoldDomainIntoSine(
            double ax, double ay, double bx, double by, double x0, double x1, double y0, double y1)
        {
            double dx = x1 - x0, dy = y1 - y0;
            // The grips mark a crest and a trough: amplitude is half their y difference and offset
            // is their mean.
            double amplitude = 0.5 * (by - ay);
            double offset = 0.5 * (ay + by);
            // The grips sit half a period apart; for example, ax 0 and bx 0.5 give b = 2π, a
            // period of 1 in unit coordinates.
            double b = Math.PI / (bx - ax);
            // The π/2 shift places the first grip at the phase where the sine reaches ay.
            double c = b * ax + Math.PI / 2.0;
            return new Grasshopper2.Types.Functions.Standard.SineFunction(
                dy * amplitude, b / dx, c + b * x0 / dx, 0.0, y0 + dy * offset);
        }

        private static Function ConvertSineSummation(object graph, double x0, double x1, double y0, double y1)
        {
            if (!TryReadGrips(graph, 4, out var g)) return null;
            // Both grip pairs must have distinct x values, for the same reason as in ConvertSine.
            if (g[0] == g[2]) return null;
            if (g[4] == g[6]) return null;
            // Grips 0 and 1 form the first wave and grips 2 and 3 the second, and the sum is
            // returned.
            var first = FoldDomainIntoSine(g[0], g[1], g[2], g[3], x0, x1, y0, y1);
            // The second term carries no baseline of its own.
            var second = FoldDomainIntoSine(g[4], g[5], g[6], g[7], x0, x1, 0, y1 - y0);
            return new Grasshopper2.Types.Functions.Standard.AdditionFunction(first, second);
        }

        // Reads exactly count grips as interleaved x, y coordinates; fails on a different grip
        // count or any NaN coordinate.
        private static bool TryReadGrips(dynamic graph, int count, out double[] coordinates)
        {
            // The out value stays null on every failure path.
            coordinates = null;
            var grips = graph.Grips;
            if (grips is null) return false;
            // An exact count is needed because each converter reads fixed indices; infinite
            // coordinates are not checked here.
            if (grips.Count != count) return false;
            var output = new double[count * 2];
            for (int i = 0; i < count; i++)
            {
                double x = grips[i].X, y = grips[i].Y;
                if (double.IsNaN(x) || double.IsNaN(y)) return false;
                output[2 * i] = x;
                output[2 * i + 1] = y;
            }
            coordinates = output;
            return true;
        }

        // Maps the unit square to (x0, y0)-(x1, y1).
        internal static Rhino.Geometry.Transform UnitSquareTo(double x0, double x1, double y0, double y1)
        {
            // Example: with x 2..4 and y 1..3, the unit point (0.5, 0.5) maps to (3, 2).
            var transform = Rhino.Geometry.Transform.Identity;
            transform.M00 = x1 - x0;
            transform.M03 = x0;
            transform.M11 = y1 - y0;
            transform.M13 = y0;
            return transform;
        }

        // h(f) = a * (f - x0) * (y1 - y0) / (x1 - x0) + y0 + b * (y1 - y0), so the
        // intercept and slope live entirely in domain and are applied exactly.
        internal static Grasshopper2.Types.Functions.Standard.LinearFunction FoldDomainIntoLine(
            double a, double b, double x0, double x1, double y0, double y1)
        {
            double dy = y1 - y0, dx = x1 - x0;
            // Example: a = 1, b = 0 on x 2..4, y 1..3 gives slope 1 and intercept 1 - 2 = -1, so
            // h(2) = 1 and h(4) = 3.
            double slope = dy * a / dx;
            double intercept = y0 + dy * b - dy * a * x0 / dx;
            return new Grasshopper2.Types.Functions.Standard.LinearFunction(slope, intercept);
        }

        // Derives the graph size from the GH1 bounds, falling back to the default size when
        // the result would be too small.
        private static SizeF GraphSizeFor(SizeF grasshopper1Bounds)
        {
            // Example: bounds of 50 by 30 leave 16 by 8, which fails the 20-pixel minimum and
            // returns the default size.
            float width = grasshopper1Bounds.Width - 34f, height = grasshopper1Bounds.Height - 22f;
            return width > 20f && height > 20f ? new SizeF(width, height) : GraphMapperAttributes.DefaultSize;
        }
    }
}
