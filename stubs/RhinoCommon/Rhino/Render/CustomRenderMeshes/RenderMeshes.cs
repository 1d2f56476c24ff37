// Stand-in for the host SDK: Rhino.Render.CustomRenderMeshes.RenderMeshes, the render meshes of an
// object, one instance per mesh, each with the transform that places it.
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Render.CustomRenderMeshes
{
  public class RenderMeshes : IEnumerable<RenderMeshes.Instance>
  {
    public class Instance
    {
      internal Instance(Mesh mesh, Transform transform) { Mesh = mesh; Transform = transform; }

      public Mesh Mesh { get; }

      public Transform Transform { get; }
    }

    readonly List<Instance> m_instances = new List<Instance>();

    internal RenderMeshes(IEnumerable<(Mesh Mesh, Transform Transform)> meshes)
    {
      foreach (var (mesh, transform) in meshes)
        m_instances.Add(new Instance(mesh, transform));
    }

    public IEnumerator<Instance> GetEnumerator() => m_instances.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
