/*
 * Turns one typed value (an IPear) into an editable grid row. The value is shown as text, and
 * typed text is parsed back through the type assistant; picking and metadata edits replace the
 * current item. Every change goes through LoadItem with a text, failure and data triple. The shown
 * text comes from PearToText, so a value that matches a preset shows the preset's name. The name
 * column is turned off, which is why the name type is a plain bool that ParseName never fills.
 */
using System;
using System.Drawing.Design;
using System.Linq;

using Grasshopper;
using Grasshopper.Parameters;
using Grasshopper.Data;
using Grasshopper.Types;
using Grasshopper.Data.Meta;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Flex;

using Grasshopper.UI.Animation;
using Grasshopper.Extensions;

namespace Grasshopper.UI.EntryGrid
{
  internal sealed class DataEntry : GridEntry<bool, IPear>
  {
    public DataEntry(ITypeAssistant assistant, IPresets presets, IPear pear) : base(null, new TextAndFailureAndData<IPear>(pear, PearToText(assistant, presets, pear), null))
    {
      Presets = presets;

      Assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
      // Text editing is offered when the assistant can parse whole values or changes to an
      // existing value. Otherwise the item can only change by picking or through metadata.
      CanEditItem = assistant.ZupportsFullRoundTripping || assistant.ZupportsPartialRoundTripping;
    }

    private static string PearToText(ITypeAssistant assistant, IPresets presets, IPear pear)
    {
      string text = assistant.ToStringWithFallback(pear);
      // Preset lookup is skipped for empty values. When a preset holds the same value, its name
      // replaces the assistant's text.
      if (presets != null && !pear.IsEmpty)
        text = presets.FindByValue(pear.Item)?.Name ?? text;
      return text;
    }


    public override bool HasName => false;
    public override bool CanEditName => false;

    public override bool HasItem => true;
    public override bool CanEditItem { get; }
    public override string ItemPlaceholder => "null";

    public override bool HasPick => true;
    public override bool CanPick => Assistant?.ZupportsPick ?? false;
    public override void RunPick()
    {
      if (Assistant == null) return;
      if (!Assistant.ZupportsPick) return;

      // Pick starts from the current data, and the row is reloaded only when Pick reports success.
      // A cancelled pick leaves the item and its text unchanged.
      if (Assistant.Pick(CurrentItem.Data, out var data))
        LoadItem(new TextAndFailureAndData<IPear>(data, PearToText(Assistant, Presets, data), null));
    }

    public override bool HasMeta => true;
    public override bool CanEditMeta => !CurrentItem.Data.IsEmpty;
    public override MetaData MetaData
    {
      get => CurrentItem.Data.Meta;
      set
      {
        var modifiedItem = CurrentItem.Data;
        // Empty values carry no metadata to change, which matches CanEditMeta. The text and
        // failure are kept because metadata does not change the shown value.
        if (modifiedItem.IsEmpty) return;
        modifiedItem = modifiedItem.WithMeta(value);
        
        LoadItem(new TextAndFailureAndData<IPear>(modifiedItem, CurrentItem.Text, CurrentItem.Failure));
      }
    }

    #region auxiliary
    public ITypeAssistant Assistant { get; }
    public IPresets Presets { get; }
    #endregion

    #region parsing
    private bool ParsePreset(string text, out object instance)
    {
      if (Presets?[text] is IPreset preset)
      {
        instance = preset.Value;
        return true;
      }

      instance = null;
      return false;
    }

    protected override bool ParseName(string text, out bool name, out ParseFailure failure)
    {
      name = false;
      failure = null;
      return false;
    }

    protected override bool ParseItem(string text, out IPear item, out ParseFailure failure)
    {
      failure = null;
      var originalPear = CurrentItem.Data;
      // The parsed value keeps the old value's metadata except its reference id.
      var metaData = originalPear.Meta.WithoutReferenceId();


      // Parsing tries these steps in order and the first success wins: empty text clears the
      // value, then a preset name, then a full parse, then a partial edit of the existing value.
      if (string.IsNullOrEmpty(text))
      {
        item = Garden.IPearEmpty();
        return true;
      }

      if (ParsePreset(text, out var fromPreset))
      {
        item = Garden.IPear(fromPreset, metaData);
        return true;
      }

      if (Assistant.ZupportsFullRoundTripping && Assistant.Parse(text, out var full, out failure))
      {
        item = Garden.IPear(full, metaData);
        return true;
      }

      // Partial round-tripping can only change a value that already exists. With nothing to start
      // from, the user is told to pick a value first.
      if (Assistant.ZupportsPartialRoundTripping)
      {
        if (originalPear.IsEmpty)
        {
          string plural = Prose.ToPlural(Assistant.Name);
          failure = new ParseFailure("'" + plural + "' cannot be specified from scratch. You must pick a value first.", 0, text.Length);
          item = Garden.IPearEmpty();
          return false;
        }

        if (Assistant.ParsePartial(text, originalPear.Item, out var partial, out failure))
        {
          item = Garden.IPear(partial, metaData);
          return true;
        }

        // The literal null, in any case, clears the value only inside this branch, after partial
        // parsing has failed. Assistants that only parse whole values reach the generic failure
        // instead.
        if (string.Equals(text, "null", StringComparison.OrdinalIgnoreCase))
        {
          item = Garden.IPearEmpty();
          return true;
        }
      }

      // A failure set by a failed full or partial parse is kept. The generic message is used only
      // when no parser produced one.
      if (failure == null)
        failure = "Value could not be specified or modified via text.";

      item = Garden.IPearEmpty();
      return false;
    }

    /// <summary>
    /// Two empty values are equal; one empty value, or differing types, make them unequal. Any
    /// non-empty metadata must equal the other side's metadata. After that the assistant decides.
    /// </summary>
    private bool PearsEqual(IPear a, IPear b)
    {
      if (a.IsEmpty && b.IsEmpty) return true;
      if (a.IsEmpty || b.IsEmpty) return false;
      if (a.Type != b.Type) return false;

      if (!ReferenceEquals(a.Meta, b.Meta))
      {
        if (!a.Meta.IsNullOrEmpty() && !a.Meta.Equals(b.Meta))
          return false;

        if (!b.Meta.IsNullOrEmpty() && !b.Meta.Equals(a.Meta))
          return false;
      }

      // If the assistant throws, the comparison falls back to Equals, but only when at least one
      // item is IComparable. Anything else counts as different.
      try
      {
        return Assistant.Same(a.Item, b.Item);
      }
      catch { }

      if (a.Item is IComparable || b.Item is IComparable)
      {
        try { return a.Item.Equals(b.Item); }
        catch { }
      }

      return false;
    }
    #endregion
  }
}
