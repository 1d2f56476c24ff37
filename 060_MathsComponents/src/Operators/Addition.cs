/*
 * Adds any number of optional tree inputs. Users can add or remove inputs, but at least one is
 * always kept. After each change, VariableParameterMaintenance re-imposes tree access, the
 * may-be-missing requirement and letter names. Process drops missing or empty trees and folds the
 * rest left to right through Arithmetic.ApplyBulk.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;

namespace MathsComponents.Operators;

[IoId("00000000-a9e2-4ef6-a4d8-a8f87f93757f")]
[Author("ObleDor")]
public sealed class Addition : Component
{
  public Addition()
    : base(
      new Nomen("Addition"
        , "Add two or more values together."
        , "Maths"
        , "Operator"
        , 1
        , Rank.Normal
        , "op0"
      )
    ) { }

  public Addition(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    // Names are left blank here because VariableParameterMaintenance assigns them.
    inputs.AddGeneric("", "", "", Access.Tree, Requirement.MayBeMissing);
    inputs.AddGeneric("", "", "", Access.Tree, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Sum", "Sm", "Summation result.", Access.Tree);
  }

  protected override IIcon IconInternal => AbstractIcon.FromResource("Addition", typeof(Maths));

  public override bool CanCreateParameter(Side side, int index) => side == Side.Input;

  public override bool CanRemoveParameter(Side side, int index) => side == Side.Input && Parameters.InputCount > 1;

  public override void DoCreateParameter(Side side, int index, ActionList undo)
    => Parameters.AddInput(new GenericParameter(Nomen.Empty, Access.Tree) { Requirement = Requirement.MayBeMissing }, undo);

  public override void VariableParameterMaintenance()
  {
    foreach (var param in Parameters.Inputs)
    {
      if (param.Access != Access.Tree)
      {
        (param as AbstractParameter)?.OverrideAccess(Access.Tree);
      }
      param.Requirement = Requirement.MayBeMissing;
      // Every fallback name is cleared before the renaming loop, so old letters do not influence
      // the unique names handed out below.
      param.FallbackName = null;
    }
    for (int i = 0; i < Parameters.InputCount; i++)
    {
      var param = Parameters.Input(i);
      string letter = Parameters.CreateUniqueInputName("{0}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
      param.FallbackName = letter;
      // Each input gets a letter name and an ordinal description, such as "Optional third value
      // for addition." for the third input.
      param.ModifyNameAndInfo("Value " + letter, "Optional " + (i + 1).ToEnglishOrdinal().ToLowerInvariant() + " value for addition.");
    }
  }

  protected override void Process(IDataAccess access) 
  {
    var inTrees = new List<ITree>();
    for (int i = 0; i < access.CountIn; i++)
    {
      // Missing, null and path-less trees are skipped, so an empty input neither blocks the sum
      // nor counts as zero.
      if (access.GetITree(i, out ITree inTree) && inTree is not null && inTree.PathCount > 0)
      {
        inTrees.Add(inTree);
      }
    }
    switch (inTrees.Count)
    {
      case 0: return;
      // A single tree is passed through unchanged, and with trees A, B and C the result is (A + B)
      // + C.
      case 1: access.SetTree(0, inTrees[0]); return;
      default:
        ITree total = inTrees[0];
        for (int i = 1; i < inTrees.Count; i++)
        {
          total = Arithmetic.ApplyBulk(Arithmetic.Operation.Add, total, inTrees[i], access.Solution.Token);
        }
        access.SetTree(0, total);
        return;
    }
  }
}
