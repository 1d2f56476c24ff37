/*
 * Turns a list of two-dimensional samples and an algorithm choice into an interpolating Function.
 * The samples input uses twig access, so Process receives a whole list per call rather than one
 * point at a time. It passes the list's non-null items and the chosen algorithm to the library
 * InterpolationFunction.
 */
#pragma warning disable CA1812

using System.Collections.Generic;

using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Data;

namespace MathsComponents.Functions;

[IoId("00000000-dd54-465d-8f07-eb7552371381")]
[Author("ObleDor")]
public sealed class InterpolationFunction : Component
{
    public InterpolationFunction()
      : base(new Nomen("Interpolation Function", "Create a function which interpolates a collection of $(x,y)$ samples.", "Maths", "Function", 2, Rank.Vital))
    {
    }

    public InterpolationFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // Three default samples (0,0), (1,0) and (2,1) give a usable curve before any data is
        // connected; the algorithm defaults to Linear.
        inputs.AddUvPoint("Samples", "Sm", "Two-dimensional samples to interpolate.", Grasshopper2.Parameters.Access.Twig).Set(new Point2d(0.0, 0.0), new Point2d(1.0, 0.0), new Point2d(2.0, 1.0));
        inputs.AddEnum("Algorithm", "Al", "Interpolation algorithm to use.", Grasshopper2.Types.Functions.Standard.InterpolationAlgorithm.Linear);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Function", "Fn", "Interpolation function through a set of samples.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.InterpolationFunction));

    protected override void Process(IDataAccess access)
    {
        access.GetTwig<Point2d>(0, out Twig<Point2d> points);
        access.GetItem(1, out Grasshopper2.Types.Functions.Standard.InterpolationAlgorithm algorithm);

        // NonNullItems leaves out null entries from the twig, so empty slots never reach the
        // interpolator.
        Function IntFunc = new Grasshopper2.Types.Functions.Standard.InterpolationFunction(algorithm, points.NonNullItems);
        access.SetItem(0, IntFunc);
    }
}
