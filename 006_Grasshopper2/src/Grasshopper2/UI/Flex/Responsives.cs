/*
 * Keeps an ordered list of responsive items, with no duplicates, for an owning flex control, and
 * passes each item's RedrawRequired event on to the owner's ScheduleRedraw. Removing an item
 * detaches that link and clears the item's focus.
 */
using System.Collections.Generic;

namespace Grasshopper2.UI.Flex;

internal sealed class Responsives
{
  private readonly List<IResponsive> _list;

  public Responsives(IFlexControl owner)
  {
    Owner = owner;
    _list = new List<IResponsive>();
  }

  public IFlexControl Owner { get; }

  public int Count => _list.Count;

  public IResponsive this[int index] => _list[index];

  /// <summary>
  /// Both enumerators read the live list by index, so changing the list mid-loop can skip or repeat
  /// items.
  /// </summary>
  public IEnumerable<IResponsive> Forwards
  {
    get
    {
      for (int i = 0; i < _list.Count; i++)
        yield return _list[i];
    }
  }

  public IEnumerable<IResponsive> Backwards
  {
    get
    {
      for (int i = _list.Count - 1; i >= 0; i--)
        yield return _list[i];
    }
  }

  public bool Add(IResponsive responsive)
  {
    if (responsive == null) return false;
    // Null or already present items return false, so each item is subscribed at most once.
    if (_list.Contains(responsive)) return false;
    _list.Add(responsive);
    responsive.Responder.RedrawRequired += RedrawHandler;
    return true;
  }

  public bool Remove(IResponsive responsive)
  {
    if (responsive == null) return false;

    int index = _list.IndexOf(responsive);
    if (index < 0) return false;

    _list.RemoveAt(index);
    responsive.Responder.RedrawRequired -= RedrawHandler;
    responsive.Responder.HasFocus = false;
    return true;
  }

  private void RedrawHandler(object sender, System.EventArgs e)
  {
    Owner.ScheduleRedraw();
  }
}
