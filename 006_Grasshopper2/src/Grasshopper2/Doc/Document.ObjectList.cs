/*
 * Exposes the object list and redraws the display when an object's display changes, but only while
 * the document is Active.
 */
namespace Grasshopper2.Doc;

public partial class Document
{
  public ObjectList Objects { get; }

  private void RegisterObjectListEvents()
  {
    Objects.ObjectDisplayChanged += ObjectDisplayHandler;
  }

  private void ClearObjectListEvents()
  {
    Objects.ObjectDisplayChanged -= ObjectDisplayHandler;
  }

  private void UndoModifiedHandler(object? sender, EventArgs e)
    => Modify();

  private void ObjectDisplayHandler(object? sender, ObjectEventArgs e)
  {
    if (State == DocumentState.Active)
      Display.UpdateDisplay();
  }
}
