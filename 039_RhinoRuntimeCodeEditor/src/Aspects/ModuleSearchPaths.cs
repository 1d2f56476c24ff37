/*
 * Edits an ordered list of search-path URIs for one language spec and tracks a current selection.
 * Changing the spec, either directly or through a bound language options aspect, reloads the list
 * from SearchPaths.Default. ApplyChanges writes the list back only while Enabled. Skip reloads the
 * stored paths, and Reset empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class ModuleSearchPaths :
    ChoiceListAspect<Uri>,
    IModuleSearchPathsAspect
  {
    public ITipAspect Tip
    {
      get => m_tip;
      protected set
      {
        if (m_tip == value) { return; }

        m_tip = value;
        OnPropertyChanged(nameof(Tip));
      }
    }
    public LanguageSpec LanguageSpec
    {
      get => m_spec;
      set
      {
        // Null becomes LanguageSpec.Any. The list is reloaded before the property notification, so
        // listeners already see the new paths.
        var val = value ?? LanguageSpec.Any;
        if (m_spec != val)
        {
          m_spec = val;
          OnLanguageSpecChanged();
          OnPropertyChanged(nameof(LanguageSpec));
        }
      }
    }
    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled != value)
        {
          m_enabled = value;
          OnPropertyChanged(nameof(Enabled));
        }
      }
    }

    protected ITipAspect m_tip;
    protected LanguageSpec m_spec = LanguageSpec.Any;
    protected bool m_enabled = true;

    public ModuleSearchPaths(ITipAspect tip) : base(-1)
    {
      m_tip = tip;
    }


    public void Bind(ILanguageOptionsAspect options)
    {
      Bind<LanguageSpec>(
        s => LanguageSpec = s ?? LanguageSpec.Any,
        options,
        nameof(options.LanguageSpec)
      );
    }


    public bool Contains(Uri path)
    {
      return m_items.Contains(path);
    }

    public void Set(IEnumerable<Uri> paths)
    {
      m_items.ReplaceAny(paths);
      // Selects the first path, or the base's default index when the new list is empty.
      CurrentIndex = paths.Any() ? 0 : m_defaultIndex;
    }

    public void Add(Uri path)
    {
      m_items.Add(path);
      // If IndexOf does not find the path (-1), the selection is left as it was.
      var index = m_items.IndexOf(path);
      if (index >= 0 && index < m_items.Count)
      {
        CurrentIndex = index;
      }
    }

    public void RemoveSelected()
    {
      var selected = CurrentIndex;
      if (selected >= 0 && selected < Count)
      {
        // The previous item is selected, clamped at zero. For example, removing index 3 selects 2,
        // and removing index 0 selects the item that moved into slot 0.
        var firstIndex = selected - 1;
        firstIndex = firstIndex >= 0 ? firstIndex : 0;

        m_items.RemoveAt(selected);
        CurrentIndex = firstIndex;
      }
    }

    public void MoveSelectedUp()
    {
      var selected = CurrentIndex;
      if (selected > -1)
      {
        var newIndex = selected - 1;
        // At either end the move returns with no change: up from index 0, or down from the last
        // index.
        if (newIndex < 0) { return; }
        m_items.Move(selected, newIndex);
        CurrentIndex = newIndex;
      }
    }

    public void MoveSelectedDown()
    {
      var selected = CurrentIndex;
      if (selected > -1)
      {
        var newIndex = selected + 1;
        if (newIndex >= m_items.Count) { return; }
        m_items.Move(selected, newIndex);
        CurrentIndex = newIndex;
      }
    }

    public void ApplyChanges()
    {
      if (m_enabled)
      {
        // Each URI is normalised with ToNormPath before it is stored for the spec.
        SearchPaths.Default.SetSearchPaths(
          m_spec, m_items.Select(p => p.ToNormPath())
        );
      }
    }

    public void Skip()
    {
      ResetPaths();
    }

    public void Reset()
    {
      Set(Array.Empty<Uri>());
    }

    protected virtual void OnLanguageSpecChanged()
    {
      ResetPaths();
    }

    protected void ResetPaths()
    {
      var items = new List<Uri>();
      foreach(var path in SearchPaths.Default.GetSearchPaths(m_spec))
      {
        // Only paths whose source language spec matches the current spec are kept, and paths that
        // yield no URI are dropped.
        if (m_spec.Matches(path.Source.LanguageSpec))
        {
          var uri = path.Path.ToUri();
          if (uri is not null)
          {
            items.Add(uri);
          }
        }
      }
      Set(items);
    }
  }
}
