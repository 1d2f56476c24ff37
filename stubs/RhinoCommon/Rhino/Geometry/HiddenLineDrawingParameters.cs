// Stand-in for the host SDK: Rhino.Geometry.HiddenLineDrawingParameters, what a hidden line drawing is
// made of. It keeps the geometry with its tags, the clipping planes, the view and the options.
using System.Collections.Generic;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public class HiddenLineDrawingParameters
  {
    readonly List<(GeometryBase Geometry, object Tag)> m_geometry = new List<(GeometryBase, object)>();
    readonly List<Plane> m_clipping_planes = new List<Plane>();
    ViewportInfo m_viewport;

    public bool Flatten { get; set; }
    public double AbsoluteTolerance { get; set; }
    public bool IncludeTangentEdges { get; set; }
    public bool IncludeTangentSeams { get; set; }

    public bool AddGeometry(GeometryBase geometry, object tag)
    {
      if (geometry is null)
        return false;
      m_geometry.Add((geometry, tag));
      return true;
    }

    public void AddClippingPlane(Plane plane) => m_clipping_planes.Add(plane);

    public bool SetViewport(ViewportInfo viewport)
    {
      if (viewport is null)
        return false;
      m_viewport = new ViewportInfo(viewport);
      return true;
    }
  }
}
