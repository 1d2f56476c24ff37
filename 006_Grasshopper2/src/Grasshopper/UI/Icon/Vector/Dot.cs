/*
 * Points for vector icons. Each keeps a current Value and one of three ways to drive it: a fixed
 * point, two Nem coordinates, or a blend between two points keyed by a state name. Update(name,
 * value) passes a named state value down, and each variant works out Value again from its own
 * inputs. Constructor emits C# text that makes the same point again through Dot.Make. Each Store
 * writes Value through the base first and then its own fields, and the reader constructors read
 * the same names back.
 */
using System;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  public abstract class Dot : IStateDependent, IStorable
  {
    protected Dot(PointF point) => this.Value = point;
    protected Dot(IReader reader) => this.Value = reader.EtoPointF(nameof(this.Value));

    public virtual void Store(IWriter writer) => writer.EtoPointF(nameof(this.Value), this.Value);

    /// <summary>
    /// Shapes read a Dot as a plain PointF through this conversion, so they see whatever Value the
    /// last Update left.
    /// </summary>
    public static implicit operator PointF(Dot value) => value.Value;
    /// <summary>
    /// A bare PointF becomes a DotConstant, which never changes on Update.
    /// </summary>
    public static implicit operator Dot(PointF value) => Make(value);

    public static Dot Make(PointF point) => new DotConstant(point);

    public static Dot Make(Nem x, Nem y) => new DotXy(x, y);

    public static Dot Make(string stateName, PointF a, PointF b)
      => new DotDual(stateName, a, b);

    /// <summary>
    /// Only the subclasses and code in the same assembly can set Value; outside code changes it
    /// only through Update.
    /// </summary>
    public PointF Value { get; internal set; }

    public abstract void Update(string name, double value);
    public abstract string Constructor { get; }
  }

  [IoId("00000000-0aaf-4286-831c-af0e0c9b84f0")]
  class DotConstant : Dot
  {
    public DotConstant(PointF point) : base(point) { }

    public DotConstant(IReader reader) : base(reader) { }

    /// <summary>
    /// A constant point ignores every state name.
    /// </summary>
    public override void Update(string name, double value) { }

    public override string Constructor => CodeBuilder.Cs(this.Value, 3);
  }

  [IoId("00000000-e78d-407d-8ebe-0bb8c137b0c9")]
  class DotXy : Dot
  {
    readonly Nem X;
    readonly Nem Y;

    public DotXy(Nem x, Nem y) : base(new PointF(x, y))
    {
      this.X = x;
      this.Y = y;
    }

    public DotXy(IReader reader) : base(reader)
    {
      this.X = reader.Storable<Nem>(nameof(this.X));
      this.Y = reader.Storable<Nem>(nameof(this.Y));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable(nameof(this.X), this.X);
      writer.Storable(nameof(this.Y), this.Y);
    }

    /// <summary>
    /// Each Nem coordinate is updated first, and then Value is rebuilt from the two through their
    /// conversion to float.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.X.Update(name, value);
      this.Y.Update(name, value);
      this.Value = new PointF(this.X, this.Y);
    }

    public override string Constructor
    {
      get
      {
        var x = this.X.Constructor;
        var y = this.Y.Constructor;
        return $"Dot.Make({x}, {y})";
      }
    }
  }

  [IoId("00000000-e0f7-419d-9502-b7d0b7ec7682")]
  class DotDual : Dot
  {
    readonly PointF A;
    readonly PointF B;

    readonly string? State;

    public DotDual(string stateName, PointF a, PointF b) : base(a)
    {
      this.State = stateName;
      this.A = a;
      this.B = b;
    }

    public DotDual(IReader reader) : base(reader)
    {
      this.A = reader.EtoPointF(nameof(this.A));
      this.B = reader.EtoPointF(nameof(this.B));
      this.State = reader.String(nameof(this.State));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.EtoPointF(nameof(this.A), this.A);
      writer.EtoPointF(nameof(this.B), this.B);
      writer.String(nameof(this.State), this.State);
    }

    /// <summary>
    /// The name must match State exactly, case included, or nothing changes. The value is clamped
    /// to the range 0 to 1 and blends linearly from A to B. For example, with A = (0, 0), B = (4,
    /// 8) and value 0.25, s is 0.75 and Value becomes (1, 2). A value of -3 gives A and a value of
    /// 7 gives B.
    /// </summary>
    public override void Update(string name, double value)
    {
      if (string.Equals(name, this.State, StringComparison.Ordinal))
      {
        if (value <= 0) this.Value = this.A;
        else if (value >= 1) this.Value = this.B;
        else
        {
          var t = (float) value;
          var s = 1f - t;
          var x = s * this.A.X + t * this.B.X;
          var y = s * this.A.Y + t * this.B.Y;

          this.Value = new PointF(x, y);
        }
      }
    }
    /// <summary>
    /// Emits Dot.Make(state, a, b) with the state name and both end points written as C# literals
    /// by CodeBuilder.Cs.
    /// </summary>
    public override string Constructor
    {
      get
      {
        var name = CodeBuilder.Cs(this.State);
        var a = CodeBuilder.Cs(this.A, 3);
        var b = CodeBuilder.Cs(this.B, 3);

        return $"Dot.Make({name}, {a}, {b})";
      }
    }
  }
}
