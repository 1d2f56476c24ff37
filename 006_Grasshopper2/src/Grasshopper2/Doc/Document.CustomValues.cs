/*
 * Any change to or deletion of a custom value marks the document modified.
 */
namespace Grasshopper2.Doc;

public partial class Document
{
  public KeyedValues CustomValues { get; }

  private void RegisterCustomValuesEvents()
  {
    CustomValues.ValueChanged += (_, _) => { Modify(); };
    CustomValues.ValueDeleted += (_, _) => { Modify(); };
  }
}
