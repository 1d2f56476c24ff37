/*
 * Circle stored as a fixed CircleF plus an optional state name. With a state, Update scales the
 * stored radius by the value whenever the names match and keeps the centre; without one, Value
 * stays at the fixed circle. The state is written only when present and reads back as null when
 * missing.
 */
using System;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a circular shape with a centre point and a radius.
  /// </summary>
  [IoIdAttribute("00000000-e050-466b-b57e-e3348d3de3e9")]
  sealed class CirSpan : Cir
  {
    readonly CircleF Circle;
    readonly string State;

    internal CirSpan(CircleF circle, string state = null) : base(circle) { Circle = circle; State = state; }
    public CirSpan(IReader reader)
    : base(reader) {
      Circle = reader.EtoCircleF("Circle");
      State = reader.TryRead<string>("State", null);
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.EtoCircleF("Circle", Circle);
      if (State != null) writer.String("State", State);
    }

    public override void Update(string name, double value) {
      if (State == null) return;
      if (string.Equals(name, State, StringComparison.Ordinal)) {
        // The scale always applies to the stored Circle, not the current Value, so updates don't
        // compound: radius 10 with value 0.5 gives 5, and a later value of 2 gives 20.
        var radius = Circle.Radius * (float)value;
        Value = new CircleF(Circle.Centre, radius);
      }
    }

    public override string Construct {
      get
      {
        if (State == null) return "Cir.Make(" + CodeBuilder.Cs(Circle) + ")";
        return "Cir.Make(" + CodeBuilder.Cs(Circle) + ", " + CodeBuilder.Cs(State) + ")";
      }
    }

    protected override string BuildArguments {
      get
      {
        var x = CodeBuilder.Cs(Circle.Centre.X);
        var y = CodeBuilder.Cs(Circle.Centre.Y);
        var s = $"{x}, {y}";
        var r = CodeBuilder.Cs(Circle.Radius);
        // These arguments match the Builder Circle overload that takes centre x, y, radius and an
        // optional state.
        if (State == null) return $"{s}, {r}";
        return $"{s}, {r}, {CodeBuilder.Cs(State)}";
      }
    }
  }
}
