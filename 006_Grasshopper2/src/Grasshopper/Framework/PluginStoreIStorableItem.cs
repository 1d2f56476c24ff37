/*
 * Summarises the IStorable types that a plug-in assembly exports. Each concrete exported type
 * implementing IStorable is checked with IO.ValidateIStorable. Passing types are only counted,
 * while failing ones are kept together with the validator's message. Two child rows report the
 * valid and invalid counts, and the row's own value becomes one sentence combining both.
 */
using System.Reflection;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreIStorableItem : PluginStoreKeyValueItem
  {
    public PluginStoreIStorableItem(Assembly assembly) : base(null, "Storables", string.Empty)
    {
      int valid = 0;
      var invalid = new Collections.DualArray<string, string>(10);

      foreach (var type in assembly.ExportedTypes)
      {
        if (typeof(IStorable).IsAssignableFrom(type))
        {
          // Interfaces, abstract types and types with open generic parameters are left out of both
          // counts.
          if (!type.IsInterface && !type.IsAbstract && !type.ContainsGenericParameters)
          {
            if(IO.ValidateIStorable(type, out string iser))
              valid++;
            else
              invalid.Add(type.FullName, iser);
          }
        }
      }

      var sentence = new SentenceFormatter();
      PluginStoreKeyValueItem items;

      // Each count picks its wording by case: zero gives "no", one gives "one", and larger counts
      // use the text from ToEnglishNumeral.
      if (valid == 0)
      {
        sentence.AddClause("no valid storables");
        items = new PluginStoreKeyValueItem(null, "Valid types", "Plug-in contains no valid IStorable types.");
      }
      else if(valid == 1)
      {
        sentence.AddClause("one valid storable");
        items = new PluginStoreKeyValueItem(null, "Valid types", "Plug-in contains 1 valid IStorable type.");
      }
      else
      {
        sentence.AddClause($"{valid.ToEnglishNumeral()} valid storables");
        items = new PluginStoreKeyValueItem(null, "Valid types", $"Plug-in contains {valid} valid IStorable types.");
      }

      PluginStoreKeyValueItem issues;

      if(invalid.Count == 0)
      {
        sentence.AddClause("and no invalid storables");
        issues = new PluginStoreKeyValueItem(null, "Invalid types", "Plug-in contains no invalid IStorable types.");
      }
      else if (invalid.Count == 1)
      {
        sentence.AddClause("and one invalid storable");
        issues = new PluginStoreKeyValueItem(null, "Invalid types", $"Plug-in contains 1 invalid IStorable types.");
      }
      else
      {
        sentence.AddClause($"and {invalid.Count.ToEnglishNumeral()} invalid storables");
        issues = new PluginStoreKeyValueItem(null, "Invalid types", $"Plug-in contains {invalid.Count} invalid IStorable types.");
      }

      // Each invalid type becomes a monospaced child of the "Invalid types" row, keyed by its full
      // type name, with the validator's message as the value.
      for (int i = 0; i < invalid.Count; i++)
      {
        issues.Children.Add(new PluginStoreKeyValueItem(null, invalid.A[i], invalid.B[i], true));
      }

      this.Children.Add(items);
      this.Children.Add(issues);

      // Replaces the empty value passed to the base constructor. The joined clauses are
      // lower-cased and then sentence-cased, so the summary reads as one capitalised sentence.
      this.OverrideValue(sentence.ToString().ToLowerInvariant().ToSentenceCase());
    }
  }
}
