/*
 * Holds a cubic Bezier whose four control locations are Dot objects, and keeps the resulting
 * BezierF in the inherited Value. Update passes a state name and value to all four Dots and then
 * rebuilds Value from them, so the curve follows its points. Store and the reader constructor
 * persist the points under keys A to D after the base data. Both code strings emit a Bow.Make call
 * built from each point's own constructor text.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a bezier-curve shape as defined by four locations.
  /// </summary>
  [IoIdAttribute("00000000-e846-4bd1-b89e-c5c7ae8a3b4b")]
  sealed class Bow4Pt : Bow
  {
    readonly Dot A;
    readonly Dot B;
    readonly Dot C;
    readonly Dot D;

    public Bow4Pt(Dot point0, Dot point1, Dot point2, Dot point3)
    : base(new BezierF(point0, point1, point2, point3)) {
      A = point0 ?? throw new ArgumentNullException(nameof(point0));
      B = point1 ?? throw new ArgumentNullException(nameof(point1));
      C = point2 ?? throw new ArgumentNullException(nameof(point2));
      D = point3 ?? throw new ArgumentNullException(nameof(point3));
    }

    public Bow4Pt(IReader reader)
    : base(reader) {
      A = reader.Storable<Dot>("A");
      B = reader.Storable<Dot>("B");
      C = reader.Storable<Dot>("C");
      D = reader.Storable<Dot>("D");
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable("A", A);
      writer.Storable("B", B);
      writer.Storable("C", C);
      writer.Storable("D", D);
    }

    /// <summary>
    /// Value is rebuilt only after every point has taken the update, so it never mixes old and new
    /// locations.
    /// </summary>
    public override void Update(string name, double value) {
      A.Update(name, value);
      B.Update(name, value);
      C.Update(name, value);
      D.Update(name, value);
      Value = new BezierF(A, B, C, D);
    }

    public override string Construct {
      get { return BuildArguments; }
    }

    protected override string BuildArguments {
      get
      {
        var a = A.Constructor;
        var b = B.Constructor;
        var c = C.Constructor;
        var d = D.Constructor;
        return $"Bow.Make({a}, {b}, {c}, {d})";
      }
    }
  }
}
