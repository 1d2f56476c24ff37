/*
 * Rectangle defined by four Nem coordinates and recomputed from them whenever Update passes a
 * state change to each one. The constructor maps x0, y0, x1, y1 to left, top, right, bottom.
 * BuildArguments writes them back in that same order, so the emitted Box.Make call rebuilds the
 * same shape.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a rectangular shape as defined by left/right and top/bottom coordinates.
  /// </summary>
  [IoIdAttribute("00000000-763e-4603-ad0a-df05a6ff160c")]
  class BoxSides : Box
  {
    readonly Nem L;
    readonly Nem B;
    readonly Nem R;
    readonly Nem T;

    public BoxSides(Nem x0, Nem y0, Nem x1, Nem y1) : base(RectangleF.FromSides(x0, y0, x1, y1)) {
      L = x0 ?? throw new ArgumentNullException(nameof(x0));
      R = x1 ?? throw new ArgumentNullException(nameof(x1));
      T = y0 ?? throw new ArgumentNullException(nameof(y0));
      B = y1 ?? throw new ArgumentNullException(nameof(y1));
    }

    /// <summary>
    /// The base reads "Value" first; the keys L, R, T and B must match those that Store writes.
    /// </summary>
    public BoxSides(IReader reader)
    : base(reader) {
      L = reader.Storable<Nem>("L");
      R = reader.Storable<Nem>("R");
      T = reader.Storable<Nem>("T");
      B = reader.Storable<Nem>("B");
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable("L", L);
      writer.Storable("R", R);
      writer.Storable("T", T);
      writer.Storable("B", B);
    }

    public override void Update(string name, double value) {
      L.Update(name, value);
      R.Update(name, value);
      T.Update(name, value);
      B.Update(name, value);
      // Arguments go left, top, right, bottom; with L 2, T 3, R 8 and B 5 the rectangle is 6 wide
      // and 2 high.
      Value = RectangleF.FromSides(L, T, R, B);
    }

    public override string Construct {
      get { return BuildArguments; }
    }

    protected override string BuildArguments {
      get
      {
        var l = L.Constructor;
        var b = B.Constructor;
        var r = R.Constructor;
        var t = T.Constructor;
        return $"Box.Make({l}, {t}, {r}, {b})";
      }
    }
  }
}
