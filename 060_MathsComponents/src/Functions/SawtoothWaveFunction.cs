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
/// Create a sawtooth function with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-4991-494c-8cc4-e0c8a9155e1e")]
[Author("ObleDor")]
public sealed class SawtoothWaveFunction : Component
{
  /// <summary>
  /// Default constructor for a sawtooth function component.
  /// </summary>
  public SawtoothWaveFunction() : base(new Nomen("Sawtooth Function", "Create a sawtooth wave function.", "Maths", "Function", 2, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public SawtoothWaveFunction(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // Width and height are relative to the offsets; Process turns them into absolute end
    // coordinates.
    inputs.AddNumber("Horizontal Offset", "x", "Start of central tooth.").Set(0);
    inputs.AddNumber("Vertical Offset", "y", "Elevation of central tooth.").Set(0);
    inputs.AddNumber("Width", "w", "Width of teeth.").Set(1);
    inputs.AddNumber("Height", "h", "Height of teeth.").Set(1);
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddFunction("Result", "Fn", "Sawtooth function.");
  }

  protected override IIcon IconInternal => AbstractIcon.FromResource(nameof(SawtoothWaveFunction), typeof(Grasshopper2.Maths));

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double x);
    access.GetItem(1, out double y);
    access.GetItem(2, out double w);
    access.GetItem(3, out double h);
    // The second corner is the start plus the size, so x=0, y=0, w=1, h=1 gives a tooth from (0,0)
    // to (1,1). A negative width or height is passed through unchanged.
    access.SetItem(0, new SawToothFunction(x, y, x + w, y + h));
  }
}
