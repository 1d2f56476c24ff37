/*
 * Describes selectable groups of site items and a choice list of them in which disabled groups are
 * skipped. SiteGroup holds a title and flags for enabled state and for which kinds of entries may
 * be enumerated, each raising a property change only when its value really changes.
 * SiteGroupsAspect redirects each selection to the nearest enabled group in the direction of
 * travel, offers step-back and step-forward helpers, and disposes its groups with itself.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Rhino.Runtime.Code.Serialization;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Used to distinguish non-code item groups in a list of site items.
  /// </summary>
  public abstract class SiteGroup : Binder
  {


    protected string m_title = string.Empty;
    protected bool m_enabled = true;

    protected bool m_canEnumProjects = false;
    protected bool m_canEnumUnknowns = false;
    protected bool m_canEnumHidden;

    public string Title
    {
      get => m_title;
      protected set
      {
        // A null title is stored as an empty string, so Title never returns null.
        var toSet = value ?? string.Empty;
        if (m_title != toSet)
        {
          m_title = toSet;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    public bool Enabled
    {
      get => m_enabled;
      protected set
      {
        if (m_enabled != value)
        {
          m_enabled = value;
          OnPropertyChanged(nameof(Enabled));
        }
      }
    }

    public bool CanEnumerateProjects
    {
      get => m_canEnumProjects;
      protected set
      {
        if (m_canEnumProjects != value)
        {
          m_canEnumProjects = value;
          OnPropertyChanged(nameof(CanEnumerateProjects));
        }
      }
    }

    public bool CanEnumerateUnknowns
    {
      get => m_canEnumUnknowns;
      protected set
      {
        if (m_canEnumUnknowns != value)
        {
          m_canEnumUnknowns = value;
          OnPropertyChanged(nameof(CanEnumerateUnknowns));
        }
      }
    }

    public bool CanEnumerateHidden
    {
      get => m_canEnumHidden;
      protected set
      {
        if (m_canEnumHidden != value)
        {
          m_canEnumHidden = value;
          OnPropertyChanged(nameof(CanEnumerateHidden));
        }
      }
    }

    public SiteGroup(string title)
    {
      this.Title = title;
    }
  }



  public abstract class SiteGroupsAspect
    : ChoiceListAspect<SiteGroup>, ISiteGroupsAspect
  {

    public int EnabledGroupsCount
    {
      get => m_items.Count((g) => g.Enabled);
    }

    protected SiteGroupsAspect(int defaultIndex)
       : base(defaultIndex)
    { }


    public void TrySelectPrev()
    {
      int i = m_selected - 1;
      // Clamps at 0, so stepping back from the first group asks for index 0 again.
      i = i <= 0 ? 0 : i;
      CurrentIndex = i;
    }

    public void TrySelectNext()
    {
      int i = m_selected + 1;
      // The upper clamp is Count, not Count - 1; a forward search from Count finds no group, so
      // stepping past the end keeps the selection. With 3 groups and 2 selected, i becomes 3 and
      // SetSelected changes nothing.
      i = i < m_items.Count ? i : m_items.Count;
      CurrentIndex = i;
    }

    protected override void SetSelected(int index)
    {
      // An index at or past the current one searches forward for an enabled group, a lower one
      // searches backward; if none is found the selection stays. For groups [enabled, disabled,
      // enabled] with 0 selected, index 1 resolves to 2.
      if (index >= m_selected
          && TryPickEnabledOrNext(index, out var next))
      {
        base.SetSelected(next);
      }
      else if (index < m_selected
        && TryPickEnabledOrPrev(index, out var prev))
      {
        base.SetSelected(prev);
      }
    }

    protected bool TryPickEnabledOrNext(int index, out int next)
    {
      next = 0;

      for (int i = index; i < m_items.Count; i++)
      {
        // Negative start indexes are skipped, so a search from -2 effectively starts at 0.
        if (i >= 0 && m_items[i].Enabled)
        {
          next = i;
          return true;
        }
      }

      return false;
    }

    protected bool TryPickEnabledOrPrev(int index, out int prev)
    {
      prev = 0;

      for (int i = index; i >= 0; i--)
      {
        // Indexes past the end are skipped, so a start beyond the list falls back to the last
        // enabled group.
        if (i < m_items.Count && m_items[i].Enabled)
        {
          prev = i;
          return true;
        }
      }

      return false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_items.ForEach((ga) => {
          ga.Dispose();
        });
      }

      base.Dispose(disposing);
    }
  }
}
