/*
 * Ready-made forms of the select-index list aspect. Each one builds its own ListAspectList<T>
 * backing store, either empty or filled from the given items, and passes it to the base together
 * with the default index. The one-parameter form uses T as its output type too.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Select index list aspect.
/// </summary>
public class SelectIndexListAspect<T, TOut>
  : SelectIndexListAspect<ListAspectList<T>, T, TOut>
    where T : TOut
{
  public SelectIndexListAspect(int defaultIndex)
    : base(new ListAspectList<T>(), defaultIndex)
  { }

  public SelectIndexListAspect(int defaultIndex, IEnumerable<T> items)
    : base(new ListAspectList<T>(items), defaultIndex)
  { }
}

/// <summary>
/// Select index list aspect.
/// </summary>
public class SelectIndexListAspect<T>
  : SelectIndexListAspect<T, T>
{
  public SelectIndexListAspect(int defaultIndex)
    : base(defaultIndex)
  { }

  public SelectIndexListAspect(int defaultIndex, IEnumerable<T> items)
    : base(defaultIndex, items)
  { }
}
