/*
 * Joins a twig of SubD surfaces into fewer SubDs using Rhino's SubD.JoinSubDs, with a crease flag
 * and a vertex alignment tolerance taken from the other inputs. Items in the twig that are not
 * SubDs are never joined. Each one raises a warning and is added unchanged after the joined
 * results, so no non-null item is dropped from the output twig.
 */
using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-2d89-4a41-b8a7-988e6a5b0518")]
  [Author("ObleDor")]
  public sealed class JoinSubDs : Component
  {
    public JoinSubDs() : base(new Nomen("Join SubDs", "Join subdivision surfaces with SubD-specific options.", "Surface", "Modifier", 2, (Rank)10)) { }

    public JoinSubDs(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The two default plates share an edge. The first lies flat at z = 0 over x and y from -4 to
      // 4. The second stands in a plane at x = 4, spanning y from -4 to 4 and z from 0 to 8.
      // Together they meet along the line x = 4, z = 0, giving an L-shaped pair that can be
      // joined.
      var subd_c1 = SubD.CreateFromMesh(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-4, 4), new Interval(-4, 4), 2, 2));
      var subd_c2 = SubD.CreateFromMesh(Mesh.CreateFromPlane(new Plane(new Point3d(4, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), new Interval(-4, 4), new Interval(0, 8), 2, 2));
      ((Parameter)inputs.AddSurface("SubD Surfaces", "Sd", "Subdivision surfaces to join.", Access.Twig)).Set([subd_c1, subd_c2]);

      ((Parameter<bool>)inputs.AddBoolean("Retain Creases", "Cr", "If true, joined edges remain sharp.")).Set([false]);
      inputs.AddNumber("Alignment", "Al", "Alignment tolerance for vertices.", new UiNumber(3));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Result", "Sd", "Joined subdivision surfaces.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      // ItemCount is only an upper bound for the capacity, because null pears are skipped and
      // non-SubD items go to the other list.
      List<SubD> surfaces = new(twig.ItemCount);
      List<IPear> unhandled = [];

      foreach (var pear in twig.NonNullPears)
      {
        if (pear.Item is SubD surface) { surfaces.Add(surface); }
        else
        {
          // The warning is added once for every non-SubD item, and that item is kept aside to be
          // passed through.
          access.AddWarning("Invalid Surface", "This component only operates on subdivision surfaces.");
          unhandled.Add(pear);
        }
      }

      access.GetItem<bool>(1, out bool retain_creases);
      access.GetItem<double>(2, out double alignment);
      // Keeps the tolerance between zero and positive infinity, so a negative value is never
      // handed to the join.
      access.RectifyDomain(ref alignment, (0, double.PositiveInfinity), "alignment tolerance");

      // Each joined SubD is wrapped as a pear with null metadata, and the unhandled pears are
      // chained after them. The output order is therefore the joined results first, then the
      // rejected items in their input order.
      var joined = SubD.JoinSubDs(surfaces, alignment, retain_creases).Convert(s => Garden.Pear(s, null)).Chain<IPear>(unhandled);
      var result_twig = Garden.ITwigFromPears(joined);

      access.SetTwig(0, result_twig);
    }
  }
}
