using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// The faces of a SubD as patches of its proxy brep: the SubD is converted to an unpacked brep and the
  /// brep faces are grouped by the SubD face they come from (one patch per SubD face, in face order).
  /// </summary>
  internal sealed class SubDFacePatches
  {
    private readonly int[] _groupOf;

    public SubDFacePatches(SubD subd)
    {
      Proxy = subd.ToBrep(SubDToBrepOptions.DefaultUnpacked) ?? new Brep();
      _groupOf = new int[Proxy.Faces.Count];

      var ids = new List<int>();
      var patches = new List<List<int>>();
      for (int i = 0; i < Proxy.Faces.Count; i++)
      {
        int id = (int)Proxy.Faces[i].ProxyBrepSubDFaceId;
        int group = ids.IndexOf(id);
        if (group < 0)
        {
          group = ids.Count;
          ids.Add(id);
          patches.Add(new List<int>());
        }
        patches[group].Add(i);
        _groupOf[i] = group;
      }

      Ids = ids.ToArray();
      Patches = patches.Select(p => p.ToArray()).ToArray();
    }

    /// <summary>The brep the SubD converts to.</summary>
    public Brep Proxy { get; }
    /// <summary>The SubD face id of each patch.</summary>
    public int[] Ids { get; }
    /// <summary>The proxy face indices of each patch.</summary>
    public int[][] Patches { get; }

    /// <summary>The patch of a SubD face id, or -1.</summary>
    public int IndexOf(int subdFaceId) => System.Array.IndexOf(Ids, subdFaceId);

    /// <summary>The patch a proxy brep face belongs to, or -1.</summary>
    public int GroupOf(int proxyFaceIndex)
      => proxyFaceIndex >= 0 && proxyFaceIndex < _groupOf.Length ? _groupOf[proxyFaceIndex] : -1;

    /// <summary>A copy of the proxy faces of a patch, joined into one brep.</summary>
    public Brep Duplicate(int patch)
    {
      var faces = Patches[patch].Select(i => Proxy.Faces[i].DuplicateFace(true)).ToArray();
      if (faces.Length == 1)
        return faces[0];
      var joined = Brep.JoinBreps(faces, RhinoMath.SqrtEpsilon);
      return joined is { Length: > 0 } ? joined[0] : null;
    }

    /// <summary>One mesh per patch, made of the meshes of its proxy faces.</summary>
    public Mesh[] ToMeshes(MeshingParameters parameters)
    {
      var faceMeshes = Proxy.ToMeshSafe(parameters);
      var meshes = new Mesh[Patches.Length];
      for (int p = 0; p < Patches.Length; p++)
      {
        meshes[p] = new Mesh();
        foreach (int i in Patches[p])
          if (i < faceMeshes.Length && faceMeshes[i] != null)
            meshes[p].Append(faceMeshes[i]);
      }
      return meshes;
    }
  }
}
