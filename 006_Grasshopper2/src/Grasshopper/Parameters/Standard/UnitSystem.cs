/*
 * Immutable unit descriptor that pairs a Rhino unit system with an extra scale factor, so it can
 * express something like 2.5 mm or a plain unitless factor. It parses text such as "12 in" or
 * "0.5", formats itself back to text, and stores both parts. It converts between two descriptors
 * by combining Rhino's unit scale with the ratio of their factors. Equality and hashing use System
 * and Factor, and ordering uses the conversion factor.
 */
using System;
using Rhino.DocObjects;
using GrasshopperIO;
using Grasshopper.Extensions;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-9e7c-4faf-87c4-673462299b4a")]
  public sealed class UnitSystem : IStorable, IEquatable<UnitSystem>, IComparable<UnitSystem>
  {
    #region Constructors
    /// <summary>
    /// A null document gives a unitless system; otherwise the document's model units are used.
    /// Factor is 1 in both cases.
    /// </summary>
    public UnitSystem(Rhino.RhinoDoc? document)
    {
      if (document is null)
      {
        System = Rhino.UnitSystem.None;
        Factor = 1.0;
      }
      else
      {
        System = document.ModelUnitSystem;
        Factor = 1.0;
      }
    }
    public UnitSystem(Rhino.UnitSystem system, double factor = 1.0)
    {
      // Zero, infinite and NaN factors are rejected because ResolveScalingFactor multiplies and
      // divides by the factor.
      if (factor.Equals(0.0))
        throw new ArgumentException("Additional factor may not be equal to zero.");
      if (Double.IsInfinity(factor))
        throw new ArgumentException("Additional factor may not be infinite.");
      if (Double.IsNaN(factor))
        throw new ArgumentException("Additional factor must be a valid number.");

      System = system;
      Factor = factor;
    }
    #endregion

    #region Storage
    public void Store(IWriter writer)
    {
      // System is cast to a single byte and Factor is written as a 64-bit number. The reader
      // constructor reads the same two keys back without the constructor's checks.
      writer.Integer8("System", (Byte)System);
      writer.Number64("Factor", Factor);
    }

    public UnitSystem(IReader reader)
    {
      System = (Rhino.UnitSystem)reader.Integer8("System");
      Factor = reader.Number64("Factor");
    }
    #endregion

    #region Implicit casts
    public static implicit operator UnitSystem(Rhino.UnitSystem system)
    {
      return new UnitSystem(system);
    }
    /// <summary>
    /// A plain number becomes a unitless factor, so zero, infinity or NaN throw ArgumentException
    /// through the constructor.
    /// </summary>
    public static implicit operator UnitSystem(double factor)
    {
      return new UnitSystem(Rhino.UnitSystem.None, factor);
    }
    #endregion

    #region Results
    public Rhino.UnitSystem System { get; }
    public double Factor { get; }
    #endregion

    #region Overrides
    public override string ToString()
    {
      return ToString(Types.Numeric.NumberFormat.Honest);
    }

    public string ToString(Types.Numeric.NumberFormat format)
    {
      // A factor of exactly 1 shows only the full unit name, such as "Millimetres". A unitless
      // system shows only the formatted factor. Otherwise the formatted factor is followed by a
      // space and the symbol, so 2.5 in millimetres ends in " mm".
      if (Factor.Equals(1.0))
        return ToName(System);
      else if (System == Rhino.UnitSystem.None)
        return format.Format(Factor);
      else
        return format.Format(Factor) + " " + ToUnit(System);
    }

    /// <summary>
    /// Full names for display. Any enum value not listed falls back to its own ToString.
    /// </summary>
    public static string ToName(Rhino.UnitSystem system)
    {
      switch (system)
      {
        case Rhino.UnitSystem.None: return String.Empty;
        case Rhino.UnitSystem.Nanometers: return "Nanometres";
        case Rhino.UnitSystem.Microns: return "Micrometres";
        case Rhino.UnitSystem.Millimeters: return "Millimetres";
        case Rhino.UnitSystem.Centimeters: return "Centimetres";
        case Rhino.UnitSystem.Decimeters: return "Decimetres";
        case Rhino.UnitSystem.Meters: return "Metres";
        case Rhino.UnitSystem.Dekameters: return "Decameters";
        case Rhino.UnitSystem.Hectometers: return "Hectometres";
        case Rhino.UnitSystem.Kilometers: return "Kilometres";
        case Rhino.UnitSystem.Inches: return "Inches";
        case Rhino.UnitSystem.Feet: return "Feet";
        case Rhino.UnitSystem.Yards: return "Yards";
        case Rhino.UnitSystem.Miles: return "Miles";
        case Rhino.UnitSystem.AstronomicalUnits: return "Astronomical Units";
        case Rhino.UnitSystem.LightYears: return "Light years";
        case Rhino.UnitSystem.Parsecs: return "Parsecs";
        case Rhino.UnitSystem.Angstroms: return "Ångstrøms";
        default: return system.ToString();
      }
    }

    /// <summary>
    /// Short symbols used by ToString(format). Unlisted values fall back to the enum name.
    /// </summary>
    public static string ToUnit(Rhino.UnitSystem system)
    {
      switch (system)
      {
        case Rhino.UnitSystem.None: return String.Empty;
        case Rhino.UnitSystem.Nanometers: return "nm";
        case Rhino.UnitSystem.Microns: return "μm";
        case Rhino.UnitSystem.Millimeters: return "mm";
        case Rhino.UnitSystem.Centimeters: return "cm";
        case Rhino.UnitSystem.Decimeters: return "dm";
        case Rhino.UnitSystem.Meters: return "m";
        case Rhino.UnitSystem.Dekameters: return "dam";
        case Rhino.UnitSystem.Hectometers: return "hm";
        case Rhino.UnitSystem.Kilometers: return "km";
        case Rhino.UnitSystem.Inches: return "in";
        case Rhino.UnitSystem.Feet: return "ft";
        case Rhino.UnitSystem.Yards: return "yd";
        case Rhino.UnitSystem.Miles: return "mi";
        case Rhino.UnitSystem.AstronomicalUnits: return "AU";
        case Rhino.UnitSystem.LightYears: return "ly";
        case Rhino.UnitSystem.Parsecs: return "parsec";
        case Rhino.UnitSystem.Angstroms: return "å";
        default: return system.ToString();
      }
    }

    public override bool Equals(Object? obj) => obj is UnitSystem other && Equals(other);
    /// <summary>
    /// Both fields must match exactly, so (Metres, 1000) and (Kilometres, 1) are unequal even
    /// though they describe the same length.
    /// </summary>
    public bool Equals(UnitSystem? other)
    {
      if (System != other.System)
        return false;
      if (!Factor.Equals(other.Factor))
        return false;
      else
        return true;
    }

    /// <summary>
    /// Orders by physical size, largest first: a factor below 1 when converting this to other
    /// means this is the smaller unit, so it sorts after.
    /// </summary>
    public int CompareTo(UnitSystem? other)
    {
      // Example: this is millimetres and other is metres, so f = 0.001. That is below 1, so the
      // result is +1.
      double f = UnitSystem.ResolveScalingFactor(this, other);
      if (f.Equals(1.0))
        return 0;
      else if (f < 1.0)
        return +1;
      else
        return -1;
    }

    /// <summary>
    /// Combines the same two fields that Equals compares, so equal instances hash alike.
    /// </summary>
    public override int GetHashCode() => System.GetHashCode() ^ Factor.GetHashCode();
    #endregion

    #region Converts
    public static double ResolveScalingFactor(UnitSystem? from, UnitSystem? to)
    {
      if (from.System == to.System)
        if (from.Factor.Equals(to.Factor))
          return 1.0;

      double factor = 1.0;
      // Rhino's unit scale converts a length from the first system to the second; millimetres to
      // metres gives 0.001.
      if (from.System != to.System)
        factor = Rhino.RhinoMath.UnitScale(from.System, to.System);
      // The factor ratio is applied next. (Millimetres, 2) to (Metres, 1) gives 0.001 × 2 / 1 =
      // 0.002, and (None, 2) to (None, 4) gives 1 × 2 / 4 = 0.5.
      if (!from.Factor.Equals(1.0) || !to.Factor.Equals(1.0))
        factor *= from.Factor / to.Factor;

      return factor;
    }

    /// <summary>
    /// Attempts to parse a text into a unit system. The text can either be a single unit name,
    /// or if the <paramref name="text"/> is a number, the text is parsed as Unit Factor.
    /// <para>Optionally, the text may also include a unit qualifier separated by a space character.</para>
    /// </summary>
    public static UnitSystem? TryParse(string text)
    {
      text = text.Trim();

      var indexOfSpace = text.IndexOf(' ');
      if (indexOfSpace < 0)
      {
        // A lone number becomes a unitless factor; zero, infinite or NaN here gives null.
        if (Double.TryParse(text, out double factor) && IsValidFactor(factor))
          return new UnitSystem(Rhino.UnitSystem.None, factor);

        // A name that maps to None counts as unrecognised, so text such as "xyz" returns null.
        var unit = TryParseSystem(text);
        if (unit != Rhino.UnitSystem.None)
        {
          return new UnitSystem(unit, 1.0);
        }
      }
      else
      {
        // The text is split at the first space only. "2 light years" gives the number "2" and the
        // unit "light years", which TryParseSystem reduces to "light year".
        var num = text.Substring(0, indexOfSpace);
        var unit = text.Substring(indexOfSpace + 1);

        // Both parts must succeed: a valid number with an unknown unit returns null, and so does a
        // unit without a valid number. Double.TryParse here follows the current culture's number
        // format.
        if (Double.TryParse(num, out double factor) && IsValidFactor(factor))
        {
          var parsedUnit = TryParseSystem(unit);
          if (parsedUnit != Rhino.UnitSystem.None)
          {
            return new UnitSystem(parsedUnit, factor);
          }
        }
      }

      return null;
    }
    private static bool IsValidFactor(double factor)
    {
      // The same three rules the constructor enforces, checked here so that parsing returns null
      // instead of throwing.
      return !factor.Equals(0.0) && !Double.IsInfinity(factor) && !Double.IsNaN(factor);
    }
    /// <summary>
    /// Attempts to parse a unit name or abbreviation into a unit system.
    /// </summary>
    public static Rhino.UnitSystem TryParseSystem(string unit)
    {
      // Text is lower-cased, then "meter" becomes "metre", then every trailing 's' is removed. So
      // "Millimeters" becomes "millimetre", and "Inches" becomes "inche", which is why that
      // spelling is listed.
      unit = unit.Trim().ToLowerInvariant();
      unit = unit.Replace("meter", "metre");
      unit = unit.TrimEnd('s');

      switch (unit)
      {
        case "nm":
        case "nanometre":
          return Rhino.UnitSystem.Nanometers;

        case "μm":
        case "um":
        case "micron":
        case "micrometre":
          return Rhino.UnitSystem.Microns;

        case "mm":
        case "millimetre":
          return Rhino.UnitSystem.Millimeters;
        case "cm":
        case "centimetre":
          return Rhino.UnitSystem.Centimeters;
        case "dm":
        case "decimetre":
          return Rhino.UnitSystem.Decimeters;
        case "m":
        case "metre":
          return Rhino.UnitSystem.Meters;
        case "dam":
        case "decametre":
        case "dekametre":
          return Rhino.UnitSystem.Dekameters;
        case "hm":
        case "hectometre":
          return Rhino.UnitSystem.Hectometers;
        case "km":
        case "kilometre":
        case "klick":
          return Rhino.UnitSystem.Kilometers;

        case "in":
        case "inche":
        case "inch":
        case "\"":
        // Straight and typographic double primes both mean inches, just as the single primes below
        // mean feet.
        case "″":
          return Rhino.UnitSystem.Inches;
        case "ft":
        case "foot":
        case "feet":
        case "'":
        case "′":
          return Rhino.UnitSystem.Feet;
        case "yd":
        case "yard":
          return Rhino.UnitSystem.Yards;
        case "mi":
        case "mile":
          return Rhino.UnitSystem.Miles;

        case "ang":
        case "anstrom":
        case "angstrom":
        case "ångstrøm":
        case "a":
        case "å":
          return Rhino.UnitSystem.Angstroms;
        case "au":
        case "astronomical unit":
          return Rhino.UnitSystem.AstronomicalUnits;
        case "ly":
        case "lightyear":
        case "light year":
          return Rhino.UnitSystem.LightYears;
        case "pc":
        case "parsec":
        case "parallax second":
          return Rhino.UnitSystem.Parsecs;

        default:
          return Rhino.UnitSystem.None;
      }
    }
    #endregion
  }
}
