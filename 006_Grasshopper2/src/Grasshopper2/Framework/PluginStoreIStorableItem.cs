/*
 * Audits an assembly's exported types that implement IStorable. Each one is classified as valid or
 * invalid, and invalid ones keep a reason. The results appear as two child rows, "Valid types" and
 * "Invalid types", with the invalid types listed beneath the second. A sentence summarising both
 * counts becomes the item's displayed value.
 */
using Eto.Forms;
using GrasshopperIO;
using System;
using Grasshopper2.Collections;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using System.Reflection;
using Grasshopper2.Extensions;

namespace Grasshopper2.Framework
{
  sealed class PluginStoreIStorableItem : PluginStoreKeyValueItem
  {
    public PluginStoreIStorableItem(Assembly assembly)
    : base(null, "Storables", string.Empty)
    {
      var validStorables = 0;
      // Holds pairs of a type's full name and the reason it failed. The 10 is only an initial
      // capacity.
      var invalidStorables = new DualArray<string, string>(10);
      foreach (var type in assembly.ExportedTypes)
      {
        // Only concrete, closed types are validated. Interfaces, abstract types and types with
        // open generic parameters are skipped and counted nowhere.
        if (typeof(IStorable).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract && !type.ContainsGenericParameters)
        {
          var valid = IO.ValidateIStorable(type, out var reason);
          if (valid)
          {
            // A type that passes ValidateIStorable is still counted as invalid if it is an
            // IDocumentObject for which TryGetIoId finds no id.
            if (typeof(IDocumentObject).IsAssignableFrom(type) && !IO.TryGetIoId(type, out var ioId))
              invalidStorables.Add(type.FullName, "Document object lacks an IoIdAttribute.");
            else
              validStorables++;
          }
          else
            invalidStorables.Add(type.FullName, reason);
        }
      }

      // The sentence gets exactly two clauses, one for valid and one for invalid. For example, 3
      // valid and 0 invalid give "three valid storables" then "and no invalid storables".
      var sentence = new Sentence();
      PluginStoreKeyValueItem validItem, invalidItem;
      if (validStorables == 0)
      {
        sentence.Clause("no valid storables");
        validItem = new PluginStoreKeyValueItem(null, "Valid types", "plugin contains no valid IStorable types.");
      }
      else if (validStorables == 1)
      {
        sentence.Clause("one valid storable");
        validItem = new PluginStoreKeyValueItem(null, "Valid types", "plugin contains 1 valid IStorable type.");
      }
      else
      {
        sentence.Clause(validStorables.ToEnglishNumeral("-")  + " valid storables");
        validItem = new PluginStoreKeyValueItem(null, "Valid types", $"plugin contains {validStorables} valid IStorable types.");
      }

      if (invalidStorables.Count == 0)
      {
        sentence.Clause("and no invalid storables");
        invalidItem = new PluginStoreKeyValueItem(null, "Invalid types", "plugin contains no invalid IStorable types.");
      }
      else if (invalidStorables.Count == 1)
      {
        sentence.Clause("and one invalid storable");
        invalidItem = new PluginStoreKeyValueItem(null, "Invalid types", "plugin contains 1 invalid IStorable types.");
      }
      else
      {
        sentence.Clause("and " + invalidStorables.Count.ToEnglishNumeral("-")  + " invalid storables");
        invalidItem = new PluginStoreKeyValueItem(null, "Invalid types", $"plugin contains {invalidStorables.Count} invalid IStorable types.");
      }
      // Each failed type becomes a child row under the invalid item, keyed by its full name, with
      // its reason as the value.
      for (int i = 0; i < invalidStorables.Count; i++)
        invalidItem.Children.Add(new PluginStoreKeyValueItem(null, invalidStorables.A[i], invalidStorables.B[i], true));

      Children.Add(validItem);
      Children.Add(invalidItem);
      // The combined sentence is lowercased before Prose applies sentence case, so numeral words
      // come out consistently cased.
      OverrideValue(Prose.ToSentenceCase(sentence.ToString().ToLowerInvariant()));
    }
  }
}
