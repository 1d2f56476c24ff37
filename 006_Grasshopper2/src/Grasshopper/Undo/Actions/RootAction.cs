/*
 * Marks the base of an undo history. It carries no data beyond the base action and has no effects,
 * and both undo and redo throw an UndoException, so any attempt to step past it fails.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.UI.Dialogs;
using Grasshopper.UI.Base;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-5ec4-456c-aa4e-d262cb3f03ab")]
  internal sealed class RootAction : Action
  {
    private static readonly IIcon _icon = AbstractIcon.FromResource(
      typeof(RootAction));

    public override IIcon Icon => _icon;

    /// <summary>
    /// Both constructors are internal, so only this assembly creates the root or reads it back from
    /// stored data.
    /// </summary>
    internal RootAction() : base(Effects.None) { }
    internal RootAction(IReader reader) : base(reader) { }

    protected override void PerformUndoInternal(Document doc)
    {
      throw new UndoException("The root of an undo history cannot be undone.");
    }
    protected override void PerformRedoInternal(Document doc)
    {
      throw new UndoException("The root of an undo history cannot be redone.");
    }
  }
}
