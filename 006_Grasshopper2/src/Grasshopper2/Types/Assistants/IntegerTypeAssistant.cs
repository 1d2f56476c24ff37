/*
 * Gives 32-bit integers their type behaviour: equality, ordering, display text, storage as a
 * 32-bit item through a writer and reader, text parsing, and length, area and volume measures.
 * DescribeSecondary builds a short note for a value. It starts from fixed words for special
 * values, then tries power, square, cube and prime checks, and ends with a prime factor list from
 * DescribePrimeFactors. Parse turns text into an int, and Narrow rejects values outside the 32-bit
 * range.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Text;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using static Grasshopper2.Prose;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
  [SlowSecondaryText]
  public sealed class IntegerTypeAssistant : TypeAssistant<int>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Integer;

    public IntegerTypeAssistant() : base("integer")
    {
    }

    public override bool Same(int a, int b)
    {
      return a == b;
    }

    public override int Sort(int a, int b)
    {
      return a.CompareTo(b);
    }

    public override Text Text(int instance)
    {
      return Grasshopper2.Prose.Text.Create(instance);
    }

    public override int Copy(int instance)
    {
      return instance;
    }

    public override bool Write(IWriter writer, Name location, int instance)
    {
      writer.Integer32(location, instance);

      return true;
    }

    public override bool Read(IReader reader, Name location, out int instance)
    {
      // Only an item stored as a 32-bit integer is accepted; for anything else the instance is set
      // to 0 and false is returned.
      if (reader.HasItem(location, DataType.Integer32))
      {
        instance = reader.Integer32(location);

        return true;
      }

      instance = default;

      return false;
    }

    public override string DescribePrimary(Pear<int> pear)
    {
      return pear.Item.ToString();
    }

    public override string DescribeSecondary(Pear<int> pear)
    {
      int i = pear.Item;

      // Fixed words cover values that the checks below would describe poorly or not at all,
      // including both ends of the int range.
      switch (i)
      {
        case 0:
          return "zero";

        case 1:
          return "loneliest";

        case 2:
          return "prime";

        case int.MaxValue:
          return "maximum";

        case int.MinValue:
          return "minimum";
      }

      // The checks run in order and the first match wins, so 16 reads as 2⁴ rather than 4², and 64
      // as 2⁶ rather than 8² or 4³. The rounded log is confirmed by an exact BigInteger power: 8
      // gives log 3, 2³ equals 8, result 2³.
      if (i > 4)
      {
        double l2 = Math.Log(i, 2);
        int l2r = (int) Math.Round(l2);

        if (BigInteger.Pow(2, l2r) == i)
          return "2" + Prose.ToSuperscript(l2r.ToString());
      }

      if (i > 99)
      {
        double l10 = Math.Log10(i);
        int l10r = (int) Math.Round(l10);

        if (BigInteger.Pow(10, l10r) == i)
          return "10" + Prose.ToSuperscript(l10.ToString());
      }

      // For example, 25 has root 5 and yields 5², while 20 has a non-integral root and falls
      // through.
      if (i > 15)
      {
        double sqrt = Math.Sqrt(i);

        if (sqrt.IsInteger32())
          return $"{sqrt}²";
      }

      if (i > 26)
      {
        double cbrt = Math.Pow(i, 1d/3);

        if (cbrt.IsInteger32())
          return $"{cbrt}³";
      }

      // Negative values skip every power, root and prime check and reach the factor list.
      if (i >= 3 && Maths.IsPrime(i))
        return "prime";

      return DescribePrimeFactors(i);
    }

    static string DescribePrimeFactors(int i)
    {
      (int prime, int count)[] pfs = Maths.PrimeFactors(i);

      // No factors, or a single prime to the power one, leaves no note.
      if (pfs.Length == 0)
        return string.Empty;

      if (pfs.Length == 1 && pfs[0].count == 1)
        return string.Empty;

      var b = new StringBuilder();

      // The sign is prefixed so the list reads as the factorisation of the original value.
      if (i < 0)
        b.Append('-');

      for (int p = 0; p < pfs.Length; p++)
      {
        if (p > 0)
          b.Append('×');

        (int prime, int count) = pfs[p];

        b.Append(prime);

        // An exponent of one is left out, so 12 reads 2²×3.
        if (count > 1)
          b.Append(Prose.ToSuperscript(count.ToString()));
      }

      return b.ToString();
    }

    public override string Format(int instance) => instance.ToString(CultureInfo.InvariantCulture);

    public override Result<int> Parse(string constructor, string text, Pear<int> existing)
    {
      Fragments fragments = Fragments.Create(text, Fragmentation.Default);
      // A plain integer literal is tried first, and numeric expressions are evaluated only when
      // that fails.
      Result<BigInteger> r = Interpret.Integer(fragments);

      if (r.Success)
        return Narrow(r, r.Value, text);

      Result<object> ar = Interpret.NumericExpression(fragments);

      if (ar.Success)
      {
        switch (ar.Value)
        {
          case BigInteger bi:
            return Narrow(ar, bi, text);

          // A double result is accepted only when it holds an exact 32-bit integer.
          case double d when d.IsInteger32():
            return ar.WithValue((int) d);

          case double _:
            return Result<int>.Fail("Numeric expression is not an integer.", text);
        }
      }

      // When neither reading succeeds, the failed literal result is returned with a default value.
      return r.WithValue(default(int));
    }

    static Result<int> Narrow(IResult source, BigInteger value, string text)
    {
      // For example, 3000000000 exceeds 2147483647 and fails here rather than wrapping in the cast
      // below.
      if (value < int.MinValue || value > int.MaxValue)
        return Result<int>.Fail($"{value.ToShortString()} does not fit in a 32-bit integer.", text);

      return source.WithValue((int) value);
    }

    public override bool Length(int instance, out double length)
    {
      length = instance;
      return true;
    }

    public override bool Area(int instance, out double area)
    {
      // Doubles avoid int overflow, since 50000² exceeds the int range, and the sign is kept, so
      // -3 gives -9; the volume cube keeps its sign by itself.
      area = Math.Sign(instance) * ((double)instance * instance);
      return true;
    }

    public override bool Volume(int instance, out double volume)
    {
      volume = (double)instance * instance * instance;
      return true;
    }
  }
}
