// Stand-in for the host SDK: Rhino.Display.DisplayPoint, a location with optional drawing attributes.
using Rhino.Geometry;

namespace Rhino.Display
{
  public class DisplayPoint
  {
    readonly Point3d m_location;
    readonly DisplayPointAttributes m_attributes;

    public DisplayPoint(Point3d location) : this(location, null) { }

    DisplayPoint(Point3d location, DisplayPointAttributes attributes)
    {
      m_location = location;
      m_attributes = attributes;
    }

    /// <summary>A copy of this point at the same location, drawn with the given attributes.</summary>
    public DisplayPoint WithAttributes(DisplayPointAttributes attributes) => new DisplayPoint(m_location, attributes);
  }
}
