/*
 * Circle defined by a centre Dot and a second Dot on its rim, with the radius taken as the
 * distance between them. Update passes the state change to both Dots and then recomputes the
 * circle. The emitted code is a Cir.Make call built from both Dots' constructor text.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a circular shape as defined by two points: the centre and an endpoint
  /// of the radius.
  /// </summary>
  [IoIdAttribute("00000000-1d46-413d-88cf-cb98bd4316a1")]
  sealed class CirCentrePoint : Cir
  {
    readonly Dot Centre;
    readonly Dot Point;

    public CirCentrePoint(Dot centre, Dot point) : base(new CircleF(centre, centre.Value.Distance(point))) {
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
      Point = point ?? throw new ArgumentNullException(nameof(point));
    }

    /// <summary>
    /// The base reads "Value"; the two Dots come from the keys that Store writes.
    /// </summary>
    public CirCentrePoint(IReader reader)
    : base(reader) {
      Centre = reader.Storable<Dot>("Centre");
      Point = reader.Storable<Dot>("Point");
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable("Centre", Centre);
      writer.Storable("Point", Point);
    }

    public override void Update(string name, double value) {
      Centre.Update(name, value);
      Point.Update(name, value);
      // Example: centre (0, 0) and point (3, 4) give radius 5.
      Value = new CircleF(Centre, Centre.Value.Distance(Point));
    }

    public override string Construct {
      get { return BuildArguments; }
    }

    protected override string BuildArguments {
      get
      {
        var centre = Centre.Constructor;
        var point = Point.Constructor;
        return $"Cir.Make({centre}, {point})";
      }
    }
  }
}
