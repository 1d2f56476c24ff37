// Stand-in for the host SDK: Rhino.Geometry.Light, a light: its kind, position, direction, colour,
// attenuation and spot cone.
using System;
using System.Drawing;

namespace Rhino.Geometry
{
  /// <summary>
  /// Holds a light's settings as plain properties with defaults (downward direction, white, a
  /// 45-degree spot); Transform moves only Location and Direction, and the bounding box is that
  /// single point.
  /// </summary>
  public class Light : GeometryBase
  {
    public Light() { }

    public LightStyle LightStyle { get; set; }
    public Point3d Location { get; set; }
    public Vector3d Direction { get; set; } = new Vector3d(0, 0, -1);
    public Color Diffuse { get; set; } = Color.White;
    public double ShadowIntensity { get; set; }
    /// <summary>Constant, linear and quadratic attenuation.</summary>
    public Vector3d AttenuationVector { get; set; } = new Vector3d(1, 0, 0);
    public double SpotAngleRadians { get; set; } = Math.PI / 4;
    public double HotSpot { get; set; } = 0.5;

    public bool IsPointLight => LightStyle == LightStyle.CameraPoint || LightStyle == LightStyle.WorldPoint;
    public bool IsSpotLight => LightStyle == LightStyle.CameraSpot || LightStyle == LightStyle.WorldSpot;
    public bool IsDirectionalLight => LightStyle == LightStyle.CameraDirectional || LightStyle == LightStyle.WorldDirectional;

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Light;

    public override bool Transform(Transform xform)
    {
      var p = Location;
      p.Transform(xform);
      Location = p;
      var d = Direction;
      d.Transform(xform);
      Direction = d;
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);

    public override GeometryBase Duplicate()
    {
      var dup = new Light
      {
        LightStyle = LightStyle, Location = Location, Direction = Direction, Diffuse = Diffuse, ShadowIntensity = ShadowIntensity,
        AttenuationVector = AttenuationVector, SpotAngleRadians = SpotAngleRadians, HotSpot = HotSpot
      };
      CopyUserStrings(dup);
      return dup;
    }
  }
}
