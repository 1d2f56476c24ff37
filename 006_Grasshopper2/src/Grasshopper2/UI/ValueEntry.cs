/*
 * Describes one row for entering a value, built in one of three kinds. Make shows "(add)", Edit
 * shows an existing value described by a type assistant, and Path shows a path. The kind decides
 * which areas exist: a drag handle on the left, a pick button on the right, and an edit region
 * between them. Setting Bounds splits the rectangle into these areas, and Draw paints the
 * background, handle, icon and text according to the kind and the Selected and Dragging flags.
 */
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI
{
  public sealed class ValueEntry
  {
    //
    // static
    //

    public static ValueEntry Create(ITypeAssistant assistant)
    {
      // Make still needs an assistant, because the constructor reads ZupportsPick from it.
      if (assistant is null) throw new System.ArgumentNullException(nameof(assistant));

      return new ValueEntry(ValueEntryKind.Make, null, assistant);
    }

    public static ValueEntry Create(IPear value, ITypeAssistant assistant)
    {
      if (assistant is null) throw new System.ArgumentNullException(nameof(assistant));

      return new ValueEntry(ValueEntryKind.Edit, value, assistant);
    }

    public static ValueEntry Create(Path path)
    {
      // A path entry has no assistant; its text comes from the wrapped item's ToString.
      return new ValueEntry(ValueEntryKind.Path, Garden.Pear(path), null);
    }

    /// <summary>
    /// A single icon is shared by all instances.
    /// </summary>
    private static readonly IIcon _pickIcon = AbstractIcon.FromName("EditEntry");

    private ValueEntry(ValueEntryKind kind, IPear value, ITypeAssistant assistant)
    {
      Kind = kind;
      Assistant = assistant;
      Pear = value;

      switch (kind)
      {
        case ValueEntryKind.Edit:
          HasDragArea = true;
          // Editing is offered only when the assistant supports round-tripping; otherwise Draw
          // shows the text in italics.
          HasEditArea = assistant.ZupportsRoundTripping;
          HasPickArea = assistant.ZupportsPick;
          // A null value shows empty text.
          if (value is null)
          {
            Text = string.Empty;
          }
          else
          {
            Text = assistant.DescribePrimary(value);
          }
          return;

        case ValueEntryKind.Make:
          HasDragArea = false;
          HasEditArea = false;
          HasPickArea = assistant.ZupportsPick;
          Text = string.Empty;
          return;

        case ValueEntryKind.Path:
          HasDragArea = true;
          HasEditArea = true;
          HasPickArea = false;
          Text = value.Item.ToString();
          return;
      }
    }

    //
    // per-instance fields
    //

    private RectangleF _bounds;

    //
    // per-instance properties
    //

    public ValueEntryKind Kind { get; }
    public ITypeAssistant Assistant { get; }
    public IPear Pear { get; }

    public bool HasDragArea { get; }
    public bool HasEditArea { get; }
    public bool HasPickArea { get; }

    public string Text { get; private set; }

    internal RectangleF Bounds
    {
      get { return _bounds; }
      set
      {
        // Identical bounds skip recomputing the sub-areas.
        if (_bounds.Equals(value))
        {
          return;
        }

        _bounds = value;
        // A missing area gets zero width at its edge, so the edit region always fills the space
        // between. For example, X 0 and width 200 give drag 0 to 16, pick 182 to 200 and edit 16
        // to 182.
        DragBounds = HasDragArea ? new RectangleF(value.X, value.Y, 16, value.Height) : new RectangleF(value.X, value.Y, 0, value.Height);
        PickBounds = HasPickArea ? new RectangleF(value.Right - 18, value.Y, 18, value.Height) : new RectangleF(value.Right, value.Y, 0, value.Height);
        EditBounds = RectangleF.FromSides(DragBounds.Right, value.Y, PickBounds.Left, value.Bottom);
      }
    }

    internal RectangleF DragBounds { get; private set; }
    internal RectangleF PickBounds { get; private set; }
    internal RectangleF EditBounds { get; private set; }

    internal bool Selected { get; set; }

    internal bool Dragging { get; set; }
    internal bool PickHover { get; set; }

    //
    // per-instance methods
    //

    internal void Draw(Context context)
    {
      if (Dragging)
      {
        // The shadow is drawn before the fill.
        context.Graphics.DrawOutsideShadow(Bounds, ShadowSize.Narrow);
      }

      var paper = Selected ? SystemColors.Highlight : SystemColors.Control;
      var ink = Selected ? SystemColors.HighlightText : SystemColors.ControlText;
      context.Graphics.FillRectangle(paper, Bounds);

      if (HasDragArea)
      {
        context.Graphics.DrawBarDimples(DragBounds.Center, true);
      }

      if (HasPickArea)
      {
        // The icon is given the row's background colour.
        var iconContext = new IconContext(context, PickBounds, paper);
        _pickIcon.Draw(iconContext);
      }

      // Make centres "(add)", Edit aligns left and uses italics when it cannot be edited, and Path
      // aligns right.
      if (Kind == ValueEntryKind.Make)
      {
        context.Graphics.DrawTextInFrame(StandardFonts.Mono(), ink, "(add)", EditBounds, TextAlignment.Center);
      }
      else if (Kind == ValueEntryKind.Edit)
      {
        if (HasEditArea)
        {
          context.Graphics.DrawTextInFrame(StandardFonts.Mono(), ink, Text, EditBounds, TextAlignment.Left);
        }
        else
        {
          context.Graphics.DrawTextInFrame(StandardFonts.Mono(FontSize.Normal, FontStyle.Italic), ink, Text, EditBounds, TextAlignment.Left);
        }
      }
      else
      {
        context.Graphics.DrawTextInFrame(StandardFonts.Mono(), ink, Text, EditBounds, TextAlignment.Right);
      }

      if (Dragging)
      {
        // The outline is drawn last so that it sits on top of the fill and text.
        context.Graphics.DrawRectangle(ink, Bounds);
      }
    }
  }
}
