/*
 * Converts one surface-like input into a SubD. The input is read as an untyped object so that
 * SurfaceBroker.ToSurface can turn other shapes into a Rhino surface. If that conversion fails,
 * the component reports an error containing the broker's message and sets no output. Otherwise the
 * Fitted flag chooses the conversion method and the Corners flag is passed on to
 * SubD.CreateFromSurface.
 */
using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-6b78-4e6f-9f99-107c01b9baaa")]
  [Author("ObleDor")]
  public sealed class SubDFromSurface : Component
  {
    public SubDFromSurface() : base(new Nomen("SubD From Surface", "Convert a NURBS surface into a SubD surface.", "Surface", "SubD", 1, (Rank)21)) { }

    public SubDFromSurface(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The fifteen points form a 5 by 3 grid with varying heights, built as a surface of degree 3
      // in the five-point direction and degree 2 in the three-point direction.
      NurbsSurface surface = NurbsSurface.CreateFromPoints([new(0, 0, 0), new(1, 0, 0), new(2, 0, 0), new(0, 1, 0.5), new(1, 1, 0.5), new(2, 1, 0.5), new(0, 2, 0), new(1, 2, 0.5), new(2, 2, 0.2), new(0, 3, 0.8), new(1, 3, 0.2), new(2, 3, 0.2), new(0, 4, 0.6), new(1, 4, 0.5), new(2, 4, 0.7)], 5, 3, 3, 2);
      ((Parameter)inputs.AddSurface("Surface", "Sf", "Surface to convert.")).Set([surface]);

      ((Parameter<bool>)inputs.AddBoolean("Corners", "Cr", "Sharp corner state. When true, the corner points of open surfaces will remain sharp.")).Set([false]);

      ((Parameter<bool>)inputs.AddBoolean("Fitted", "Fi", "Fitting state. When true, a SubD-friendly NURBS surface will be fitted through the input surface if required.")).Set([true]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on NURBS input.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<object>(0, out object input);

      // A null face means the broker could not convert the input, and the failure text explains
      // why.
      Rhino.Geometry.Surface face = SurfaceBroker.ToSurface(input, out string failure);
      if (face is null)
      {
        access.AddError("Invalid input surface.", $"The '{access.NameIn(0)}' input did not contain a shape which could be converted into a NURBS surface: {failure}");
        return;
      }

      access.GetItem<bool>(1, out bool corners);
      access.GetItem<bool>(2, out bool fitted);
      // Fitted true selects SubDFriendlyFit. False builds the SubD straight from the NURBS control
      // net.
      SubDFromSurfaceMethods corner_resolver = fitted ? SubDFromSurfaceMethods.SubDFriendlyFit : SubDFromSurfaceMethods.FromNurbsControlNet;

      access.SetItem(0, SubD.CreateFromSurface(face, corner_resolver, corners));
    }
  }
}
