using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;


namespace MathsComponents.Functions;


/// <summary>
/// Create a triangle wave function with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-ac21-467d-9d45-300dc5bd20b1")]
[Author("ObleDor")]
public sealed class TriangleWaveFunction : Component
{
  /// <summary>
  /// Default constructor for wave function component.
  /// </summary>
  public TriangleWaveFunction() : base(new Nomen("Triangle Function", "Create a triangle wave function.", "Maths", "Function", 2, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public TriangleWaveFunction(IReader reader) : base(reader) { }
  
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Horizontal Offset", "x", "Start of central triangle.").Set(0);
    inputs.AddNumber("Vertical Offset", "y", "Elevation of central triangle.").Set(0);
    // The default width is 2 here, while the sawtooth uses 1.
    inputs.AddNumber("Width", "w", "Width of triangle units.").Set(2);
    inputs.AddNumber("Height", "h", "Height of triangle units.").Set(1);
    // The UI offers values from 0 to 1 with three decimals and a default of 0.5.
    inputs.AddNumber("Ratio", "r", "Transition ratio from up to down within triangle.", new UiNumber(3, 0.5m, 0m, 1m));
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddFunction("Result", "Fn", "Triangle wave function.");
  }

  protected override IIcon IconInternal => AbstractIcon.FromResource(nameof(TriangleWaveFunction), typeof(Grasshopper2.Maths));

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double x);
    access.GetItem(1, out double y);
    access.GetItem(2, out double w);
    access.GetItem(3, out double h);
    access.GetItem(4, out double r);
    // Unlike the sawtooth, width and height are passed as sizes rather than end coordinates. The
    // ratio is clipped to [0,1] because a wired input can bypass the UI limits, so 1.4 becomes 1.
    access.SetItem(0, new TriangleFunction(x, y, w, h, r.Clip(0, 1)));
  }
}
