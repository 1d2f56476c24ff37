/*
 * Pairs a numeric parameter with display text, falling back to the formatted parameter when text
 * is blank. Hashing, ordering and equality all use Parameter only, so labels differing just in
 * text compare equal.
 */
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.UI.Graphing;

public sealed class FxLabel : IComparable<FxLabel>, IEquatable<FxLabel>
{
  public FxLabel(double parameter, string text)
  {
    if (string.IsNullOrWhiteSpace(text))
      text = NumberFormat.Intent.Format(parameter);

    Parameter = parameter;
    Text = text;
  }

  public static implicit operator FxLabel(double parameter)
  {
    return new FxLabel(parameter, null);
  }

  public double Parameter { get; }
  public string Text { get; }

  public override int GetHashCode()
  {
    return Parameter.GetHashCode();
  }

  int IComparable<FxLabel>.CompareTo(FxLabel other)
  {
    return Parameter.CompareTo(other.Parameter);
  }

  bool IEquatable<FxLabel>.Equals(FxLabel other)
  {
    return Parameter.Equals(other.Parameter);
  }
}
