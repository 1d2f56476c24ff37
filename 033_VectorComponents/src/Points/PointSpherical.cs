using Grasshopper2.Components;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using System;

namespace VectorComponents.Points
{
  /// <summary>
  /// Grasshopper component that creates a spherical point.
  /// </summary>
  [global::GrasshopperIO.IoIdAttribute("00000000-86ED-4F7A-AE5F-BA1F550A3E52")]
  [global::Grasshopper2.AuthorAttribute("ObleDor")]
  public sealed class PointSpherical : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PointSpherical" /> class.
    /// </summary>
    public PointSpherical()
      : base(new Nomen("Spherical Point", "Create a point out of spherical polar coordinates.",
          "Vector", "Point", 1, Rank.Obscure))
    {
    }

    /// <summary>
    /// Reads a new instance of the <see cref="PointSpherical" /> component from the provided IO reader.
    /// </summary>
    /// <param name="reader">References a serialization reader object.</param>
    public PointSpherical(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddAngle("XY Angle", "φ", "Angle in coordinate system XY plane.").Set(Angle.FromDegrees(45));
      inputs.AddAngle("Z Angle", "θ", "Angle in coordinate system Z direction.").Set(Angle.FromDegrees(0));
      inputs.AddNumber("Radius", "R", "Distance from coordinate system origin.").Set(1);
      inputs.AddPlane("Coordinate Space", "C", "Plane coordinate space.").Set(Rhino.Geometry.Plane.WorldXY);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Point", "Pt", "Point with spherical coordinates $(φ,θ,r)$ in plane space.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // Each angle is read as an Angle and converted to radians at its point of use.
      access.GetItem(0, out Angle AxyRad);
      access.GetItem(1, out Angle AzRad);
      access.GetItem(2, out double r);
      access.GetItem(3, out Rhino.Geometry.Plane plane);

      // Spherical coordinates
      double x = r * Math.Cos(AxyRad.Radians) * Math.Cos(AzRad.Radians);
      double y = r * Math.Sin(AxyRad.Radians) * Math.Cos(AzRad.Radians);
      double z = r * Math.Sin(AzRad.Radians);

      // The coordinates are local to the plane, so the result is placed in the plane's own frame
      // and not in world space.
      access.SetItem(0, plane.PointAt(x, y, z));
    }
  }
}
