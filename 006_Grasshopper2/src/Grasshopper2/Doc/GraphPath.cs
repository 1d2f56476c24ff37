/*
 * Holds an ordered, fixed sequence of node ids, copied into an array when constructed. A path is
 * closed when its first id equals its last, so a one-element path counts as closed and an empty
 * one does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Doc;

public class GraphPath : IEnumerable<Guid>
{
  readonly Guid[]? _path;

  public GraphPath(IEnumerable<Guid> path)
  {
    if (path is null)
      throw new ArgumentNullException(nameof(path));
    _path = path.ToArray();
  }

  public int Length => _path!.Length;
  public bool IsClosed
  {
    get
    {
      if (Length == 0)
        return false;
      return _path![0] == _path[_path!.Length - 1];
    }
  }
  public Guid this[int index] => _path![index];

  public IEnumerator<Guid> GetEnumerator()
  {
    for (int i = 0; i < _path!.Length; i++)
      yield return _path[i];
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    for (int i = 0; i < _path!.Length; i++)
      yield return _path[i];
  }
}
