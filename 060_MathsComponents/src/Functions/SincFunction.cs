using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;


namespace MathsComponents.Functions;


/// <summary>
/// Create a sinc function with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-2bb5-41eb-9360-777fc172e14f")]
[Author("ObleDor")]
public sealed class SincFunction : Component
{
  /// <summary>
  /// Default constructor for a sinc component.
  /// </summary>
  public SincFunction() : base(new Nomen("Sinc Function", "Create a sinus cardinalis function in the form $f(x) = a·sin(fx-o)/x+c$.", "Maths", "Function", 2, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public SincFunction(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Amplitude", "a", "Amplitude of sinc wave.").Set(1);
    // Frequency is a multiple of 2π, so f=1 gives one full period per unit of x.
    inputs.AddNumber("Frequency", "f", "Frequency of sinc wave, as a multiple of $2π$.").Set(1);
    inputs.AddNumber("Offset", "o", "Horizontal offset of sinc wave.").Set(0);
    inputs.AddNumber("Constant", "c", "Vertical offset of sinc wave.").Set(0);
  }
  protected override void AddOutputs(OutputAdder outputs) => outputs.AddFunction("Result", "Fn", "Sinc function in the form $f(x) = a·sin(fx-o)/x+c$.");

  protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.SincFunction));

  protected override void Process(IDataAccess access)
  {
    // Inputs are read by index, so this order must match the order in AddInputs.
    access.GetItem(0, out double amplitude);
    access.GetItem(1, out double frequency);
    access.GetItem(2, out double offset);
    access.GetItem(3, out double constant);
    // Arguments go in the constructor's order (amplitude, frequency, offset, constant); swapping
    // two numbers of the same type would still compile but give a different curve.
    access.SetItem(0, new Grasshopper2.Types.Functions.Standard.SincFunction(amplitude, frequency, offset, constant));
  }
}
