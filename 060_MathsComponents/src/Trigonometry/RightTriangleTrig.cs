/*
 * Solves a right triangle whose right angle sits at corner A. Any subset of angles B and C and
 * edges AB, BC and CA may be given; each missing one becomes NaN in a FlatTriangleTrigonometry,
 * which is then validated, solved and read back. Input errors stop the run, while partial
 * solutions still output every value that became known and add a warning. Custom attributes
 * replace the component body with a triangle diagram.
 */
using System.Linq;
using Grasshopper2.Components;
using GrasshopperIO;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-7dea-4a27-948d-e9a37c71183a"), Author("ObleDor")]
  public sealed class RightTriangleTrig : Component
  {
    public RightTriangleTrig() : base(new Nomen("Right Triangle Trig", "Solve the missing properties of a right triangle, based on the known properties.",
        "Maths", "Trig", 30, Rank.Obscure)) { }
    public RightTriangleTrig(IReader reader) : base(reader) { }
    /// <summary>
    /// Swaps in attributes that draw a fixed-width triangle diagram instead of the normal component
    /// body.
    /// </summary>
    protected override IAttributes CreateAttributes() => new  RightTriangleTrigAttributes(this);

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddAngle("Angle B", "B", "Optional angle of the triangle B corner.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
      inputs.AddAngle("Angle C", "C", "Optional angle of the triangle C corner.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
      inputs.AddNumber("Edge AB", "ab", "Optional length of the triangle AB edge.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
      inputs.AddNumber("Edge BC", "bc", "Optional length of the triangle BC edge.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
      inputs.AddNumber("Edge CA", "ca", "Optional length of the triangle CA edge.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);

    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddAngle("Angle B", "B", "Solved angle of the triangle B corner.", Grasshopper2.Parameters.Access.Item);
      outputs.AddAngle("Angle C", "C", "Solved angle of the triangle C corner.", Grasshopper2.Parameters.Access.Item);
      outputs.AddNumber("Edge AB", "ab", "Solved length of the triangle AB edge.", Grasshopper2.Parameters.Access.Item);
      outputs.AddNumber("Edge BC", "bc", "Solved length of the triangle BC edge.", Grasshopper2.Parameters.Access.Item);
      outputs.AddNumber("Edge CA", "ca", "Solved length of the triangle CA edge.", Grasshopper2.Parameters.Access.Item);
    }
    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      bool hB = access.GetItem(0, out Angle b);
      bool hC = access.GetItem(1, out Angle c);
      bool hAB = access.GetItem(2, out double ab);
      bool hBC = access.GetItem(3, out double bc);
      bool hCA = access.GetItem(4, out double ca);
      // A is fixed at a right angle, so BC, opposite A, is the hypotenuse. For example, B = 30°
      // with BC = 2 implies C = 60°, CA = 1 and AB ≈ 1.732. NaN marks each value still to be
      // found.
      FlatTriangleTrigonometry tt = new FlatTriangleTrigonometry()
      {
        A = Grasshopper2.Maths.HalfPi,
        B = hB ? b.Radians : double.NaN,
        C = hC ? c.Radians : double.NaN,
        AB = hAB ? ab : double.NaN,
        BC = hBC ? bc : double.NaN,
        CA = hCA ? ca : double.NaN
      };
      bool valid = true;
      // Every validation message is reported before returning, so all input problems show at once
      // instead of only the first.
      foreach (string error in tt.Validate()) { access.AddError("Invalid Input", error); valid = false; }
      if (!valid) return;
      int solved = tt.Solve();
      // There are six values in total: A, B, C and the three edges. Fewer than six known after
      // Solve leaves the triangle partly open, and solved distinguishes "nothing deduced" from
      // "partly deduced".
      if (tt.KnownValues < 6)
      {
        if (solved == 0) access.AddWarning("Unsolveable Inputs", "No unknown properties could be deduced from the given inputs.");
        else  access.AddWarning("Underconstrained Inputs", "Not all triangle properties could be deduced from the given inputs.");
      }
      // A given angle is sent back unchanged so it keeps its own unit. Only a solved angle is
      // built from radians and passed through Angle.MatchUnit with AngleKind.Degree.
      if (hB) access.SetItem(0, b);
      else if (tt.HasB) access.SetItem(0, Angle.MatchUnit(Angle.FromRadians(tt.B), AngleKind.Degree));
      if (hC) access.SetItem(1, c);
      else if (tt.HasC) access.SetItem(1, Angle.MatchUnit(Angle.FromRadians(tt.C), AngleKind.Degree));
      // An edge is output whenever it is known, whether given or solved, and its output stays
      // empty otherwise.
      if (tt.HasAB) access.SetItem(2, tt.AB);
      if (tt.HasBC) access.SetItem(3, tt.BC);
      if (tt.HasCA) access.SetItem(4, tt.CA);
    }

  }

}
