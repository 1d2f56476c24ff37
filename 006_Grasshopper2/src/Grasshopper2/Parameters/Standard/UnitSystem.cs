/*
 * Represents a length unit as a Rhino unit system multiplied by a non-zero factor, so that a bare
 * factor with Rhino.UnitSystem.None acts as a unitless scale. Values come from a document's model
 * units, an explicit system and factor, either implicit conversion, stored data, or text. TryParse
 * splits off a leading number and hands the remaining words to TryParseSystem.
 * ResolveScalingFactor turns two instances into one multiplier, and CompareTo orders by that
 * multiplier. ToString, ToName and ToUnit render a value back as text, and both properties are set
 * only in constructors.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Parsing;
using Rhino;

namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-9E7C-4FAF-87C4-673462299B4A")]
    public sealed class UnitSystem : IStorable, IEquatable<UnitSystem>, IComparable<UnitSystem>
    {
      /// <summary>
      /// A null document yields the unitless None system; otherwise the document's model unit
      /// system is taken. Both cases use factor 1.
      /// </summary>
      public UnitSystem(RhinoDoc document)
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
        // Zero, infinite and NaN factors throw ArgumentException, and both implicit conversions
        // pass through here, so they throw too. Negative factors are not checked in this
        // constructor.
        if (factor.Equals(0.0))
          throw new ArgumentException("Additional factor may not be equal to zero.");
        if (double.IsInfinity(factor))
          throw new ArgumentException("Additional factor may not be infinite.");
        if (double.IsNaN(factor))
          throw new ArgumentException("Additional factor must be a valid number.");

        System = system;
        Factor = factor;
      }

      /// <summary>
      /// Writes System as a single byte under "System" and Factor as a 64-bit number under
      /// "Factor"; the IReader constructor reads the same two keys back.
      /// </summary>
      public void Store(IWriter writer)
      {
        writer.Integer8("System", (byte)System);
        writer.Number64("Factor", Factor);
      }

      /// <summary>
      /// Counterpart of Store: it reads the same keys and casts the stored byte back to
      /// Rhino.UnitSystem.
      /// </summary>
      public UnitSystem(IReader reader)
      {
        System = (Rhino.UnitSystem)reader.Integer8("System");
        Factor = reader.Number64("Factor");
      }

      public static implicit operator UnitSystem(Rhino.UnitSystem system)
      {
        return new UnitSystem(system);
      }

      /// <summary>
      /// A bare number becomes a unitless factor, so 0.5 gives None scaled by 0.5; zero, infinity
      /// or NaN throw through the constructor.
      /// </summary>
      public static implicit operator UnitSystem(double factor)
      {
        return new UnitSystem(Rhino.UnitSystem.None, factor);
      }

      public Rhino.UnitSystem System { get; }

      public double Factor { get; }

      public override string ToString()
      {
        return ToString(Types.Numeric.NumberFormat.Honest);
      }

      /// <summary>
      /// There are three shapes of output. A factor of exactly 1 gives the long name, so
      /// Millimeters gives "Millimetres" and None gives empty text. None with any other factor
      /// gives only the formatted number. Otherwise the result is the formatted number, a space and
      /// the abbreviation, so Millimeters with factor 2.5 gives the formatted 2.5 followed by "
      /// mm".
      /// </summary>
      public string ToString(Types.Numeric.NumberFormat format)
      {
        if (Factor.Equals(1.0))
          return ToName(System);
        if (System == Rhino.UnitSystem.None)
          return format.Format(Factor);
        return $"{format.Format(Factor)} {ToUnit(System)}";
      }

      /// <summary>
      /// Long display names; any enum value not listed falls back to its enum member name.
      /// </summary>
      public static string ToName(Rhino.UnitSystem system)
      {
        switch (system)
        {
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
          case Rhino.UnitSystem.None: return string.Empty;
          default: return system.ToString();
        }
      }

      /// <summary>
      /// Short abbreviations that ToString places after a factor; any enum value not listed falls
      /// back to its enum member name.
      /// </summary>
      public static string ToUnit(Rhino.UnitSystem system)
      {
        switch (system)
        {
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
          case Rhino.UnitSystem.None: return string.Empty;
          default: return system.ToString();
        }
      }

      public override bool Equals(object obj)
      {
        return obj is UnitSystem other && Equals(other);
      }
      /// <summary>
      /// Equality is exact on both parts and does not convert between systems, whereas CompareTo
      /// works on the resolved scale.
      /// </summary>
      public bool Equals(UnitSystem other)
      {
        return System == other.System && Factor.Equals(other.Factor);
      }

      /// <summary>
      /// Orders by the scale from this to other. With this = None×2 and other = None×4 the scale is
      /// 0.5, so this sorts after other; a scale of exactly 1 counts as equal.
      /// </summary>
      public int CompareTo(UnitSystem other)
      {
        var l = ResolveScalingFactor(this, other);

        if (l.Equals(1.0)) return 0;
        if (l < 1.0) return +1; // We want to order from largest to smallest.
        return -1;
      }

      /// <summary>
      /// Combines the same two members that Equals compares, so equal values hash equally.
      /// </summary>
      public override int GetHashCode()
      {
        return System.GetHashCode() ^ Factor.GetHashCode();
      }

      /// <summary>
      /// Returns the multiplier for converting a length from one unit system to another. A matching
      /// system and factor short-circuit to 1. Different systems take Rhino's unit scale, and the
      /// factor ratio from/to is applied unless both factors are 1. For example, None×2 to None×4
      /// gives 1 × 2/4 = 0.5, and Millimeters×1 to Meters×1 gives Rhino's scale of 0.001.
      /// </summary>
      public static double ResolveScalingFactor(UnitSystem from, UnitSystem to)
      {
        if (from.System == to.System)
          if (from.Factor.Equals(to.Factor))
            return 1.0;

        var s = 1.0;
        if (from.System != to.System)
          s = RhinoMath.UnitScale(from.System, to.System);

        if (from.Factor.Equals(1.0) && to.Factor.Equals(1.0))
          return s;
        return s * (from.Factor / to.Factor);
      }

      /// <summary>
      /// Parses notations such as "2.5 mm", "feet" or "0.5". The first word fragment splits the
      /// text: anything before it must read as a number and becomes the factor, and the fragments
      /// from that word onward name the system. Failures carry the text and, where known, the start
      /// positions of the offending fragments.
      /// </summary>
      public static Result<UnitSystem> TryParse(string text)
      {
        if (string.IsNullOrWhiteSpace(text))
          return Result<UnitSystem>.Fail("Unit system notation may not be empty.", text ?? string.Empty, 0, int.MaxValue);

        var fragments = Fragments.Create(text, Fragmentation.Default).Reduced;
        var body = fragments.Body;

        // word stays -1 when no word fragment exists, which means the whole text must be a number.
        var word = -1;
        for (var i = 0; i < body.Length; ++i)
          if (body[i] is WordFragment)
          {
            word = i;
            break;
          }

        var factor = 1.0;
        // This branch runs both when numbers come before a word and when there are no words at
        // all. A leading word (word == 0) skips straight to the unit with factor 1.
        if (word != 0)
        {
          var nums = word < 0 ? fragments : fragments.Before(body[word]);
          var num = Parsing.Interpret.Number(nums);
          if (!num.Success)
            return num.WithValue<UnitSystem>(null);
          factor = num.Value;
          if (factor < 0.0)
            return Result<UnitSystem>.Fail("Unit system scaling factors may not be negative.", text, nums.Head.Start, nums.Tail.Start);
          // Zero passes the negative check but fails here, as do tiny positives such as 1e-40.
          if (factor < 1e-32)
            return Result<UnitSystem>.Fail("Unit system scaling factors may not be very close to zero.", text, nums.Head.Start, nums.Tail.Start);
          // Infinite and NaN factors are refused too, as the constructor rejects them.
          if (double.IsInfinity(factor) || double.IsNaN(factor))
            return Result<UnitSystem>.Fail("Unit system scaling factors must be finite numbers.", text, nums.Head.Start, nums.Tail.Start);

          // Text holding only a number, such as "0.5", becomes a unitless factor of 0.5.
          if (word < 0)
            return Result<UnitSystem>.Succeed(new UnitSystem(Rhino.UnitSystem.None, factor), text, 0, int.MaxValue);
        }

        // This causes any non-whitespace punctuation to be included in the unit string
        var units = fragments.Segment(body[word], body[body.Length - 1]);

        // An Unset result from TryParseSystem marks an unknown name, and the failure points at the
        // unit fragments.
        var unit = TryParseSystem(units.Coverage());
        if (unit == Rhino.UnitSystem.Unset)
          return Result<UnitSystem>.Fail($"Unrecognised unit system name or abbreviation.", text, units.Head.Start, units.Tail.Start);

        // The factor stays 1 unless a number came before the word.
        return Result<UnitSystem>.Succeed(new UnitSystem(unit, factor), text, 0, int.MaxValue);
      }

      /// <summary>
      /// Matches a single unit name case-insensitively after trimming. It returns Unset for unknown
      /// text and None for document keywords such as "rhino" or "model".
      /// </summary>
      public static Rhino.UnitSystem TryParseSystem(string unit)
      {
        unit = unit.Trim().ToLowerInvariant();

        // 'Meters' or 'meter' or 'Meter' -> 'Metres'
        unit = unit.Replace("meter", "metre");

        // Because "meter" has already been rewritten, only the "metre" spellings need listing; for
        // example "Kilometers" becomes "kilometres" before matching.
        switch (unit)
        {
          case "nm":
          case "nanometre":
          case "nanometres":
            return Rhino.UnitSystem.Nanometers;
          case "μm":
          case "um":
          case "micrometre":
          case "micron":
          case "microns":
          case "micrometres":
            return Rhino.UnitSystem.Microns;
          case "mm":
          case "millimetre":
          case "millimetres":
            return Rhino.UnitSystem.Millimeters;
          case "cm":
          case "centimetre":
          case "centimetres":
            return Rhino.UnitSystem.Centimeters;
          case "dm":
          case "decimetre":
          case "decimetres":
            return Rhino.UnitSystem.Decimeters;
          case "metres":
          case "metre":
          case "m":
            return Rhino.UnitSystem.Meters;
          case "decametre":
          case "dekametre":
          case "decametres":
          case "dekametres":
          case "dam":
            return Rhino.UnitSystem.Dekameters;
          case "hm":
          case "hectometre":
          case "hectometres":
            return Rhino.UnitSystem.Hectometers;
          case "km":
          case "kilometre":
          case "kilometres":
          case "clicks":
          case "klicks":
          case "click":
          case "klick":
            return Rhino.UnitSystem.Kilometers;
          case "in":
          case "inches":
          case "inch":
          // Both the plain double quote and the double prime sign read as inches.
          case "\"":
          case "″":
            return Rhino.UnitSystem.Inches; //U+2033 DOUBLE PRIME, opposite of codepoint U+3003 DITTO MARK
          case "ft":
          case "foot":
          case "feet":
          // Both the plain apostrophe and the prime sign read as feet.
          case "'":
          case "′":
            return Rhino.UnitSystem.Feet; //U+2032 PRIME, opposite of U+05F3 HEBREW PUNCTUATION GERESH
          case "yd":
          case "yards":
          case "yard":
            return Rhino.UnitSystem.Yards;
          case "mi":
          case "miles":
          case "mile":
            return Rhino.UnitSystem.Miles;
          case "ångstrøms":
          case "anstrom":
          case "ang":
          case "anstroms":
          case "ångstrøm":
          // A lone "a" is read as Ångstrøms.
          case "a":
          case "å":
            return Rhino.UnitSystem.Angstroms;
          case "au":
          case "astronomical unit":
          case "astronomical units":
            return Rhino.UnitSystem.AstronomicalUnits;
          case "ly":
          case "lightyear":
          case "lightyears":
          case "light year":
          case "light years":
            return Rhino.UnitSystem.LightYears;
          case "pc":
          case "parsec":
          case "parsecs":
          case "parallax second":
          case "parallax seconds":
            return Rhino.UnitSystem.Parsecs;
          // These keywords map to None, the same system a null document or a bare factor uses.
          case "rhinoceros":
          case "model":
          case "rhino":
          case "doc":
          case "document":
            return Rhino.UnitSystem.None;
          // Unset is the failure signal that TryParse checks for.
          default:
            return Rhino.UnitSystem.Unset;
        }
      }
    }
}
