/*
 * Fixed two-input addition, marked Obsolete and sharing its Nomen with Addition. It sums inputs A
 * and B as whole trees with one Arithmetic.ApplyBulk call and the solution's cancellation token.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;

namespace MathsComponents.Operators;

[IoId("00000000-4b09-48ad-8e17-7bf15f340f08")]
[Author("ObleDor")]
[Obsolete]
public sealed class AdditionOld : Component
{
  public AdditionOld()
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

  public AdditionOld(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    // Both inputs may be missing, so the component still runs with one or neither connected.
    inputs.AddGeneric("Value A", "A", "First value for addition.", Access.Tree, Requirement.MayBeMissing);
    inputs.AddGeneric("Value B", "B", "Second value for addition.", Access.Tree, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Sum", "Sm", "Summation result.", Access.Tree);
  }

  protected override IIcon IconInternal => AbstractIcon.FromResource("Addition", typeof(Maths));

  protected override void Process(IDataAccess access) 
  {
    // Unlike Addition, this passes both trees to ApplyBulk whether or not they were retrieved. The
    // result is written straight to the output.
    access.GetITree(0, out var a);
    access.GetITree(1, out var b);
    var result = Arithmetic.ApplyBulk(Arithmetic.Operation.Add, a, b, access.Solution.Token);
    access.SetTree(0, result);
  }
}
