/*
 * Evaluates a text expression against a variable list of argument inputs. Input 0 holds the
 * expression, and every input from index 1 on is an argument. Each argument is bound into a
 * resolver, built from the document globals, under its user name. Item access binds one value or
 * null; twig or tree access binds the twig's items as an array. When any result is an array,
 * PostProcessTree grafts the output tree so that each array becomes its own twig.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;


namespace MathsComponents.Scripting;


/// <summary>
/// Evaluate expressions with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-f103-4832-a7e8-4a187fcbd067")]
[Author("ObleDor")]
public sealed class EvaluateExpression : Component
{
  /// <summary>
  /// Default constructor for an expression component.
  /// </summary>
  public EvaluateExpression() : base(new Nomen("Evaluate Expression", "Evaluate an expression for given arguments.", "Maths", "Script", 0, Rank.Obscure)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public EvaluateExpression(IReader reader) : base(reader) { }
  
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddText("Expression", "Ex", "Expression to evaluate.").Set("sin(x) + cos(y)");
    // The two default arguments start with blank names; VariableParameterMaintenance fills them
    // in.
    inputs.AddGeneric("", "", "").Set(0.5);
    inputs.AddGeneric("", "", "").Set(0.0);
    inputs[1].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    inputs[2].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Result", "Rs", "Result of expression.", Access.Item);
  }

  /// <summary>
  /// Only inputs can be added, and only at index 1 or later, so the expression input always stays
  /// first.
  /// </summary>
  public override bool CanCreateParameter(Side side, int index)
  {
    if (side == Side.Output)
      return false;
    else if (index < 1)
      return false;
    else
      return true;
  }
  /// <summary>
  /// Removal follows the same rule, so neither the expression input nor the output can be removed.
  /// </summary>
  public override bool CanRemoveParameter(Side side, int index)
  {
    if (side == Side.Output)
      return false;
    else if (index < 1)
      return false;
    else
      return true;
  }
  public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
  {
    // New arguments start as item access. VariableParameterMaintenance then widens their access
    // variability to match the default arguments.
    var p = new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Item);
    Parameters.AddInput(p, index, undo);
  }
  public override void VariableParameterMaintenance()
  {
    // The loop starts at 1 to skip the expression input.
    for (int i = 1; i < Parameters.InputCount; ++i)
    {
      IParameter p = Parameters.Input(i);
      string ord = i.ToEnglishOrdinal();
      p.AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
      p.ModifyNameAndInfo($"{ord} Argument", $"{ord} argument for expression.");
      // Only blank user names are replaced, so a user's renaming survives. The candidate letters
      // begin x, y, z, which matches the variables of the default expression.
      if (string.IsNullOrEmpty(p.UserName)) p.UserName = Parameters.CreateUniqueInputName("{0}", "xyzuvwabcdefghijklmnopqrst");
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out string text);
    Expression? ex = Expression.TryCreate(text, out string message);
    // If parsing fails, the parser message is reported and no result is set.
    if (ex is null) { access.AddError("Invalid Expression", message); return; }
    Resolver resolver = Document.Globals.CreateResolver(this, access.Solution, access.Callstack.Pop());
    for (int i = 1; i < access.CountIn; ++i)
    {
      string id = Parameters.Input(i).UserName;
      // This checks the access chosen for this solution, since each argument may run as item, twig
      // or tree.
      if (Parameters.Input(i).Access == Access.Item)
      {
        access.GetIPear(i, out var pear);
        if (pear is null)
        {
          // A missing item is still bound, as null, so the name stays declared in the resolver.
          resolver = resolver.Append(id, null);
        }
        else
        {
          resolver = resolver.Append(id, pear.Item);
        }
      }
      else
      {
        // Twig and tree access both take this branch and bind all the twig's items as one array.
        access.GetITwig(i, out var twig);
        resolver = resolver.Append(id, twig.Items.ToArray());
      }
    }
    object? value = ex.Evaluate(resolver);
    access.SetItem(0, value);
  }

  protected override ITree PostProcessTree(ITree tree, int index, Solution solution)
  {
    // Example: the results 5 and the array [1, 2, 3] trigger grafting. After that, the 5 sits
    // alone in its twig and the array becomes a twig of three items.
    bool shouldGraft = false;
    foreach (object obj in tree.NonNullItems)
      if (obj is Array) { shouldGraft = true; break; }

    if (shouldGraft)
    {
      tree = tree.Graft();
      ITwig[] twigs = new  ITwig[tree.PathCount];
      for (int i = 0; i < tree.PathCount; ++i)
      {
        ITwig twig = tree.Twigs[i];
        if (twig.ItemCount == 1)
        {
          var item = twig.ItemAt(0);
          if (item is Array array)
          {
            twig = Garden.ITwigFromList(array);
          }
        }
        twigs[i] = twig;
      }
      // The tree is rebuilt with the grafted paths, and each twig is either untouched or expanded.
      tree = Garden.ITreeFromITwigs(tree.Paths, twigs);
    }
    return tree;
  }
}
