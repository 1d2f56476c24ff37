// Stand-in for the host SDK: Rhino.DocObjects.ConstructionPlane, a viewport's construction plane and its grid.
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class ConstructionPlane
  {
    public ConstructionPlane() { }

    public Plane Plane { get; set; } = Plane.WorldXY;
    public string Name { get; set; } = string.Empty;
    public double GridSpacing { get; set; } = 1.0;
    public double SnapSpacing { get; set; } = 1.0;
    public int GridLineCount { get; set; } = 70;
    public int ThickLineFrequency { get; set; } = 5;
    public bool ShowGrid { get; set; } = true;
    public System.Drawing.Color GridXColor { get; set; } = System.Drawing.Color.FromArgb(150, 75, 75);
    public System.Drawing.Color GridYColor { get; set; } = System.Drawing.Color.FromArgb(75, 150, 75);
  }
}
