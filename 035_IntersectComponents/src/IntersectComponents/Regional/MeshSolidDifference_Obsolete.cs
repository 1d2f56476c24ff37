/*
 * Subtracts a twig of second meshes from a twig of first meshes with Mesh.CreateBooleanDifference.
 * It then passes metadata from the source meshes on to each result mesh. Nulls are dropped and
 * every open input adds a warning before the boolean is run. The operation uses the document
 * tolerance and the solution's cancellation token. The relation array that comes back links each
 * result to the inputs it came from, and metadata is merged from those inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [IoId("00000000-90C5-4E73-ADF7-E629D117A286")]
  [Author("TorlaVio")]
  [Obsolete]
  public sealed class MeshSolidDifference_Obsolete : Component, IPinCushion
  {
    public MeshSolidDifference_Obsolete() : base(new Nomen("Mesh Difference", "Compute the solid difference between two closed meshes.", "Intersect", "Operators", 10, Rank.Normal)) { }
    public MeshSolidDifference_Obsolete(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("First Meshes", "Ma", "Meshes to subtract from.", Access.Twig).Set(
        Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-12, 1), new Interval(-6, 6), new Interval(-6, 6)), 10, 10, 10));

      inputs.AddMesh("Second Meshes", "Mb", "Meshes to subtract with.", Access.Twig).Set(
        Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 10, 10));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Result", "Ms", "Solid difference mesh result.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Mesh> firstMeshes);
      access.GetTwig(1, out Twig<Mesh> secondMeshes);
      access.GetTolerance(out double tol);

      // Pears keep each mesh together with its metadata, which is needed later to rebuild metadata
      // for the results.
      var a = firstMeshes.NonNullPears.ToArray();
      var b = secondMeshes.NonNullPears.ToArray();
      // A warning is added for each open mesh, so several open inputs give several warnings of the
      // same kind.
      for (int i = 0; i < a.Length; i++)
      {
        if (!a[i].Item.IsClosed)
        {
          access.AddWarning("Open Mesh", "Boolean results on open meshes may not be reliable.");
        }
      }
      for (int i = 0; i < b.Length; i++)
      {
        if (!b[i].Item.IsClosed)
        {
          access.AddWarning("Open Mesh", "Boolean results on open meshes may not be reliable.");
        }
      }

      // Passing the solution's token lets a cancelled solution cancel a long boolean operation.
      var opt = new MeshBooleanOptions() { Tolerance = tol, CancellationToken = access.Solution.Token };
      var result = Rhino.Commands.Result.Failure;

      var meshArray = Mesh.CreateBooleanDifference(a.Convert(p => p.Item), b.Convert(p => p.Item), opt, out result, out int[][] relation);
      // A null array counts as failure and is reported as an error, so the output is left unset.
      if (meshArray is null)
      {
        access.AddError("The mesh difference failed.", "Something went wrong in the computation of the mesh difference.");
      }
      else
      {
        // The relation indices run over the first meshes followed by the second meshes. The parts
        // array is built in that same order so that index j points to the right source.
        var parts = new Pear<Mesh>[a.Length + b.Length];
        a.CopyTo(parts, 0);
        b.CopyTo(parts, a.Length);
        var resPears = new Pear<Mesh>[meshArray.Length];

        for (int i = 0; i < meshArray.Length; i++)
        {
          // Only sources that carry metadata are counted. With no such source, the result mesh
          // gets null metadata.
          var data = new List<MetaData>();
          foreach (var j in relation[i])
          {
            if (parts[j].HasMeta())
              data.Add(parts[j].Meta);
          }
          MetaData meta = null;
          // A single source passes its metadata on unchanged. With several sources, FindCommonData
          // works out shared metadata over the sources listed in relation[i].
          if (data.Count == 1) meta = data[0];
          else if (data.Count > 1)
          {
            IEnumerable<MetaName> combinedMeta = null;
            meta = MetaData.FindCommonData(parts, relation[i], out combinedMeta);
          }
          resPears[i] = Garden.Pear<Mesh>(meshArray[i], meta);
        }

        access.SetTwig(0, Garden.TwigFromPears(resPears));
      }
    }
  }
}
