/*
 * Traces the sun's position at one fixed clock time on every day of a year, giving the
 * figure-eight analemma on a sky sphere. The time of day is clamped into a single day, then a date
 * is stepped forward one day at a time from the first of January until the year changes. Each step
 * asks Rhino's sun model for a direction at the wrapped latitude and longitude, and the scaled
 * result places a vertex on the dome.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Render;

namespace DisplayComponents.Time
{
  [IoId("00000000-ac5f-4d3d-a006-b964a03d112d")]
  [Author("ObleDor")]
  public sealed class Analemma : Component
  {
    public Analemma()
    : base(new Nomen("Analemma", "Create the solar analemma curve for a specific location on Earth.", "Display", "Time", 10, Rank.Normal))
    {
    }
    public Analemma(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Sky Dome", "Sk", "A sphere representing the dome of the sky. The sphere's x-axis points to the East, while the y-axis points to the North.").Set(new Sphere(Plane.WorldXY, 10));
      // Default location is latitude 51.5 and longitude 0 degrees.
      Angle latitude = Angle.FromDegrees(51.5);
      Angle longitude = Angle.FromDegrees(0.0);
      inputs.AddInteger("Year", "Yr", "Year for analemma curve.").Set(DateTime.Now.Year);
      inputs.AddTimeSpan("Time", "Tm", "Time of day.").Set(new TimeSpan(12, 0, 0));
      inputs.AddAngle("Latitude", "La", "Latitude of position.").Set(latitude);
      inputs.AddAngle("Longitude", "Lo", "Longitude of position.").Set(longitude);

      inputs[0].Display = ObjectDisplay.Visible;
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Analemma", "An", "Analemma polyline containing as many vertices as there are days in the given year.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Sphere sky_dome);
      access.GetItem(1, out int year);
      access.GetItem(2, out TimeSpan time_of_day);
      access.GetItem(3, out Angle latitude);
      access.GetItem(4, out Angle longitude);

      // Only warnings are issued here; the time is still clamped below and the curve is produced.
      if (time_of_day < TimeSpan.Zero)
        access.AddWarning("Out of bounds input.", $"The time-of-day input ought to be between zero and 24 hours.");
      else if (time_of_day.Ticks > TimeSpan.TicksPerDay)
        access.AddWarning("Out of bounds input.", $"The time-of-day input may not exceed 24 hours.");

      // The last tick of a day, so the added offset never rolls the start into the second of
      // January and every sample keeps its own date.
      long second_ticks = TimeSpan.TicksPerDay - 1;
      // Example: an input of 25 hours clamps to 23:59:59.9999999, and a negative time clamps to
      // midnight.
      long ticks = Math.Max(0, Math.Min(time_of_day.Ticks, second_ticks));
      var date = new DateTime(year, 1, 1);
      date += new TimeSpan(ticks);

      var points = new Polyline();
      // A do-while, so the first of January is always sampled, and the loop gives 365 points, or
      // 366 in a leap year.
      do
      {
        access.Solution.Token.ThrowIfCancellationRequested();
        
        // Wrapping brings out-of-range angles back into the ranges the sun model expects, so 100
        // degrees of longitude stays 100 while 190 becomes a value between -180 and 180.
        Vector3d v = sky_dome.Radius * Sun.SunDirection
        (
          Grasshopper2.Maths.Wrap(latitude.Degrees, -90, 90),
          Grasshopper2.Maths.Wrap(longitude.Degrees, -180, 180),
          date
        );
        // The vector is subtracted from the sphere centre, so a dome whose centre is moved
        // moves the curve with it.
        points.Add(sky_dome.Center - v);
        date = date.AddDays(1);
      }
      while (date.Year == year);
      
      access.SetItem(0, points);
    }
  }
}
