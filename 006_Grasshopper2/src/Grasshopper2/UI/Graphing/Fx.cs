/*
 * `Fx` holds a one-variable mapping with its pen style, fill and discreteness flags, and a list of
 * min/max domain intervals. `FxLabel` pairs a parameter with display text; hashing, ordering and
 * equality use the parameter alone.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.UI.Graphing {
  public sealed class Fx {
    public Fx(Func<double, double> map, PenState edge) {
      Map      = map;
      Edge     = edge;
      Domains  = new List<(double, double)>();
    }

    public Func<double, double>             Map     { get; }
    public PenState                         Edge    { get; set; }
    /// <summary>
    /// Reads and writes `Colour` by copying `Edge`, changing the copy and assigning it back.
    /// </summary>
    public Color                            Colour  { get => Edge.Colour; set { var state = Edge; state.Colour = value; Edge = state; } }
    public bool                             Filled  { get; set; }
    public bool                             Discrete { get; set; }
    public List<(double Min, double Max)>   Domains { get; }
  }

  public sealed class FxLabel: IComparable<FxLabel>, IEquatable<FxLabel> {
    public FxLabel(double parameter, string text) {
      // Null, empty or whitespace text falls back to the formatted parameter; the implicit
      // conversion from double always takes this path.
      if (string.IsNullOrWhiteSpace(text)) {
        text = NumberFormat.Intent.Format(parameter);
      }
      Parameter = parameter;
      Text      = text;
    }

    public static implicit operator FxLabel(double parameter) {
      return new FxLabel(parameter, null);
    }

    public double Parameter { get; }
    public string Text      { get; }

    /// <summary>
    /// Text is ignored, so two labels with equal parameters but different text hash, compare and
    /// test as equal.
    /// </summary>
    public override int GetHashCode() {
      return Parameter.GetHashCode();
    }

    int IComparable<FxLabel>.CompareTo(FxLabel other) {
      return Parameter.CompareTo(other.Parameter);
    }

    bool IEquatable<FxLabel>.Equals(FxLabel other) {
      return Parameter.Equals(other.Parameter);
    }
  }
}
