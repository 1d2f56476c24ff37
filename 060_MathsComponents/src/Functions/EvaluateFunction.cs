using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2.Types.Functions;

namespace MathsComponents.Functions
{
  /// <summary>
  /// Shows the use of a function to determine a value from a parameter. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-F22D-4676-ABAB-815AC85A7CB6")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class EvaluateFunction : Component
  {
    /// <summary>
    /// The rank is given as a cast integer rather than a named Rank member.
    /// </summary>
    public EvaluateFunction() : base(new Nomen("Evaluate Function", "Evaluate a function at a given parameter.", "Maths", "Function", 0, (Rank)43)) { }

    public EvaluateFunction(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The default function is a parabola, so the component gives a result even before a function
      // is connected.
      inputs.AddFunction("Function", "F", "Function to evaluate.").Set(new Grasshopper2.Types.Functions.Standard.ParabolaFunction());
      // x defaults to 0.
      inputs.AddNumber("Parameter", "x", "Evaluation parameter.").Set(0);
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Result", "f(x)", "Value of function at $x$.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Function f);
      access.GetItem(1, out double x);

      // f is the value read from input 0, with the parabola as the default.
      double y = f.Y(x);

      // NaN marks a point where the function is not defined. In that case a warning is raised and
      // nothing is written to the output, rather than passing NaN downstream.
      if (double.IsNaN(y))
      {
        // x is formatted with at least one decimal place and up to seven, so 2 shows as 2.0 and
        // 0.12345678 shows as 0.1234568.
        access.AddWarning("Undefined function.", $"Function {f.Nomen.Name}(x) is not defined at x={x:0.0######}.");
        return;
      }

      access.SetItem(0, y);
    }
  }
}
