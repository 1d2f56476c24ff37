// Stand-in for the host scripting core (Rhino.Runtime.Code): an item added to or removed from a collection.

namespace Rhino.Runtime.Code;

public sealed class Change<T>
{
  public Change(ChangeKind kind, T item)
  {
    Kind = kind;
    Item = item;
  }

  public ChangeKind Kind { get; }
  public T Item { get; }
}
