/*
 * Rectangle defined by a centre Dot and Nem width and height values. Whenever Update passes a
 * state change to all three inputs, the rectangle is recomputed around the centre. Its code is a
 * Box.Make call built from the inputs' constructor text, which Build wraps as the argument of the
 * builder's Box method.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a rectangular shape as defined by a centre point, a width and a height.
  /// </summary>
  [IoIdAttribute("00000000-8b29-46c1-a0dd-c1687140143f")]
  class BoxCentre : Box
  {
    readonly Dot Centre;
    readonly Nem H;
    readonly Nem W;

    public BoxCentre(Dot centre, Nem width, Nem height)
    : base(RectangleF.FromCenter(centre, new SizeF(width, height))) {
      W = width ?? throw new ArgumentNullException(nameof(width));
      H = height ?? throw new ArgumentNullException(nameof(height));
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
    }

    /// <summary>
    /// The base reads the saved rectangle first, then the inputs come from the same keys that Store
    /// writes.
    /// </summary>
    public BoxCentre(IReader reader)
    : base(reader) {
      Centre = reader.Storable<Dot>("Centre");
      W = reader.Storable<Nem>("W");
      H = reader.Storable<Nem>("H");
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable("Centre", Centre);
      writer.Storable("W", W);
      writer.Storable("H", H);
    }

    public override void Update(string name, double value) {
      Centre.Update(name, value);
      H.Update(name, value);
      W.Update(name, value);
      // Example: centre (10, 10), width 4 and height 2 give left 8, top 9, right 12, bottom 11.
      Value = RectangleF.FromCenter(Centre, new SizeF(W, H));
    }

    public override string Construct {
      get { return BuildArguments; }
    }

    protected override string BuildArguments {
      get
      {
        var centre = Centre.Constructor;
        var w = W.Constructor;
        var h = H.Constructor;
        return $"Box.Make({centre}, {w}, {h})";
      }
    }
  }
}
