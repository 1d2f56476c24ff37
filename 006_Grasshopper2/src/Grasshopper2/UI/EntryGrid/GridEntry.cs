using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.EntryGrid
{
  /// <summary>
  /// Represents a backing or form filling item of an <see cref="EntryGrid"/>.
  /// </summary>
  public abstract class GridEntry
  {
    /// <summary>
    /// Handles an attempted change in this entry's name field.
    /// </summary>
    public abstract void SetName(string text);

    /// <summary>
    /// Handles an attempted change in this entry's item field.
    /// </summary>
    public abstract void SetItem(string text);

    /// <summary>
    /// Index of the part box the pointer is over; -1 means none.
    /// </summary>
    internal int HoverBox { get; set; } = -1;

    /// <summary>
    /// Gets the index of this entry within its grid.
    /// </summary>
    public int Index { get; internal set; }

    /// <summary>
    /// If not null, this index takes precedence over automatic assignment.
    /// </summary>
    public virtual int? IndexOverride => null;

    /// <summary>  
    /// Gets the name of this entry.  
    /// </summary>  
    public abstract IEntryField Name { get; }

    /// <summary>  
    /// Gets the item of this entry.  
    /// </summary>  
    public abstract IEntryField Item { get; }

    /// <summary>
    /// Gets whether meta-data is not null (doesn't indicate meta is empty).
    /// </summary>
    public virtual bool HasMeta => false;

    /// <summary>
    /// Gets whether meta-data can be edited.
    /// </summary>
    public virtual bool CanEditMeta => false;

    /// <summary>
    /// Gets whether the pick button is visible.
    /// </summary>
    public virtual bool HasPick => false;

    /// <summary>
    /// Gets whether the pick button can be clicked.
    /// </summary>
    public virtual bool CanPick => false;

    /// <summary>
    /// Gets the icon type. If null, no icon exists.
    /// </summary>
    public virtual IIcon? Icon => null;

    /// <summary>
    /// Gets the icon tooltip's title. May be ignored, or replaced with a default.
    /// </summary>
    public virtual string IconTitle => "Generic Title";

    /// <summary>
    /// Gets the icon tooltip's message. May be ignored, or replaced with a default.
    /// </summary>
    public virtual string IconMessage => "This message should have told you something about the icon, but instead it's just this default text.";

    /// <summary>
    /// Gets or sets this entry's meta-data. May be immutable by always returning null or by ignoring set attempts.
    /// </summary>
    public virtual MetaData? MetaData
    {
      // The base entry has no meta-data, so reads give null and writes are dropped; overrides
      // decide whether meta can be kept.
      get => null;
      set { }
    }

    /// <summary>
    /// Handles the pick event when <see cref="CanPick"/> is true.
    /// </summary>
    public virtual void RunPick()
    { }

    /// <summary>
    /// Gets or sets whether this entry is currently selected by the cursor.
    /// </summary>
    public bool Selected { get; internal set; }

    /// <summary>
    /// Gets the most recent layout of this entry.
    /// </summary>
    internal Layout Layout { get; set; }

    /// <summary>
    /// Event raised whenever the state of this entry changes.
    /// </summary>
    public event EventHandler Modified;

    /// <summary>
    /// Raises the <see cref="Modified"/> event.
    /// </summary>
    public void OnModified()
    { Modified?.Invoke(this, new EventArgs()); }

    /// <summary>
    /// Gets the text measurements for all characters in the name.
    /// </summary>
    internal RectangleF[] NameCharacters(Font font)
    {
      // The null check lets entries with no name field report no characters rather than throw.
      if (Name is not null)
      { return Characters(font, Name.Text, Name.Alignment, Layout.NameBounds); }

      return Array.Empty<RectangleF>();
    }

    /// <summary>
    /// Gets the text measurements for all characters in the item.
    /// </summary>
    internal RectangleF[] ItemCharacters(Font font)
    {
      if (Item is not null)
      { return Characters(font, Item.Text, Item.Alignment, Layout.ItemBounds); }

      return Array.Empty<RectangleF>();
    }

    /// <summary>
    /// Always returns at least one rectangle, so callers may index the first and last entries even
    /// for empty text.
    /// </summary>
    private static RectangleF[] Characters(
      Font font, string text, TextAlignment alignment, RectangleF bounds)
    {
      var measures = font.MeasureGraphemeRanges(text ?? string.Empty, bounds, alignment);

      // Empty text measures to nothing, so a zero-width caret slot is placed where the first
      // character would go for the given alignment.
      if (measures.Length == 0)
      {
        var x = bounds.Left;

        if (alignment == TextAlignment.Center)
        { x = bounds.MiddleX; }
        else if (alignment == TextAlignment.Right)
        { x = bounds.Right; }

        // For example, centred bounds from 10 to 90 put the empty caret at x = 50 with the full
        // line height.
        measures = new[] { new RectangleF(x, bounds.Y, 0.0f, bounds.Height) };
      }
      return measures;
    }

    /// <summary>
    /// Gets the character begin boundary closest to <paramref name="x"/> within the name text.
    /// </summary>
    internal int NameCharBoundaryAt(Font font, float x)
    {
      // An empty name has only one caret position, at boundary 0.
      if (string.IsNullOrEmpty(Name?.Text))
      { return 0; }

      var characters = NameCharacters(font);

      // Past the middle of the last character the caret goes after it, so the result ranges from 0
      // to the character count.
      if (x >= characters.Last().MiddleX)
      { return characters.Length; }

      // Boundaries split at character midpoints: a click on the left half of character i gives i,
      // on the right half gives i + 1.
      for (var i = 0; i < characters.Length; i++)
      {
        if (x <= characters[i].MiddleX)
        { return i; }
      }
      return 0;
    }

    /// <summary>
    /// Gets the character begin boundary closest to <paramref name="x"/> within the item text.
    /// </summary>
    internal int ItemCharBoundaryAt(Font font, float x)
    {
      // Same rules as the name boundary, applied to the item text.
      if (string.IsNullOrEmpty(Item?.Text))
      { return 0; }

      var characters = ItemCharacters(font);

      if (x >= characters.Last().MiddleX)
      { return characters.Length; }

      for (var i = 0; i < characters.Length; i++)
      {
        if (x <= characters[i].MiddleX)
        { return i; }
      }
      return 0;
    }

    /// <summary>
    /// Gets the index of the character at <paramref name="x"/> within the name text.
    /// </summary>
    internal int NameCharAt(Font font, float x)
    {
      // Returns -1 when there is no text or when x falls outside the span from the first
      // character's left edge to the last one's right edge.
      if (string.IsNullOrEmpty(Name?.Text))
      { return -1; }

      var characters = NameCharacters(font);

      if (x < characters[0].Left)
      { return -1; }

      if (x > characters.Last().Right)
      { return -1; }

      for (var i = 0; i < characters.Length; i++)
      {
        // Gaps between characters go to the following character, because the test is only against
        // each right edge.
        if (x <= characters[i].Right)
        { return i; }
      }
      return -1;
    }

    /// <summary>
    /// Gets the index of the character at <paramref name="x"/> within the item text.
    /// </summary>
    internal int ItemCharAt(Font font, float x)
    {
      // Same rules as the name hit-test, applied to the item text.
      if (string.IsNullOrEmpty(Item?.Text))
      { return -1; }

      var characters = ItemCharacters(font);

      if (x < characters[0].Left)
      { return -1; }

      if (x > characters.Last().Right)
      { return -1; }

      for (var i = 0; i < characters.Length; i++)
      {
        if (x <= characters[i].Right)
        { return i; }
      }
      return -1;
    }
  }
}
