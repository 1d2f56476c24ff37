/*
 * Adapts System.Numerics.BigInteger to the type-assistant base: comparison, storage,
 * invariant-culture text parsing and formatting, descriptions and numeric measures. Reading tries
 * the 256-bit integer store type first, then also accepts stored 32- and 64-bit integers, widening
 * them. The measures treat the value as a length and convert it to double, so large values lose
 * precision, and values beyond double's range become infinite.
 */
using System;
using System.Globalization;
using System.Numerics;
using Grasshopper;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants {
  [SlowDescription]
  public sealed class BigIntegerTypeAssistant :  TypeAssistant<BigInteger> {
    public BigIntegerTypeAssistant()
      : base("Unlimited Integer") { }

    public override bool Same(BigInteger a, BigInteger b) { return a.Equals(b); }
    public override int Sort(BigInteger a, BigInteger b) { return a.CompareTo(b); }

    public override Text Text(BigInteger instance) { return Prose.Text.Create(instance); }

    public override BigInteger Copy(BigInteger instance) { return instance; }

    public override bool Write(IWriter writer, Name location, BigInteger instance) {
      writer.IntegerXx(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out BigInteger instance) {
      // The wider stored type is tried first; a location holding none of the three integer types
      // fails with zero.
      if (reader.HasItem(location, DataType.Integer256)) {
        instance = reader.IntegerXx(location);
        return true;
      }

      if (reader.HasItem(location, DataType.Integer32)) {
        instance = reader.Integer32(location);
        return true;
      }

      if (reader.HasItem(location, DataType.Integer64)) {
        instance = reader.Integer64(location);
        return true;
      }

      instance = 0;
      return false;
    }

    public override bool Test(BigInteger instance, out string invalidReason) {
      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Pear<BigInteger> pear) {
      // Values within ±10^160000 get digit grouping from the current culture through "N0".
      // Anything larger falls back to plain ToString.
      if (pear.Item >= -BigIntFormatLimit && pear.Item <= BigIntFormatLimit) return pear.Item.ToString("N0");
      return pear.Item.ToString();
    }

    public override string DescribeSecondary(Pear<BigInteger> pear) { return $"{pear.Item.DigitCount()} digits"; }

    static readonly BigInteger BigIntFormatLimit = BigInteger.Pow(10, 160000); // larger values may throw in ToString()

    public override string Format(BigInteger instance) { return instance.ToString(CultureInfo.InvariantCulture); }

    public override bool Parse(string text, out BigInteger instance, out ParseFailure failure) {
      // NumberStyles.Any accepts signs, whitespace, thousands separators, decimal points and
      // exponents, so "1,000" and "1e3" both parse to 1000.
      if (BigInteger.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out instance)) {
        failure = null;
        return true;
      } else {
        failure = ParseFromScratchFailure;
        return false;
      }
    }

    public override BoundingBox BoundingBox(BigInteger instance) {
      var value = (double)instance;
      return new BoundingBox(0, 0, 0, value, value, value);
    }

    public override bool Length(BigInteger instance, out double length) {
      length = (double)instance;
      return true;
    }

    public override bool Area(BigInteger instance, out double area) {
      // Multiplying by Sign keeps negative inputs negative, so -3 gives -9 rather than 9.
      area = instance.Sign * (double)(instance * instance);
      return true;
    }

    public override bool Volume(BigInteger instance, out double volume) {
      // A cube keeps the sign on its own, so -2 gives -8.
      volume = (double)(instance * instance * instance);
      return true;
    }
  }
}
