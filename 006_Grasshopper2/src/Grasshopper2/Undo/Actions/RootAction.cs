/*
 * Marks the root of an undo history. It has no effects, and undoing or redoing it throws an
 * UndoException.
 */
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-5ec4-456c-aa4e-d262cb3f03ab")]
  [UiName("Inert Root")]
  internal sealed class RootAction : Action
  {
    internal RootAction()
      : base(Effects.None)
    {
    }
    internal RootAction(IReader reader)
      : base(reader)
    {
    }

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
