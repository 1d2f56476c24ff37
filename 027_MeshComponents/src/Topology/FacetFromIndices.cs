/*
 * Builds one mesh facet from three or four vertex indices, each supplied as a separate integer
 * input. Process reads the indices and, if the fourth is missing, uses the third index in its
 * place so that the result is a triangle. It then checks that every index is non-negative and that
 * the corners are distinct, and emits a Rhino MeshFace.
 */
using System;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-b225-4ed6-9ad0-cb2b5ce95b54")]
  public sealed class FacetFromIndices : Component
  {
    public FacetFromIndices() : base(new Nomen("Facet From Indices", "Create a mesh facet out of three or four corner indices.", "Mesh", "Topology", 10, Rank.Obscure)) { }

    // De-serialisation constructor:
    public FacetFromIndices(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Defaults of 0, 1 and 2 make the component produce a valid triangle with no inputs
      // connected; the fourth input has no default and may stay empty.
      inputs.AddInteger("First Index", "A", "Vertex index at first corner.", Access.Item, Requirement.MustExist).Set(0);
      inputs.AddInteger("Second Index", "B", "Vertex index at second corner.", Access.Item, Requirement.MustExist).Set(1);
      inputs.AddInteger("Third Index", "C", "Vertex index at third corner.", Access.Item, Requirement.MustExist).Set(2);
      inputs.AddInteger("Fourth Index", "D", "Optional vertex index at fourth corner.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMeshFacet("Facet", "Fa", "Mesh facet.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out int a);
      access.GetItem(1, out int b);
      access.GetItem(2, out int c);
      // RhinoCommon encodes a triangle by repeating the third index in the fourth slot, so a
      // missing D gives the face (a, b, c, c).
      if (!access.GetItem(3, out int d))
        d = c;

      // Verify values:
      access.VerifyDomain(a, (0, int.MaxValue), "first index");
      access.VerifyDomain(b, (0, int.MaxValue), "second index");
      access.VerifyDomain(c, (0, int.MaxValue), "third index");
      access.VerifyDomain(d, (0, int.MaxValue), "fourth index");
      // c and d are never compared, because they are equal for every triangle; a supplied D equal
      // to C therefore also yields a triangle.
      access.VerifyNonEqual(a, b, "first vertex", "second vertex");
      access.VerifyNonEqual(a, c, "first vertex", "third vertex");
      access.VerifyNonEqual(b, c, "second vertex", "third vertex");
      access.VerifyNonEqual(a, d, "first vertex", "fourth vertex");
      access.VerifyNonEqual(b, d, "second vertex", "fourth vertex");

      // Output values:
      access.SetItem(0, new Rhino.Geometry.MeshFace(a, b, c, d));
    }
  }
}
