// Stand-in for the host SDK: Rhino.Render.Sun, the sun's position and colour. The position is the usual
// solar-position approximation (declination, equation of time, hour angle) from a UTC time; world X is
// east, Y north, Z up, and the direction points from the ground to the sun.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Render
{
  public static class Sun
  {
    public static Vector3d SunDirection(double latitude, double longitude, DateTime when)
    {
      var utc = when.Kind == DateTimeKind.Local ? when.ToUniversalTime() : when;
      double day = utc.DayOfYear - 1 + (utc.TimeOfDay.TotalHours - 12.0) / 24.0;
      double g = 2.0 * Math.PI / 365.0 * day;
      double declination = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g)
                           + 0.000907 * Math.Sin(2 * g) - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
      double equation_of_time = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
      double solar_minutes = utc.TimeOfDay.TotalMinutes + equation_of_time + 4.0 * longitude;
      double hour_angle = (solar_minutes / 4.0 - 180.0) * Math.PI / 180.0;
      double phi = latitude * Math.PI / 180.0;
      // Local frame: east, north, up.
      double up = Math.Sin(phi) * Math.Sin(declination) + Math.Cos(phi) * Math.Cos(declination) * Math.Cos(hour_angle);
      double east = -Math.Cos(declination) * Math.Sin(hour_angle);
      double north = Math.Cos(phi) * Math.Sin(declination) - Math.Sin(phi) * Math.Cos(declination) * Math.Cos(hour_angle);
      var v = new Vector3d(east, north, up);
      v.Unitize();
      return v;
    }

    /// <summary>Reddish at the horizon, white from 30 degrees up.</summary>
    public static Color ColorFromAltitude(double altitudeDegrees)
    {
      double t = Math.Max(0.0, Math.Min(1.0, altitudeDegrees / 30.0));
      int g = (int)Math.Round(140 + 115 * t);
      int b = (int)Math.Round(80 + 170 * t);
      return Color.FromArgb(255, 255, g, b);
    }
  }
}
