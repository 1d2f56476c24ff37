// Stand-in for the host SDK: Rhino.Geometry.SubDCreationOptions, how a mesh becomes a SubD (kept as
// plain values).
namespace Rhino.Geometry
{
  public class SubDCreationOptions
  {
    public enum InteriorCreaseOption { None = 1, AtMeshCrease = 2, AtMeshDoubleEdge = 4 }
    public enum ConvexCornerOption { None = 1, AtMeshCorner = 2 }
    public enum ConcaveCornerOption { None = 1, AtMeshCorner = 2 }

    public SubDCreationOptions() { }
    public InteriorCreaseOption InteriorCreaseTest { get; set; } = InteriorCreaseOption.None;
    public ConvexCornerOption ConvexCornerTest { get; set; } = ConvexCornerOption.AtMeshCorner;
    public ConcaveCornerOption ConcaveCornerTest { get; set; } = ConcaveCornerOption.None;
    public bool InterpolateMeshVertices { get; set; }
    public double MaximumConvexCornerAngleRadians { get; set; } = 2 * System.Math.PI / 3;
    public uint MaximumConvexCornerEdgeCount { get; set; } = 2;
    public double MinimumConcaveCornerAngleRadians { get; set; } = 4 * System.Math.PI / 3;
    public uint MinimumConcaveCornerEdgeCount { get; set; } = 4;
  }
}
