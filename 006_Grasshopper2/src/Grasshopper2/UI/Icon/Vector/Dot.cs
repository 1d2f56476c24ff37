/*
 * Two dot kinds whose Value point follows named state updates. DotXy rebuilds its point from two
 * Nem coordinates after passing each update on to them. DotDual blends between two fixed points,
 * but only when the update carries its own state name. Both read and write the base Value first
 * and then their own keys, so storing and reading stay in step.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon.Vector
{
  [IoId("00000000-E78D-407D-8EBE-0BB8C137B0C9")]
  class DotXy : Dot
  {
    readonly Nem X;
    readonly Nem Y;

    public DotXy(Nem x, Nem y)
      : base(new PointF(x, y))
    {
      X = x;
      Y = y;
    }

    public DotXy(IReader reader)
      : base(reader)
    {
      X = reader.Storable<Nem>("X");
      Y = reader.Storable<Nem>("Y");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("X", X);
      writer.Storable("Y", Y);
    }

    /// <summary>
    /// Each update goes to both coordinates, and the point is rebuilt whether or not either one
    /// changed.
    /// </summary>
    public override void Update(string name, double value)
    {
      X.Update(name, value);
      Y.Update(name, value);
      Value = new PointF(X, Y);
    }
  }

  [IoId("00000000-E0F7-419D-9502-B7D0B7EC7682")]
  class DotDual : Dot
  {
    readonly PointF A;
    readonly PointF B;
    readonly string State;

    /// <summary>
    /// Starts at A, the position for a state value of 0.
    /// </summary>
    public DotDual(string stateName, PointF a, PointF b)
      : base(a)
    {
      State = stateName;
      A = a;
      B = b;
    }

    public DotDual(IReader reader)
      : base(reader)
    {
      A = reader.EtoPointF("A");
      B = reader.EtoPointF("B");
      State = reader.String("State");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoPointF("A", A);
      writer.EtoPointF("B", B);
      writer.String("State", State);
    }

    /// <summary>
    /// Updates with any other name are ignored and leave Value as it was.
    /// </summary>
    public override void Update(string name, double value)
    {
      if (string.Equals(name, State, StringComparison.Ordinal))
      {
        // Values are clamped to the range 0 to 1. For example, 0.25 between A=(0,0) and B=(8,4)
        // gives (2,1).
        if (value <= 0) { Value = A; return; }
        if (value >= 1) { Value = B; return; }
        float u = (float)value;
        float v = 1 - u;
        Value = new PointF(v * A.X + u * B.X, v * A.Y + u * B.Y);
      }
    }
  }
}
