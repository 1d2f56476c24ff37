/*
 * Represents one tab entry: a Guid identity, a Nomen giving its placement and rank, a visibility
 * flag and an icon fetched lazily. Apart from caching the icon and the shadow task, an item never
 * changes. Each With method returns this when the value is already equal, which lets ApplyFunc
 * tell a rule that had no effect. The drop shadow is drawn on a background task when first asked
 * for, and it is shown only once that task has finished.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using System;
using System.Threading.Tasks;

namespace Grasshopper2.UI.TabbedPanel
{
  public sealed class CompositionItem
  {

    //
    // PUBLIC
    //

    public CompositionItem(Nomen nomen, Func<IIcon> icon, Guid id, bool visible) : this(nomen, icon, null, id, visible)
    { }

    //Nomen may NOT be null.
    private CompositionItem(Nomen nomen, Func<IIcon> iconFunction, IIcon icon, Guid id, bool visible)
    {
      Id = id;
      _icon = icon;
      _iconRetriever = iconFunction;
      Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      Visible = visible;
    }

    public IIcon Icon
    {
      get
      {
        // The first read runs the retriever and then drops it, so it runs at most once. If it
        // returned null, later reads return null without trying again.
        IIcon result = _icon;
        if (result is null)
        {
          result = _iconRetriever?.Invoke();
          _icon = result ?? _icon;
          _iconRetriever = null;
        }
        return result;
      }
    }

    public Guid Id { get; }

    public Nomen Nomen { get; }

    public bool Visible { get; }

    /// <summary>
    /// Returns null while shadows are turned off or while the drawing task is missing or
    /// unfinished. The task invalidates the tabs once drawn, so a later repaint can pick up the
    /// bitmap.
    /// </summary>
    public Bitmap IconDropShadow
    {
      get
      {
        if (!Settings.TabIconShadows)
          return null;

        Task<Bitmap> task = IconDropShadowTask;
        if (task?.Status != TaskStatus.RanToCompletion)
          return null;
        return task.Result;
      }
    }

    internal Task<Bitmap> IconDropShadowTask
    {
      get
      {
        // At most one task is started per item, and only for AbstractIcon icons. For other icons
        // the field stays null and is checked again on every read.
        if (_taskShadow is null && Settings.TabIconShadows)
        {
          IIcon icon = Icon;
          if (icon is AbstractIcon ai)
          {
            _taskShadow = Task.Run(() =>
            {
              Bitmap bitmap = ai.DrawDropShadow(new Size(24, 24), 3, 0.25f);
              Editor.Instance?.Tabs.InvalidateSafe();
              return bitmap;
            });
          }
        }
        return _taskShadow;
      }
    }

    internal CompositionItem WithNomen(Nomen nomen)
    {
      if (Nomen.Equals(nomen))
        return this;

      // The new item shares the retriever and the cached icon, but not the shadow task, so its
      // shadow is drawn again.
      return new CompositionItem(nomen, _iconRetriever, _icon, Id, Visible);
    }

    internal CompositionItem WithSlot(int slot)
    {
      if (Nomen.Slot == slot)
        return this;
      return WithNomen(Nomen.WithSlot(slot));
    }

    internal CompositionItem WithRank(Rank rank)
    {
      if (Nomen.Rank == rank)
        return this;
      return WithNomen(Nomen.WithRank(rank));
    }

    internal CompositionItem WithSort(string key)
    {
      // Sort keys are compared with Equals here, while chapter and section names below use ordinal
      // comparison.
      if (Nomen.SortKey.Equals(key))
        return this;
      return WithNomen(Nomen.WithSortKey(key));
    }

    internal CompositionItem WithChapter(string chapter)
    {
      if (Nomen.Chapter.Equals(chapter, StringComparison.Ordinal))
        return this;
      return WithNomen(Nomen.WithChapter(chapter));
    }

    internal CompositionItem WithSection(string section)
    {
      if (Nomen.Section.Equals(section, StringComparison.Ordinal))
        return this;
      return WithNomen(Nomen.WithSection(section));
    }

    internal CompositionItem WithVisibility(bool visibility)
    {
      if (Visible == visibility)
        return this;
      return new CompositionItem(Nomen, _iconRetriever, _icon, Id, visibility);
    }

    internal CompositionItem Sort(Selector selector, string replacement)
    {
      // A Guid list in the selector takes precedence, and then the item name is ignored.
      if (selector.Guids is null)
      {
        if (Nomen.Name.WildcardMatch(selector.Item))
          return WithSort(replacement);
      }
      else if (selector.Guids.Contains(Id))
        return WithSort(replacement);
      return this;
    }


    //
    // INTERNAL
    //

    private Func<IIcon> _iconRetriever;
    private IIcon _icon;
    private Task<Bitmap> _taskShadow;
  }
}
