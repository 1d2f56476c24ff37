/*
 * Grasshopper component that returns the Tube filling the hole of another Tube, using the tube's
 * own Interior property. It warns on solid input but still produces an output.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

#pragma warning disable CA1861
#pragma warning disable GH2001

namespace SurfaceComponents.Tubes
{
  [IoId("00000000-4ce7-4acc-8015-f115d6b588ff")]
  [Author("JDoe")]
  public sealed class InnerTube : Component
  {
    public InnerTube() : base(new Nomen("Inner Tube", "Create a tube which exactly fills up the interior hole of another tube.", "Surface", "Primitive", 41, Rank.Normal))
    {
    }

    public InnerTube(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default has a wall of 0.5 and a radius of 1, so it has a hole to fill.
      inputs.AddTube("Outer Tube", "To", "Outer tube with hole.").Set(new Tube(Plane.WorldXY, 2, 1, 0, 0.5));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Inner Tube", "Ti", "Inner tube which exactly fills the hole in the outer tube.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Tube outer);
      // A solid tube only raises a warning and does not stop Process, so outer.Interior is still
      // output for it.
      if (outer.IsSolid)
      {
        access.AddWarning("Solid tube.", "Solid tubes do not have interior holes.");
      }
      
      access.SetItem(0, outer.Interior);
    }
  }
}
