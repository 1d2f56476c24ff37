using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;


namespace MathsComponents.Functions;


/// <summary>
/// Create a generic sinusoid function with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-0083-49de-9ea7-97dca8413344")]
[Author("ObleDor")]
public sealed class SineFunction : Component
{
  /// <summary>
  /// Default constructor for a sine function component.
  /// </summary>
  public SineFunction() : base(new Nomen("Sine Function", "Create a sine function in the form $f(x) = a·sin(fx-o)+(sx+c)$.", "Maths", "Function", 2, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public SineFunction(IReader reader) : base(reader) { }

  /// <summary>
  /// Five inputs, read by index in Process; adding or reordering one here means updating every
  /// GetItem index below it.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Amplitude", "a", "Amplitude of sine wave.").Set(1);
    inputs.AddNumber("Frequency", "f", "Frequency of sine wave, as a multiple of $2π$.").Set(1);
    inputs.AddNumber("Offset", "o", "Horizontal offset of sine wave.").Set(0);
    // Slope and constant give a tilted axis sx+c about which the wave oscillates, so s=0 and c=0
    // give an untilted sine about zero.
    inputs.AddNumber("Slope", "s", "Slope of central axis.").Set(0);
    inputs.AddNumber("Constant", "c", "Intercept of central axis.").Set(0);
  }
  protected override void AddOutputs(OutputAdder outputs) => outputs.AddFunction("Result", "Fn", "Tilted sine function in the form $f(x) = a·sin(fx-o)+(sx+c)$.");

  protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.SineFunction));

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double amplitude);
    access.GetItem(1, out double frequency);
    access.GetItem(2, out double offset);
    access.GetItem(3, out double slope);
    access.GetItem(4, out double constant);
    // The argument order must match the constructor (amplitude, frequency, offset, slope,
    // constant) because all five are doubles and a swap still compiles.
    access.SetItem(0, new Grasshopper2.Types.Functions.Standard.SineFunction(amplitude, frequency, offset, slope, constant));
  }
}
