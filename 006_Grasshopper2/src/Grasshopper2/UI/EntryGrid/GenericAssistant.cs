/*
 * Handles values of any type by relaying to the assistant registered for the value's runtime type,
 * and falls back to ToString when none exists. Parsing ignores the constructor and the existing
 * value and reads the text as a single value through Interpret.Sniff. DataEntry uses it as the
 * fallback when no more specific assistant is known.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using static Grasshopper2.Prose;
using Grasshopper2.UI.ErrorFeedback;
using Notation = Grasshopper2.Parsing.Notation;


namespace Grasshopper2.UI.EntryGrid
{
  internal sealed class GenericAssistant : TypeAssistant<object>
  {
    public GenericAssistant(bool nonsenseArgumentToPreventAutomaticConstruction) : base("data") { }

    /// <summary>
    /// Returns the same instance; no copy is made.
    /// </summary>
    public override object Copy(object instance)
    {
      return instance;
    }

    public override Prose.Text Text(object instance)
    {
      if (instance is null)
      {
        return "null";
      }
      else
      {
        return instance.ToString();
      }
    }

    /// <summary>
    /// Null in gives null out, so callers fall back through `?.` and `??`.
    /// </summary>
    private static ITypeAssistant Relay(IPear pear)
    {
      return pear is not null ? TypeAssistantServer.FindByType(pear.Type) : null;
    }

    private static ITypeAssistant Relay(Type type)
    {
      return type is not null ? TypeAssistantServer.FindByType(type) : null;
    }

    public override string DescribePrimary(Pear<object> pear)
    {
      if (pear is null) return "null";
      // Falls back to the item's ToString when no assistant is registered for its type.
      return Relay(pear)?.DescribePrimary(pear) ?? pear.Item.ToString();
    }

    public override string DescribeSecondary(Pear<object> pear)
    {
      if (pear is null) return null;
      return Relay(pear)
        ?.DescribeSecondary(pear);
    }

    public override string Format(object instance)
    {
      if (instance is null) return "null";
      var assistant = Relay(instance.GetType());

      if (assistant is null)
      {
        return instance.ToString();
      }
      // Round-tripping assistants give text that can be parsed back; others only give their
      // primary description of the value wrapped in a pear.
      if (assistant.ZupportsRoundTripping)
      {
        return assistant.Format(instance);
      }
      else
      {
        return assistant.DescribePrimary(Garden.IPear(instance));
      }
    }

    /// <summary>
    /// The notation Sniff detects is discarded; only the parsed value and its success or failure
    /// are returned.
    /// </summary>
    public override Result<object> Parse(string constructor, string text, Pear<object> existing)
    {
      var result = Interpret.Sniff(Fragments.Create(text), Notation.SingleValue, out var notation);
 
      return result.WithValue(result.Value);
    }
  }



}
