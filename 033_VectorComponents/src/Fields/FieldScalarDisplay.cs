/*
 * Samples a field's scalar values on a grid spanning a rectangle and outputs one point per sample,
 * each with display metadata. The grid comes from FieldVectorDisplay's density and grid helpers. A
 * first pass evaluates every sample and records the finite range, which rescales an
 * automatic-bounds gradient. A second pass turns each value into a point symbol, size and colour,
 * and the points go out as one twig.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
namespace VectorComponents.Fields;

/// <summary>
/// Component that displays the scalar values of a field.
/// </summary>
[IoId("00000000-5cfe-4fc0-befa-1243af22edd4")]
[Author("ObleDor")]
public sealed class FieldScalarDisplay : Component {
    public FieldScalarDisplay() : base(new Nomen("Field Scalar Display", "Display a sampling of field " +
        "values within a rectangular boundary.", "Vector", "Field", 20)) {
    }
    public FieldScalarDisplay(IReader reader) : base(reader) {
    }

    protected override void AddInputs(InputAdder inputs) {
        inputs.AddField("Field", "Fl", "Field to sample.").Set(new SimplexVectorField());
        inputs.AddRectangle("Slice", "Sl", "Rectangular display boundary.")
          .Set(new Rhino.Geometry.Rectangle3d(Plane.WorldXY, 10.0, 10.0));
        inputs.AddInteger("Density", "Dn", "Number of samples per slice.", new UiInteger(1000, 1, 1000));
        inputs.AddFunction("Magnitude", "Mg", "Optional function for converting field magnitudes to dot radii.",
          Access.Item, Requirement.MayBeMissing);
        inputs.AddGradient("Gradient", "Gr", "Optional gradient to apply to scalar magnitude.", Access.Item,
          Requirement.MayBeMissing).Set(FieldVectorDisplay.LogarithmicGradient());
    }
    protected override void AddOutputs(OutputAdder outputs) {
        outputs.AddPoint("Scalars", "Sc", "Scalar display.", Access.Twig);
    }
    protected override void Process(IDataAccess access) {
        access.GetItem(0, out Field field);
        access.GetItem(1, out Rhino.Geometry.Rectangle3d slice);
        access.GetItem(2, out int density);
        access.GetItem(3, out Function? function);
        access.GetItem(4, out Gradient? display);
        // With no function supplied, LinearFunction(1.0, 0.0) maps values to radii.
        function ??= new LinearFunction(1.0, 0.0);
        FieldVectorDisplay.SamplingDensity(slice, density, out var nx, out var ny);
        var positions = FieldVectorDisplay.SamplingGrid(slice, nx, ny);
        var min = double.PositiveInfinity;
        var max = double.NegativeInfinity;
        var values = new double[positions.Length];
        for (var i = 0; i < positions.Length; i++) {
            // Cancellation is checked once every 100 samples rather than at each one.
            if (i % 100 == 0) {
                access.Solution.Token.ThrowIfCancellationRequested();
            }

            var value = field.ScalarAt(positions[i]);
            values[i] = value;
            // NaN and infinite values stay in values but are left out of min and max, so they
            // cannot stretch the gradient bounds.
            if (!double.IsNaN(value) && !double.IsInfinity(value)) {
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
        }

        if (display is not null) {
            // Only gradients with automatic bounds are remapped to the sampled range; a gradient
            // with fixed bounds is used as given.
            if (display.Mapping.HasAutomaticBounds) {
                display = display.RemapAutomatic(min, max);
            }
        }

        var pears = new List<Pear<Point3d>>(positions.Length);
        for (var i = 0; i < positions.Length; i++) {
            // The sign of the radius picks the symbol: negative gives PointStyle.Circle and
            // positive gives RoundSimple, both sized by the magnitude clipped to 4..500. For
            // example, a radius of 2 becomes size 4, and -600 becomes a Circle of size 500. A
            // radius of exactly zero adds no symbol or size entries.
            var radius = function.Y(values[i]);
            var meta = MetaData.Empty;
            if (radius < 0.0) {
                meta = meta.Add(StandardNames.Display.Symbol, (int)PointStyle.Circle);
                meta = meta.Add(StandardNames.Display.Size, (-radius).Clip(4.0, 500.0));
            } else if (radius > 0.0) {
                meta = meta.Add(StandardNames.Display.Symbol, (int)PointStyle.RoundSimple);
                meta = meta.Add(StandardNames.Display.Size, radius.Clip(4.0, 500.0));
            }

            if (display is not null) {
                // The colour is looked up with the raw sampled value in the possibly remapped
                // gradient.
                meta = meta.Add(StandardNames.Display.Colour, display.ColourAt(values[i]));
            }

            var pear = Garden.Pear(positions[i], meta);
            pears.Add(pear);
        }

        // Points keep the grid order of positions, one per sample.
        access.SetTwig(0, Garden.TwigFromPears(pears));
    }
}
