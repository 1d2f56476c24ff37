// Stand-in for the host SDK: Rhino.Render.CustomRenderMeshes.RenderMeshes, the render meshes of an
// object, one instance per mesh.
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Render.CustomRenderMeshes
{
  public class RenderMeshes : IEnumerable<RenderMeshes.Instance>
  {
    public class Instance
    {
      internal Instance(Mesh mesh) { Mesh = mesh; }

      public Mesh Mesh { get; }
    }

    readonly List<Instance> m_instances = new List<Instance>();

    internal RenderMeshes(IEnumerable<Mesh> meshes)
    {
      foreach (var mesh in meshes)
        m_instances.Add(new Instance(mesh));
    }

    public IEnumerator<Instance> GetEnumerator() => m_instances.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
