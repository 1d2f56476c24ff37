/*
 * Circle defined by a centre Dot and a Nem radius, recomputed after Update passes a state change
 * to both. Store writes the base Value and then both inputs. The emitted code is a Cir.Make call
 * built from each input's constructor text, which Build places inside the builder's Circle call.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a circular shape with a centre point and a radius.
  /// </summary>
  [IoIdAttribute("00000000-c5f8-45b6-bad4-efecf14e1614")]
  sealed class CirCentreRadius : Cir
  {
    readonly Dot Centre;
    readonly Nem Radius;

    public CirCentreRadius(Dot centre, Nem radius) : base(new CircleF(centre, radius)) {
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
      Radius = radius ?? throw new ArgumentNullException(nameof(radius));
    }

    public CirCentreRadius(IReader reader)
    : base(reader) {
      Centre = reader.Storable<Dot>("Centre");
      Radius = reader.Storable<Nem>("Radius");
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable("Centre", Centre);
      writer.Storable("Radius", Radius);
    }

    public override void Update(string name, double value) {
      Centre.Update(name, value);
      Radius.Update(name, value);
      // Both inputs are updated before the circle is rebuilt, so it never pairs a new centre with
      // an old radius.
      Value = new CircleF(Centre, (float)Radius);
    }

    public override string Construct {
      get { return BuildArguments; }
    }

    protected override string BuildArguments {
      get
      {
        var centre = Centre.Constructor;
        var radius = Radius.Constructor;
        return $"Cir.Make({centre}, {radius})";
      }
    }
  }
}
