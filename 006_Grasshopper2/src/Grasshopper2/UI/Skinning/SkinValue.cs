using System;
using System.Globalization;

using Grasshopper2.Types.Colour;


namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// A skin property's value: a colour, a number of pixels, a filter, or a dash pattern,
  /// never more than one.
  /// </summary>
  public readonly struct SkinValue : IEquatable<SkinValue>
  {
    SkinValue(PropertyType kind, Colour colour, double number, Modifier[] filter, float[] dash)
    {
      Kind = kind;
      Colour = colour;
      Number = number;
      Filter = filter;
      Dash = dash;
    }

    /// <summary>Colour value.</summary>
    public static SkinValue From(Colour colour)
    {
      if (colour is null)
        throw new ArgumentNullException(nameof(colour));
      return new SkinValue(PropertyType.Colour, colour, 0, null, null);
    }

    /// <summary>Colour value, as Eto.Drawing gives it.</summary>
    public static SkinValue From(global::Eto.Drawing.Color colour) => From(Colour.FromEto(colour));

    /// <summary>Numeric value.</summary>
    public static SkinValue From(double number)
    {
      // NaN and infinities are refused so equality, hashing and the text written out stay well
      // defined.
      if (double.IsNaN(number) || double.IsInfinity(number))
        throw new ArgumentException("Number must be finite.", nameof(number));
      return new SkinValue(PropertyType.Number, null, number, null, null);
    }

    /// <summary>Filter value; a null or empty filter paints colours as-is.</summary>
    public static SkinValue From(Modifier[] filter)
    {
      // Null is stored as an empty filter, so Filter is never null for a filter value.
      filter = filter ?? Array.Empty<Modifier>();
      foreach (var entry in filter)
      {
        if (entry == null)
          throw new ArgumentException("Modifiers may not be null.", nameof(filter));
        if (entry.Kind != PropertyType.Colour)
          throw new ArgumentException("A filter is made of colour modifiers only.", nameof(filter));
      }

      // Cloned so later changes to the caller's array cannot alter this value.
      return new SkinValue(PropertyType.Filter, null, 0, (Modifier[])filter.Clone(), null);
    }

    /// <summary>Dash value; an empty pattern draws the edge solid.</summary>
    public static SkinValue From(float[] dash)
    {
      dash = dash ?? Array.Empty<float>();
      float total = 0f;
      foreach (float length in dash)
      {
        if (float.IsNaN(length) || float.IsInfinity(length) || length < 0f)
          throw new ArgumentException("Dash lengths must be finite and not negative.", nameof(dash));
        total += length;
      }

      // An all-zero pattern such as {0, 0} would draw nothing, so a non-empty pattern needs some
      // length; empty means solid.
      if (dash.Length != 0 && total <= 0f)
        throw new ArgumentException("A dash pattern needs at least one length above zero.", nameof(dash));

      // Cloned so the caller cannot change the pattern after it was checked.
      return new SkinValue(PropertyType.Dash, null, 0, null, (float[])dash.Clone());
    }

    /// <summary>What the value is.</summary>
    public PropertyType Kind { get; }

    /// <summary>Colour when <see cref="Kind" /> is colour, otherwise null.</summary>
    public Colour Colour { get; }

    /// <summary>Number when <see cref="Kind" /> is number, otherwise zero.</summary>
    public double Number { get; }

    /// <summary>Filter when <see cref="Kind" /> is filter, otherwise null; one entry per colour modifier in chain order.</summary>
    public Modifier[] Filter { get; }

    /// <summary>Dash pattern when <see cref="Kind" /> is dash, otherwise null; alternate dash and space lengths.</summary>
    public float[] Dash { get; }

    /// <summary>Colour converted to Eto.Drawing, for drawing.</summary>
    public global::Eto.Drawing.Color ToEto()
    {
      if (Kind != PropertyType.Colour)
        throw new InvalidOperationException("This value is not a colour.");
      return Colour.ToEto();
    }

    /// <inheritdoc />
    public bool Equals(SkinValue other)
    {
      // Values of different kinds are never equal, even a number zero and an empty dash.
      if (Kind != other.Kind)
        return false;

      switch (Kind)
      {
        case PropertyType.Number:
          return Number.Equals(other.Number);

        case PropertyType.Filter:
          // Filters and dashes compare by their written text, so two arrays with the same contents
          // are equal; GetHashCode does the same to stay consistent.
          return SkinDefinitionText.WriteFilter(Filter) == SkinDefinitionText.WriteFilter(other.Filter);

        case PropertyType.Dash:
          return SkinDefinitionText.WriteDash(Dash) == SkinDefinitionText.WriteDash(other.Dash);

        default:
          // Colour kind; Colour is never null here since From refuses a null colour.
          return Colour.Equals(other.Colour);
      }
    }

    /// <inheritdoc />
    public override bool Equals(object obj) => obj is SkinValue other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode()
    {
      switch (Kind)
      {
        case PropertyType.Number: return Number.GetHashCode();
        case PropertyType.Filter: return SkinDefinitionText.WriteFilter(Filter).GetHashCode();
        case PropertyType.Dash: return SkinDefinitionText.WriteDash(Dash).GetHashCode();
        default: return Colour?.GetHashCode() ?? 0;
      }
    }

    /// <inheritdoc />
    public override string ToString()
    {
      switch (Kind)
      {
        case PropertyType.Number:
          // At most three decimals, e.g. 1.23456 is shown as "1.235".
          return Number.ToString("0.###", CultureInfo.InvariantCulture);
        case PropertyType.Filter:
          return SkinDefinitionText.WriteFilter(Filter);
        case PropertyType.Dash:
          return SkinDefinitionText.WriteDash(Dash);
        default:
          return Colour?.ToString() ?? string.Empty;
      }
    }
  }
}
