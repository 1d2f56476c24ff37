using System;
using System.Linq;

using GrasshopperIO;

using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents an undoable action for resizing an object.
  /// </summary>
  [IoId("00000000-bf00-4571-a83b-c236d7c7820e")]
  public sealed class ResizeAction : ObjectAction
  {
    private static readonly IIcon _icon = AbstractIcon.FromResource(
      typeof(ResizeAction));

    public override IIcon Icon => _icon;

    /// <summary>
    /// Constructs a new undo action from a specified document object.
    /// </summary>
    /// <param name="obj">Target object.</param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the attributes of <paramref name="obj"/> do not implement the
    /// <see cref="IResizableAttributes"/> interface.
    /// </exception>
    public ResizeAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      // Only objects with resizable attributes are accepted; anything else throws here instead of
      // at undo time.
      if (obj.Attributes is IResizableAttributes attr)
      {
        Size = attr.Size;
        Pivot = attr.Pivot;
      }
      else
      {
        throw new InvalidOperationException("The '" + nameof(ResizeAction)
          + "' undo operation is only supported on objects whose"
          + " attributes implement '" + nameof(IResizableAttributes) + "' interface.");
      }
    }
    /// <summary>
    /// Constructs an existing action from an IO reader.
    /// </summary>
    /// <param name="reader">An IO reader.</param>
    public ResizeAction(IReader reader) : base(reader)
    {
      Size = reader.EtoSizeF(nameof(Size));
      Pivot = reader.EtoPointF(nameof(Pivot));
    }
    /// <summary>
    /// Stores this action in the provided IO writer instance.
    /// </summary>
    /// <param name="writer">IO writer instance.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.EtoSizeF(nameof(Size), Size);
      writer.EtoPointF(nameof(Pivot), Pivot);
    }

    /// <summary>
    /// Gets the size that was undone by this action.
    /// Perform the action to restore this.
    /// </summary>
    public SizeF Size { get; private set; }
    public PointF Pivot { get; private set; }

    /// <summary>
    /// Swaps the stored and current size and pivot, so the same method serves undo and redo. For
    /// example, stored 100x50 and current 120x60 leave the object at 100x50 and the action holding
    /// 120x60.
    /// </summary>
    protected override void PerformUndoInternal(
      Document doc, IDocumentObject obj)
    {
      if (obj.Attributes is IResizableAttributes attr)
      {
        var oldSize = attr.Size;
        var oldPivot = attr.Pivot;

        attr.Size = Size;
        attr.Pivot = Pivot;

        Size = oldSize;
        Pivot = oldPivot;
      }
      else
      {
        throw UndoException.WrongObject;
      }
    }
    protected override void PerformRedoInternal(
      Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }

    /// <summary>
    /// A newer resize action may replace this one, and resize and pivot actions may be combined
    /// with each other.
    /// </summary>
    public override bool CanReplace(Action action)
    {
      if (action is ResizeAction) return true;
      return false;
    }
    public override bool CanCombine(Action action)
    {
      if (action is ResizeAction) return true;
      if (action is PivotAction) return true;
      return false;
    }
  }
}
