/*
 * Places the sun on a sky sphere for a given date, time, latitude and longitude. Rhino's sun model
 * gives the light direction in world coordinates, and that direction is then turned into the
 * sphere's own frame. The sun point is where the reversed direction meets the sphere. The point
 * carries display metadata coloured by altitude, and the direction vector is anchored at that
 * point so it is drawn from the sun.
 */
using System;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Render;

namespace DisplayComponents.Time {
  [IoId("00000000-0B8B-45F9-9081-815D8BE2D3E0")]
  [Author("ObleDor")]
  public sealed class SunLight : Component {
    public SunLight() : base(new Nomen("Sunlight", "Compute the position and direction of the sun at a given time, on a given date.", "Display", "Time", 10)) { }
    public SunLight(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddSphere("Sky Dome", "Sk", "A sphere representing the dome of the sky. The sphere's x-axis points to the East while the y-axis points to the North.").Set(new Sphere(Plane.WorldXY, 10));
      _ = inputs.AddDateTime("Time", "Ti", "Date and time for the sun's position.").Set(DateTime.Now);
      _ = inputs.AddAngle("Latitude", "La", "Latitude of position.").Set(Angle.FromDegrees(51.5));
      _ = inputs.AddAngle("Longitude", "Lo", "Longitude of position.").Set(Angle.FromDegrees(0));
      // Hides the preview of the sky sphere.
      inputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddPoint("Position", "Pt", "The position of the sun on the sky.");
      _ = outputs.AddVector("Direction", "Dr", "The direction of the sun's light.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out Sphere sphere);
      _ = access.GetItem(1, out DateTime dt);

      _ = access.GetItem(2, out Angle latitude);
      _ = access.GetItem(3, out Angle longitude);

      // Latitude and longitude are wrapped into -90..90 and -180..180 degrees before the sun model
      // receives them.
      Vector3d direction = Sun.SunDirection(Maths.Wrap(latitude.Degrees, -90, 90), Maths.Wrap(longitude.Degrees, -180, 180), dt);

      // Maps world XY onto the sphere's equatorial plane, so the sky's East and North follow the
      // sphere's x and y axes.
      direction.Transform(Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane));

      // The direction points the way the light travels, so the sun lies opposite it, one radius
      // from the centre.
      _ = sphere.ClosestParameter(sphere.Center - sphere.Radius * direction, out double u, out double v);

      Point3d position = sphere.PointAt(u, v);

      // The v parameter of the sun point is read as the sun's altitude and sets its display
      // colour.
      double altitude = Angle.FromRadians(v).Degrees;

      MetaData posMeta = MetaData.Empty
       .Add(StandardNames.Display.Colour, Sun.ColorFromAltitude(altitude).ToEto())
       .Add(StandardNames.Display.Symbol, "o")
       .Add(StandardNames.Display.Size, 8);

      // Uses the position computed above as the anchor, so it must come after that step.
      MetaData dirMeta = MetaData.Empty
       .Add(StandardNames.Display.Anchor, position);

      access.SetItem(0, position, posMeta);
      access.SetItem(1, direction, dirMeta);
    }
  }
}
