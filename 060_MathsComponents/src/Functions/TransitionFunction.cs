using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Functions;


/// <summary>
/// Create a transition function with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-42f4-4057-8547-a462bd5095d6")]
[Author("ObleDor")]
public sealed class TransitionFunction : Component
{
  /// <summary>
  /// Default constructor for a transition component.
  /// </summary>
  public TransitionFunction() : base(new Nomen("Transition Function", "Transition between two functions.", "Maths", "Function", 5, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public TransitionFunction(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults blend a linear function into a cosine so the component gives output with
    // nothing connected.
    inputs.AddFunction("First Function", "Fa", "Function to transition from.").Set(new Grasshopper2.Types.Functions.Standard.LinearFunction());
    inputs.AddFunction("Second Function", "Fb", "Function to transition to.").Set(new Grasshopper2.Types.Functions.Standard.CosineFunction());
    // The blend parameter is itself a function; the constant 0.5 is set as its default value.
    inputs.AddFunction("Transition Function", "Ft", "Transition parameter which controls the blending.").Set(0.5);
  }
  protected override void AddOutputs(OutputAdder outputs) => outputs.AddFunction("Result", "Fn", "Transition function.", Access.Item);

  protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.TransitionFunction));

  /// <summary>
  /// The three functions are passed on as they are; how the blend weights them is left to
  /// TransitionFunction.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Function f);
    access.GetItem(1, out Function g);
    access.GetItem(2, out Function t);
    access.SetItem(0, new Grasshopper2.Types.Functions.Standard.TransitionFunction(f, g, t));
  }
}
