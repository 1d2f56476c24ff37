/*
 * View model over a toolbar macro node. Clicks and edits act only when TryGetData yields a
 * ToolbarIcon and do nothing otherwise. Edit then raises a data-changed notification for that
 * icon. BeginMove and EndMove switch the draggable flag on and off.
 */
namespace Rhino.Toolbars.Models {
  internal class MacroIconViewModel : DataNodeViewModel {
    public bool ElementIsDraggable { get; private set; }

    public MacroIconViewModel(IO.ToolbarMacro data) : base(data) { }

    public void ClickLeft() {
      if (!TryGetData(out IO.Structures.ToolbarIcon data)) {
        return;
      }

      _ = data.Left;
    }

    public void ClickRight() {
      if (!TryGetData(out IO.Structures.ToolbarIcon data)) {
        return;
      }

      _ = data.Right;
    }

    public void BeginMove() {
      ElementIsDraggable = true;
    }

    public void EndMove() {
      ElementIsDraggable = false;
    }

    internal void BeginCopy() {

    }

    internal void EndCopy() {

    }

    public void Edit() {
      if (!TryGetData(out IO.Structures.ToolbarIcon data)) {
        return;
      }

      RaiseDataChanged(data);
    }
  }
}
