/*
 * A circle through two Dot points that works the same way as the three-point version:
 * ThroughPoints with two points gives the circle value, and Update refreshes the points and then
 * the circle.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  [IoId("00000000-90a9-46fd-a911-a55e423bfffd")]
  sealed class CirTwoPoint : Cir
  {
    readonly Dot A;
    readonly Dot B;

    public CirTwoPoint(Dot point0, Dot point1)
      : base(CircleF.ThroughPoints(point0, point1))
    {
      this.A = point0 ?? throw new ArgumentNullException(nameof(point0));
      this.B = point1 ?? throw new ArgumentNullException(nameof(point1));
    }

    public CirTwoPoint(IReader reader) : base(reader)
    {
      this.A = reader.Storable<Dot>(nameof(this.A));
      this.B = reader.Storable<Dot>(nameof(this.B));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable(nameof(this.A), this.A);
      writer.Storable(nameof(this.B), this.B);
    }

    /// <summary>
    /// Both points are updated first so that ThroughPoints sees their new values.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.A.Update(name, value);
      this.B.Update(name, value);

      this.Value = CircleF.ThroughPoints(this.A, this.B);
    }

    public override string? Construct => this.BuildArguments;

    /// <summary>
    /// Produces Cir.Make2Pt(a, b) from the Constructor text of each point.
    /// </summary>
    protected override string BuildArguments
    {
      get
      {
        var a = this.A.Constructor;
        var b = this.B.Constructor;
        return $"Cir.Make2Pt({a}, {b})";
      }
    }
  }
}
