using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a data entry widget, allowing access to drag and drop, in-place editing, and 
  /// dialogue-box data modification.
  /// </summary>
  public sealed class ValueEntry
  {
    /// <summary>
    /// Shared by every entry; loaded once per process.
    /// </summary>
    static readonly IIcon _pickIcon = AbstractIcon.FromName("EditEntry");

    /// <summary>
    /// Creates a value entry for a make item; no pear is required.
    /// </summary>
    /// <param name="assistant">The item's assistant.</param>
    /// <returns>The value entry.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the assistant is null.</exception>
    public static ValueEntry Create(ITypeAssistant assistant)
    {
      // Make entries have no pear; the assistant is required because the constructor reads its
      // pick support.
      return new ValueEntry(ValueEntryKind.Make, null, assistant ?? throw new ArgumentNullException(nameof(assistant)));
    }
    /// <summary>
    /// Creates a value entry of the data items found in the supplied processing pear.
    /// </summary>
    /// <param name="value">The processing pear holding values.</param>
    /// <param name="assistant">The items' assistant.</param>
    /// <returns>The value entry.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the assistant is null.</exception>
    public static ValueEntry Create(IPear value, ITypeAssistant assistant)
    {
      return new ValueEntry(ValueEntryKind.Edit, value, assistant ?? throw new ArgumentNullException(nameof(assistant)));
    }
    /// <summary>
    /// Creates a value entry that represents a tree path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The value entry.</returns>
    public static ValueEntry Create(Path path)
    {
      // Path entries have no assistant; nothing in the Path branch reads it.
      return new ValueEntry(ValueEntryKind.Path, Garden.Pear(path, null), null);
    }

    ValueEntry(ValueEntryKind kind, IPear value, ITypeAssistant assistant)
    {
      Kind = kind;
      Pear = value;
      Assistant = assistant;
      if (kind == ValueEntryKind.Edit)
      {
        HasDragArea = true;
        // Editing in place requires that text can be turned back into a value, fully or partly.
        HasEditArea = assistant.ZupportsFullRoundTripping || assistant.ZupportsPartialRoundTripping;
        HasPickArea = assistant.ZupportsPick;

        // Empty pears show blank text instead of asking the assistant to describe nothing.
        if (value.IsEmpty) { Text = string.Empty; }
        else { Text = assistant.DescribePrimary(value); }
      }
      else if (kind == ValueEntryKind.Make)
      {
        HasDragArea = false;
        HasEditArea = false;
        HasPickArea = assistant.ZupportsPick;

        Text = string.Empty;
      }
      else if (kind == ValueEntryKind.Path)
      {
        HasDragArea = true;
        HasEditArea = true;
        HasPickArea = false;

        Text = value.Item.ToString();
      }
    }

    /// <summary>
    /// Gets the kind of value entry.
    /// </summary>
    public ValueEntryKind Kind { get; }

    /// <summary>
    /// Gets the type assistant that serves primary data for this value.
    /// </summary>
    public ITypeAssistant Assistant { get; }
    /// <summary>
    /// Gets the processing pear that corresponds to this value entry; this value is likely to be null
    /// if the value <see cref="Kind"/> is <see cref="ValueEntryKind.Make"/>.
    /// </summary>
    public IPear Pear { get; }

    /// <summary>
    /// Gets a value indicating whether the value entry has a drag area.
    /// </summary>
    public bool HasDragArea { get; }
    /// <summary>
    /// Gets a value indicating whether the value entry has an edit area.
    /// </summary>
    public bool HasEditArea { get; }
    /// <summary>
    /// Gets a value indicating whether the value entry has a pick area.
    /// </summary>
    public bool HasPickArea { get; }

    /// <summary>
    /// Gets the UI text for this value entry.
    /// </summary>
    public string Text { get; private set; }

    RectangleF _bounds;
    internal RectangleF Bounds
    {
      get { return _bounds; }
      set
      {
        // Sub-areas are recalculated only when the bounds actually change.
        if (_bounds.Equals(value)) { return; }
        _bounds = value;
        // A missing drag or pick area keeps a zero-width rectangle at the edge, so EditBounds
        // always fills the space between them.
        if (HasDragArea) { DragBounds = new RectangleF(value.X, value.Y, 16.0f, value.Height); }
        else { DragBounds = new RectangleF(value.X, value.Y, 0.0f, value.Height); }
        if (HasPickArea) { PickBounds = new RectangleF(value.Right - 18.0f, value.Y, 18.0f, value.Height); }
        else { PickBounds = new RectangleF(value.Right, value.Y, 0.0f, value.Height); }
        // The edit area always fills what is left between the drag grip (16 wide) and the pick
        // button (18 wide).
        EditBounds = RectangleF.FromSides(DragBounds.Right, value.Y, PickBounds.Left, value.Bottom);
      }
    }

    internal RectangleF DragBounds { get; private set; }
    internal RectangleF PickBounds { get; private set; }
    internal RectangleF EditBounds { get; private set; }

    internal bool Selected { get; set; } = false;
    internal bool Dragging { get; set; } = false;
    internal bool PickHover { get; set; } = false;

    internal void Draw(Context context)
    {
      // The shadow is drawn first so the frame fill covers its inner part.
      if (Dragging) { context.Graphics.DrawOutsideShadow(Bounds, 8, 0.5f); }

      var frameColour = Selected ? SystemColors.Highlight : SystemColors.Control;
      var textColour = Selected ? SystemColors.HighlightText : SystemColors.ControlText;

      context.Graphics.FillRectangle(frameColour, Bounds);

      if (HasDragArea) { context.Graphics.DrawBarDimples(DragBounds.Center); }
      if (HasPickArea)
      {
        var ic = new IconContext(context, PickBounds, frameColour);
        _pickIcon.Draw(ic);
      }
      
      if (Kind == ValueEntryKind.Make)
      {
        context.Graphics.DrawTextInFrame(StandardFonts.Mono(), textColour, "(add)", EditBounds, TextAlignment.Center);
      }
      else if (Kind == ValueEntryKind.Edit)
      {
        if (HasEditArea) { context.Graphics.DrawTextInFrame(StandardFonts.Mono(), textColour, Text, EditBounds); }
        else { context.Graphics.DrawTextInFrame(StandardFonts.Mono(FontSize.Normal, FontStyle.Italic), textColour, Text, EditBounds); }
      }
      else
      {
        context.Graphics.DrawTextInFrame(StandardFonts.Mono(), textColour, Text, EditBounds, TextAlignment.Right);
      }

      // The outline is drawn last so it sits on top of the fill and the text.
      if (Dragging) { context.Graphics.DrawRectangle(textColour, Bounds); }
    }
  }
}
