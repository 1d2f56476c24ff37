using Grasshopper2.Parsing;

namespace Grasshopper2.UI.EntryGrid
{
  /// <summary>
  /// Entry whose name and item are parsed into TName and TItem; either field may be null when the
  /// entry has no such column.
  /// </summary>
  public abstract class GridEntry<TName, TItem> : GridEntry
  {
    protected abstract Result<TName> ParseName(string text);

    protected abstract Result<TItem> ParseItem(string text);

    protected GridEntry(EntryField<TName> name, EntryField<TItem> item)
    {
      NameT = name;
      ItemT = item;
    }

    /// <summary>
    /// Gets the typed name of this entry. May be null if immutable (<see cref="EntryField{TItem}.Mutable"/>) and always empty.
    /// </summary>  
    public EntryField<TName> NameT { get; protected set; }

    /// <summary>  
    /// Gets the name of this entry.  
    /// </summary>  
    public override IEntryField Name => NameT;

    /// <summary>
    /// Gets the typed item of this entry. May be null if immutable (<see cref="EntryField{TItem}.Mutable"/>) and always empty.
    /// </summary>  
    public EntryField<TItem> ItemT { get; protected set; }

    /// <summary>  
    /// Gets the item of this entry.  
    /// </summary>  
    public override IEntryField Item => ItemT;

    /// <summary>
    /// Sealed so every edit passes through the null and mutability checks; edits to immutable
    /// fields never call the parser.
    /// </summary>
    public sealed override void SetName(string text)
    {
      if (NameT is not null && NameT.Mutable)
        NameT.UpdateState(text, ParseName(text));
    }

    public sealed override void SetItem(string text)
    {
      if (ItemT is not null && ItemT.Mutable)
        ItemT.UpdateState(text, ParseItem(text));
    }
  }
}
