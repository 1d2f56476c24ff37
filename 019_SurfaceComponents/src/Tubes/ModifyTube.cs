/*
 * Grasshopper component that rebuilds a Tube with any of its height, two radii and wall thickness
 * replaced. Process starts from the input tube's values and overwrites only those whose optional
 * input is present. It then constructs a new Tube on the original plane.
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
  [IoId("00000000-36ae-44dc-a8b9-2cfdad6a6017")]
  [Author("JDoe")]
  public sealed class ModifyTube : Component
  {
    public ModifyTube() : base(new Nomen("Modify Tube", "Modify various properties of a tube shape.", "Surface", "Primitive", 41, Rank.Normal))
    {
    }

    public ModifyTube(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTube("Tube", "Tb", "Tube to modify.").Set(new Tube(Plane.WorldXY, 2, 1, 1, double.PositiveInfinity));
      // MayBeMissing lets GetItem return false instead of blocking the solve, which is how an
      // omitted value is detected below.
      inputs.AddNumber("Height", "Hg", "New height. Omit this value to retain the original height.", Access.Item, Requirement.MayBeMissing);
      inputs.AddNumber("Radius 1", "R1", "New radius at base plane. Omit this value to retain the original radius.", Access.Item, Requirement.MayBeMissing);
      inputs.AddNumber("Radius 2", "R2", "New radius at height. Omit this value to retain the original radius.", Access.Item, Requirement.MayBeMissing);
      inputs.AddNumber("Wall", "Wa", "New wall thickness. Omit this value to retain the original wall thickness.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Tube", "Tb", "Tube with modified properties.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Tube tube);
      // The original values are read first so that any omitted input keeps its old value.
      double height = tube.Height;
      double radus1 = tube.Radius1;
      double radus2 = tube.Radius2;
      double wall = tube.Wall;

      // Each GetItem returns false for a missing optional input, so only supplied values
      // overwrite. For example, supplying just Radius 2 = 0 on the default tube keeps height 2,
      // radius 1 and the infinite wall, and turns it into a cone.
      if (access.GetItem(1, out double h)) { height = h; }
      if (access.GetItem(2, out double r)) { radus1 = r; }
      if (access.GetItem(3, out double a)) { radus2 = a; }
      if (access.GetItem(4, out double w)) { wall = w; }

      // The plane is always taken from the input tube, so orientation and position cannot be
      // changed here. The supplied numbers are not range-checked before construction.
      access.SetItem(0, new Tube(tube.Plane, height, radus1, radus2, wall));
    }
  }
}
