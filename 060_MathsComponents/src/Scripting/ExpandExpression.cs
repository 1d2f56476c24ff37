using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Expressions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;


namespace MathsComponents.Scripting;


/// <summary>
/// Expand Grasshopper2 expressions into compilable C-style code. 🦗
/// </summary>
[IoId("00000000-8dd5-4b8e-b2fb-cf6b8f1084e4")]
[Author("ObleDor")]
public sealed class ExpandExpression : Component
{
  /// <summary>
  /// Default constructor for an expression expand component.
  /// </summary>
  public ExpandExpression() : base(new Nomen("Expand Expression", "Expand an expression into compilable code.", "Maths", "Script", 0, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public ExpandExpression(IReader reader) : base(reader) { }
  
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddText("Expression", "Ex", "Expression code to expand.").Set("sin(x+1)");
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddText("Code", "Cd", "Compilable code which is logically equivalent to the expression.");
    outputs.AddText("Undeclareds", "Ud", "Undeclared variables in expression. These must either resolve to an expression argument or a global value.", Access.Twig);
    outputs.AddText("Message", "Ms", "Error message in case of expansion failure.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out string text);
    var ex = Expression.TryCreate(text, out string message);
    // Code is produced even when parsing fails, using a best-effort C# conversion of the raw text.
    string code = ex?.CompilerCode ?? ExpressionCs.TryCSharpifyAsBestAsPossible(text);
    access.SetItem(0, code);
    // The message is written in every case; it holds the parse error when there is one.
    access.SetItem(2, message);
    // Without a parsed expression, undeclared variables cannot be known, so an empty list is
    // output.
    if (ex is null)
      access.SetTwig(1, Garden.TwigEmpty<string>());
    else
      access.SetTwig(1, Garden.TwigFromList(ex.Undeclareds));
  }
}
