/*
 * Acts as one assistant for several numeric types held as object. Descriptions and formatting look
 * up the assistant for the value's actual type and defer to it, falling back to ToString when none
 * is found. Parsing is shaped by the NumericFilter given at construction, which decides which
 * notations are accepted and whether BigInteger results are allowed.
 */
using System;
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
  public sealed class NumericTypeAssistant : TypeAssistant<object>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Numeric;

    public NumericTypeAssistant(NumericFilter filter)
       : base("numeric")
    {
      this.Filter = filter;
    }

    public NumericFilter Filter { get; }

    public override object? Copy(object instance)
    {
      return instance;
    }

    public override string DescribePrimary(Pear<object> pear)
    {
      if (pear is null)
      {
        return "null";
      }

      // The lookup uses the pear's runtime type, so an int pear is described by the integer
      // assistant when one is registered.
      var assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
      if (assistant is null)
      {
        return pear.Item.ToString()!;
      }
      return assistant.DescribePrimary(pear);
    }

    public override string? DescribeSecondary(Pear<object> pear)
    {
      if (pear is null)
      {
        return null;
      }

      var assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
      if (assistant is null)
      {
        return null;
      }
      return assistant.DescribePrimary(pear);
    }

    public override string Format(object? instance)
    {
      if (instance is null)
      {
        return "null";
      }

      var assistant = Types.Assistant.TypeAssistantServer.FindByValue(instance);
      if (assistant is null)
      {
        return instance.ToString()!;
      }

      return assistant.Format(instance);
    }

    public override Result<object> Parse(string? constructor, string text, Pear<object>? existing)
    {
      // Integer and decimal notation are always accepted; angle and complex notation only when the
      // filter includes them.
      var notation = Parsing.Notation.Integer | Parsing.Notation.Decimal;
      if (this.Filter.HasFlag(NumericFilter.Angle))
      {
        notation |= Parsing.Notation.Angle;
      }

      if (this.Filter.HasFlag(NumericFilter.Complex))
      {
        notation |= Parsing.Notation.Complex;
      }

      // Sniff reports through not which notation matched, and that choice selects the case below.
      var result = Parsing.Interpret.Sniff(Parsing.Fragments.Create(text), notation, out var not);
      if (!result.Success)
      {
        // A failed result is returned as it is, retyped to object.
        return result.WithValue<object>(result.Value!);
      }

      switch (not)
      {
        case Parsing.Notation.Angle:
          return result.WithValue<object>(result.Value!);
        case Parsing.Notation.Decimal:
          return result.WithValue<object>(result.Value!);
        case Parsing.Notation.Complex:
          return result.WithValue<object>(result.Value!);
        case Parsing.Notation.Integer:
          object value = result.Value!;
          // A BigInteger result is rejected unless the filter allows big integers. Other integer
          // values pass straight through.
          if (value is BigInteger bigInt)
          {
            if (!this.Filter.HasFlag(NumericFilter.BigInteger))
            {
              return Result<object>.Fail("Integer too big to be valid.", text, 0, int.MaxValue);
            }
          }

          return result.WithValue<object>(result.Value!);
        default:
          // Any other notation reported by Sniff is rejected with a failure spanning the text.
          return Result<object>.Fail("Unhandled numeric value.", text, 0, int.MaxValue);
      }
    }
  }
}
