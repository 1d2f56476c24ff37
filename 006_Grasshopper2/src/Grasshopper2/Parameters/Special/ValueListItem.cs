/*
 * Represents one value-list entry: a display name, its source text, the value parsed from that
 * text, its notation, type icon, metadata, and a mutable selected flag. The public constructor
 * parses the text once, and the With methods build copies that carry the parsed value over rather
 * than parse again. ValueListItemGridEntry shows an item as a name/value row in an entry grid and
 * turns edited text into new items, keeping the selected flag and metadata.
 */
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Icon;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2.Parameters.Special
{
  internal class ValueListItem
  {
    internal ValueListItem WithName(string newName)
    {
      // Returns the same instance when the name is unchanged. WithItem, by contrast, always copies
      // and swaps the value without reparsing Text.
      return string.Equals(newName, Name) ? this : new ValueListItem(newName, Text, Notation, Item, Meta, TypeIcon, Selected);
    }

    internal ValueListItem WithItem(object item)
    {
      return new ValueListItem(Name, Text, Notation, item, Meta, TypeIcon, Selected);
    }

    internal ValueListItem WithMeta(MetaData newMeta)
    {
      return MetaData.Equals(Meta, newMeta) ? this : new ValueListItem(Name, Text, Notation, Item, newMeta, TypeIcon, Selected);
    }

    public ValueListItem(string name, string text, bool selected, MetaData meta = default)
    {
      Name = name ?? string.Empty;
      Text = text ?? string.Empty;
      Meta = meta;
      Selected = selected;
      // Null or empty text gives a null item with the null notation's icon, and the Notation
      // property keeps its default.
      if (string.IsNullOrEmpty(Text))
      {
        TypeIcon = Notation.Null.AsIcon();
        Item = null;
      }
      else
      {
        var fragments = Fragments.Create(Text);
        // Splits the text into fragments and sniffs it as a single value; the detected notation
        // sets both the icon and the TypeInfo message.
        var result = Interpret.Sniff(fragments, Notation.SingleValue, out var notation);
        Notation = notation;
        TypeIcon = notation.AsIcon();
        Item = result.Value;
      }
    }

    private ValueListItem(string name, string text, Notation notation, object item, MetaData meta, IIcon typeIcon, bool selected)
    {
      Name = name;
      Text = text;
      Item = item;
      Meta = meta;
      Notation = notation;
      TypeIcon = typeIcon;
      Selected = selected;
    }

    public bool Selected { get; set; }

    public string Name { get; }
    public string Text { get; }
    public object Item { get; }
    public MetaData Meta { get; }
    private Notation Notation { get; }
    public IIcon TypeIcon { get; }

    public string TypeInfo => Item is null ? "A null value." : Notation.AssociatedMessage(Text);
  }

  internal sealed class ValueListItemGridEntry : UI.EntryGrid.GridEntry<string, ValueListItem>
  {
    public override IIcon Icon => ItemT.CurrentState.Value?.TypeIcon;
    public override string IconTitle => "Datum Type";
    public override string IconMessage => ItemT.CurrentState.Value?.TypeInfo;
    public override bool HasMeta => true;
    public override bool CanEditMeta => ItemT.CurrentState.Value != null;

    public override MetaData MetaData
    {
      get => ItemT.CurrentState.Value?.Meta;
      set
      {
        // A metadata edit rebuilds the item through WithMeta and pushes it as the new state, still
        // keyed by its unchanged text.
        var item = ItemT.CurrentState.Value?.WithMeta(value);
        ItemT.UpdateState(item.Text, Result<ValueListItem>.Succeed(item, item.Text, 0, int.MaxValue));
      }
    }

    public ValueListItemGridEntry(ValueListItem item)
      : base
      (
        name: new UI.EntryGrid.EntryField<string>(true, "unnamed", TextAlignment.Left, item.Name, Result<string>.Succeed(item.Name, item.Name, 0, int.MaxValue)),
        item: new UI.EntryGrid.EntryField<ValueListItem>(true, "null", TextAlignment.Left, item.Text, Result<ValueListItem>.Succeed(item, item.Text, 0, int.MaxValue))
      )
    {
    }


    protected override Result<string> ParseName(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        return Result<string>.Fail("Name ought not be an empty string.", string.Empty, 0, int.MaxValue);
      return Result<string>.Succeed(text.Trim(), text, 0, int.MaxValue);
    }

    protected override Result<ValueListItem> ParseItem(string text)
    {
      // Uses "_" as the name because the grid's name field holds the name separately. The selected
      // flag comes from the last valid state and the current metadata is reattached, so retyping a
      // value loses neither.
      var potential = new ValueListItem("_", text, ItemT.LastValidState.Value.Selected);
      return Result<ValueListItem>.Succeed(potential.WithMeta(MetaData), text, 0, int.MaxValue);
    }
  }
}
