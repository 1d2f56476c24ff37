/*
 * Generates a uniform NURBS knot vector from a control point count, a degree and two flags. The
 * inputs are first clamped, and for clamped (non-periodic) vectors the degree is limited to one
 * less than the point count. The vector then holds degree + count − 1 knots. Periodic vectors are
 * evenly spaced throughout; clamped ones repeat the end values. Optionally the knots are rescaled
 * to span exactly 0 to 1.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-1592-43df-b724-61518c31c788")]
  [Author("ObleDor")]
  public sealed class UniformKnotVector : Component
  {
    public UniformKnotVector() : base(new Nomen("Uniform Knot Vector", "Create a uniform knot vector for NURBS curves and surfaces.", "Curve", "Freeform", 1, Rank.Normal))
    {
    }

    public UniformKnotVector(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Point Count", "Cn", "Control point count.", new UiInteger(5, 2, 200));
      inputs.AddInteger("Degree", "Dg", "NURBS degree.", new UiInteger(3, 1, 11));
      inputs.AddBoolean("Periodic", "Pr", "True for periodic geometry, false for clamped geometry.").Set(false);
      inputs.AddBoolean("Normalised", "Nr", "True for normalised knots, false for integral knots.").Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Knots", "Kn", "NURBS knot vector.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<int>(0, out var ptC);
      access.GetItem<int>(1, out var degr);
      access.GetItem<bool>(2, out var periodic);
      access.GetItem<bool>(3, out var unit);

      access.RectifyDomain(ref ptC, (2, 100000), "control point count");
      access.RectifyDomain(ref degr, (1, 11), "degree");
      // A clamped curve needs more control points than its degree, so a degree of 5 with 4 points
      // becomes 3.
      if (!periodic)
        access.RectifyDomain(ref degr, (1, ptC - 1), "degree");

      var kCount = degr + ptC - 1;
      var knots = new double[kCount];

      // Create array with or without multiple end knots
      if (periodic)
      {
        for (int i = 0; i < knots.Length; i++)
        {
          // The knots are offset so that index degr − 1 is 0. For degree 3 with 5 points (7 knots)
          // this gives −2, −1, 0, 1, 2, 3, 4.
          knots[i] = i - degr + 1;
        }
      }
      else
      {
        int k = 0;
        for (int i = 0; i < knots.Length; i++)
        {
          // k only increases for indices degr through kCount − degr, so each end repeats its value
          // degr times. Degree 3 with 5 points gives 0,0,0,1,2,2,2. Since kCount − degr = ptC − 1
          // ≥ degr, at least one step always happens.
          if (i >= degr && i <= kCount - degr)
            k++;

          knots[i] = k;
        }
      }

      // Normalise to [0, 1]
      if (unit)
      {
        // First and last always differ, so the division is defined. The ends are set exactly to 0
        // and 1 to avoid rounding. For example, 0,0,0,1,2,2,2 becomes 0,0,0,0.5,1,1,1.
        var min = knots[0];
        var max = knots.Last();
        knots[0] = 0.0;
        for (int i = 1; i < knots.Length - 1; i++)
        {
          knots[i] = (knots[i] - min) / (max - min);
        }

        knots[kCount - 1] = 1.0;
      }

      access.SetTwig(0, knots);
    }
  }
}
