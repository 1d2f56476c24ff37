/*
 * Builds three blend functions from one pair of limit points and puts them on three outputs.
 * Process reads the four numbers and pairs them into the points (X0, Y0) and (X1, Y1). It then
 * passes that pair to a BlendFunction of kind SmoothStep, SmootherStep and SmoothestStep, one kind
 * per output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;


namespace MathsComponents.Functions;


/// <summary>
/// Create a smothstep functions in degree 3, 5, and 7. 🦗
/// </summary>
[IoId("00000000-b2c7-4e24-96d7-354c5b174105")]
[Author("ObleDor")]
public sealed class SmoothStepFunction : Component
{
  /// <summary>
  /// Default constructor for a smoothstep component.
  /// </summary>
  public SmoothStepFunction() : base(new Nomen("Smoothstep Function", "Create the three types of smoothstep function out of given limits.", "Maths", "Function", 1, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public SmoothStepFunction(IReader reader) : base(reader) { }
  
  /// <summary>
  /// With the defaults, the two limit points are (0, 0) and (1, 1).
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("First X", "X0", "Transition from constant values to smoothstep curve.").Set(0.0);
    inputs.AddNumber("Second X", "X1", "Transition from constant values to smoothstep curve.").Set(1.0);
    inputs.AddNumber("First Y", "Y0", "Elevation at first transition.").Set(0.0);
    inputs.AddNumber("Second Y", "Y1", "Elevation at second transition.").Set(1.0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // The output order matters: Process writes indices 0, 1 and 2, which land on S3, S5 and S7 in
    // that order.
    outputs.AddFunction("Smooth Function", "S3", "Smoothstep function with degree 3 on the given limits.");
    outputs.AddFunction("Smoother Function", "S5", "Smootherstep function with degree 5 on the given limits.");
    outputs.AddFunction("Smoothest Function", "S7", "Smootheststep function with degree 7 on the given limits.");
  }

  /// <summary>
  /// The input indices follow the order in AddInputs. So index 1 is X1 and index 2 is Y0: both X
  /// values come first, then both Y values.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double x0);
    access.GetItem(1, out double x1);
    access.GetItem(2, out double y0);
    access.GetItem(3, out double y1);

    // Each output gets its own point array built from the same two points, which keep input order
    // and are not sorted by x.
    access.SetItem(0, new Grasshopper2.Types.Functions.Standard.BlendFunction(Grasshopper2.Types.Functions.Standard.BlendFunction.Kind.SmoothStep,
      new Point2d[] { new(x0, y0), new(x1, y1) }));
    access.SetItem(1, new Grasshopper2.Types.Functions.Standard.BlendFunction(Grasshopper2.Types.Functions.Standard.BlendFunction.Kind.SmootherStep,
      new Point2d[] { new(x0, y0), new(x1, y1) }));
    access.SetItem(2, new Grasshopper2.Types.Functions.Standard.BlendFunction(Grasshopper2.Types.Functions.Standard.BlendFunction.Kind.SmoothestStep,
      new Point2d[] { new(x0, y0), new(x1, y1) }));
  }
}
