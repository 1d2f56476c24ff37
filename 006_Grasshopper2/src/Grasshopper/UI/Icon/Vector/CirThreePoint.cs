/*
 * A circle through three Dot points: CircleF.ThroughPoints sets the base circle value at
 * construction, and Update sets it again after passing each state change down to A, B and C. Store
 * writes the base circle first and then the three points under their field names, and the reader
 * constructor reads back the same names.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  [IoId("00000000-7e2b-4b83-baa6-e1a9f3b86299")]
  sealed class CirThreePoint : Cir
  {
    readonly Dot A;
    readonly Dot B;
    readonly Dot C;

    public CirThreePoint(Dot point0, Dot point1, Dot point2)
      : base(CircleF.ThroughPoints(point0, point1, point2))
    {
      this.A = point0 ?? throw new ArgumentNullException(nameof(point0));
      this.B = point1 ?? throw new ArgumentNullException(nameof(point1));
      this.C = point2 ?? throw new ArgumentNullException(nameof(point2));
    }

    public CirThreePoint(IReader reader) : base(reader)
    {
      this.A = reader.Storable<Dot>(nameof(this.A));
      this.B = reader.Storable<Dot>(nameof(this.B));
      this.C = reader.Storable<Dot>(nameof(this.C));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable(nameof(this.A), this.A);
      writer.Storable(nameof(this.B), this.B);
      writer.Storable(nameof(this.C), this.C);
    }

    /// <summary>
    /// The points must be updated before the circle is rebuilt, because ThroughPoints reads their
    /// current Value through the implicit PointF conversion.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.A.Update(name, value);
      this.B.Update(name, value);
      this.C.Update(name, value);

      this.Value = CircleF.ThroughPoints(this.A, this.B, this.C);
    }

    public override string? Construct => this.BuildArguments;

    /// <summary>
    /// Emits C# text such as Cir.Make3Pt(a, b, c), where each argument is that point's own
    /// Constructor text; Construct returns this same string.
    /// </summary>
    protected override string BuildArguments
    {
      get
      {
        var a = this.A.Constructor;
        var b = this.B.Constructor;
        var c = this.C.Constructor;
        return $"Cir.Make3Pt({a}, {b}, {c})";
      }
    }
  }
}
