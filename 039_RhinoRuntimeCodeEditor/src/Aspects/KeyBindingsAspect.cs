/*
 * Keeps a registry with one KeyBinding per registered command and shows a filtered view of it
 * through the base list's items. Read captures the stored settings element and binds saved keys
 * for commands already registered. Register does the same for commands added later, so either
 * order gives the same bindings. Edits go through Assign, Reset or Skip, and ApplyChanges pushes
 * the assigned keys onto the commands. The setters keep the bound-only, search-term and
 * search-keys filters exclusive: setting one clears the other two, and each setter then calls
 * Refresh to rebuild the visible items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class KeyBindingsAspect<TKey> :
    ListAspect<KeyBinding>,
    IKeyBindingsAspect
    where TKey : CommandKeys
  {
    public bool HasChanges
    {
      // Computed over the whole registry, so the active filters never change it.
      get => m_registry.Any(b => b.IsBound);
    }
    public bool HasSearchTerm { get; protected set; }
    public bool HasSearchKeys { get; protected set; }

    public bool BoundOnly
    {
      get => m_boundOnly;
      set
      {
        // Only a real change clears the text and key filters and refreshes; setting the same value
        // raises no notifications.
        if (m_boundOnly != value)
        {
          m_boundOnly = value;

          m_searchTerm = String.Empty;
          m_searchKeys = CommandKeys.None;

          HasSearchTerm = !String.IsNullOrWhiteSpace(m_searchTerm);
          HasSearchKeys = !m_searchKeys.IsNone;

          OnPropertyChanged(nameof(BoundOnly));
          OnPropertyChanged(nameof(SearchTerm));
          OnPropertyChanged(nameof(HasSearchTerm));
          OnPropertyChanged(nameof(SearchKeys));
          OnPropertyChanged(nameof(HasSearchKeys));

          Refresh();
        }
      }
    }

    public string SearchTerm
    {
      get => m_searchTerm;
      set
      {
        var normVal = value ?? String.Empty;
        // Null is normalised to empty before the comparison, so assigning null while the term is
        // already empty does nothing.
        if (m_searchTerm?.Equals(normVal) ?? false) { return; }
        m_boundOnly = false;
        m_searchTerm = normVal;
        m_searchKeys = CommandKeys.None;

        HasSearchTerm = !String.IsNullOrWhiteSpace(m_searchTerm);
        HasSearchKeys = !m_searchKeys.IsNone;

        OnPropertyChanged(nameof(BoundOnly));
        OnPropertyChanged(nameof(SearchTerm));
        OnPropertyChanged(nameof(HasSearchTerm));
        OnPropertyChanged(nameof(SearchKeys));
        OnPropertyChanged(nameof(HasSearchKeys));

        Refresh();
      }
    }

    public CommandKeys SearchKeys
    {
      get => m_searchKeys;
      set
      {
        // The comparison is by reference, not Equals, so an equal but distinct CommandKeys
        // instance still clears the other filters and refreshes.
        if (ReferenceEquals(m_searchKeys, value)) { return; }
        m_boundOnly = false;
        m_searchTerm = String.Empty;
        m_searchKeys = value;

        HasSearchTerm = !String.IsNullOrWhiteSpace(m_searchTerm);
        HasSearchKeys = !m_searchKeys.IsNone;

        OnPropertyChanged(nameof(BoundOnly));
        OnPropertyChanged(nameof(SearchTerm));
        OnPropertyChanged(nameof(HasSearchTerm));
        OnPropertyChanged(nameof(SearchKeys));
        OnPropertyChanged(nameof(HasSearchKeys));

        Refresh();
      }
    }

    /// <summary>
    /// m_registry holds every registered binding in registration order, while the base's m_items
    /// holds only the current filtered view.
    /// </summary>
    protected readonly List<KeyBinding> m_registry = new List<KeyBinding>();
    protected CommandKeys m_searchKeys = CommandKeys.None;
    protected string m_searchTerm = String.Empty;

    /// <summary>
    /// Set by Read. Register uses it to bind keys for commands registered after the read, and Write
    /// uses it to copy through entries for unregistered ids.
    /// </summary>
    protected Element m_element;
    protected bool m_boundOnly = false;

    public KeyBindingsAspect() { }
    public KeyBindingsAspect(IComparer<KeyBinding> comparer)
      : base(new ListAspectSortedList<KeyBinding>(comparer)) { }

    public IEnumerable<KeyBinding> GetBoundBindings()
    {
      foreach (var b in m_registry)
      {
        if (b.IsBound) { yield return b; }
      }
    }

    /// <summary>
    /// None keys never match, even if some binding has None keys. The first match in registration
    /// order wins.
    /// </summary>
    public bool TryFindBinding(CommandKeys keys, out KeyBinding binding)
    {
      foreach (var b in m_registry)
      {
        if (!keys.IsNone && keys.Equals(b.Keys))
        {
          binding = b;
          return true;
        }
      }
      binding = null;
      return false;
    }

    /// <summary>
    /// The binding goes straight into the visible items without Refresh, so it shows even when an
    /// active filter would hide it, until the next refresh.
    /// </summary>
    public virtual void Register(ICommand command)
    {
      var binding = new KeyBinding(command);
      var reader = m_element?.ToReader();
      if (reader is not null && reader.TryRead(command.Id, out TKey keys))
      {
        command.BindKeys(keys);
        binding.Bind(keys);
      }
      m_registry.Add(binding);
      m_items.Add(binding);
    }

    public virtual void Assign(KeyBinding binding, CommandKeys keys)
    {
      binding.Assign(keys);
      Refresh();
    }

    public virtual void Reset(KeyBinding binding)
    {
      binding.Reset();
      Refresh();
    }

    public virtual void Skip(KeyBinding binding)
    {
      binding.Skip();
      Refresh();
    }

    /// <summary>
    /// Only bindings with a pending assignment are touched. Apply runs before BindKeys so the
    /// command receives the applied keys. The visible list is not refreshed.
    /// </summary>
    public void ApplyChanges()
    {
      foreach (var binding in m_registry)
      {
        if (binding.IsAssigned)
        {
          binding.Apply();
          binding.Command.BindKeys(binding.Keys);
        }
      }
      OnPropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Every command is rebound to its binding's keys after the reset, including commands with
    /// nothing assigned.
    /// </summary>
    public void ResetChanges()
    {
      foreach (var binding in m_registry)
      {
        binding.Reset();
        binding.Command.BindKeys(binding.Keys);
      }
      OnPropertyChanged(nameof(HasChanges));
      Refresh();
    }

    /// <summary>
    /// Clearing the filters means the refresh that follows shows the full registry.
    /// </summary>
    public void SkipChanges()
    {
      foreach (var binding in m_registry)
      {
        binding.Skip();
      }
      ClearFilters();
      Refresh();
    }

    protected virtual void ClearFilters()
    {
      m_boundOnly = false;
      m_searchTerm = String.Empty;
      m_searchKeys = CommandKeys.None;

      HasSearchTerm = !String.IsNullOrWhiteSpace(m_searchTerm);
      HasSearchKeys = !m_searchKeys.IsNone;

      OnPropertyChanged(nameof(BoundOnly));
      OnPropertyChanged(nameof(SearchTerm));
      OnPropertyChanged(nameof(HasSearchTerm));
      OnPropertyChanged(nameof(SearchKeys));
      OnPropertyChanged(nameof(HasSearchKeys));
    }

    /// <summary>
    /// With no active filter the full registry is shown. Otherwise a binding must pass every active
    /// filter. For example, with BoundOnly on, a binding that is neither bound nor assigned is
    /// dropped even if its command passes the term. HasSearchTerm uses IsNullOrWhiteSpace, so a
    /// whitespace-only term counts as no term.
    /// </summary>
    protected virtual void Refresh()
    {
      var filterTerm = m_searchTerm.ToLower().Trim();
      var hasFilterTerm = HasSearchTerm;
      var hasFilterKeys = HasSearchKeys;

      if (!m_boundOnly && !hasFilterTerm && !hasFilterKeys)
      {
        m_items.Reset(m_registry);
        return;
      }

      var matches = new List<KeyBinding>();
      foreach (var b in m_registry)
      {
        var shouldInclude = !m_boundOnly;
        if (m_boundOnly)
        {
          // Pending assignments count as bound here, so a newly assigned binding stays visible.
          shouldInclude = b.IsBound || b.IsAssigned;
        }

        var matchesTerm = !hasFilterTerm;
        if (hasFilterTerm)
        {
          matchesTerm = b.Command.Passes(filterTerm);
        }

        var matchKeys = !hasFilterKeys;
        if (hasFilterKeys)
        {
          // Containment rather than equality, so a partial key combination matches every binding
          // whose keys include it.
          matchKeys = b.Keys.Contains(m_searchKeys);
        }

        if (shouldInclude && matchesTerm && matchKeys)
        {
          matches.Add(b);
        }
      }

      m_items.Reset(matches);
    }

    /// <summary>
    /// Bound bindings are written first; keys from the previously read element for commands not
    /// registered here are copied through, so their settings survive a save.
    /// </summary>
    public override void Write(IWriter writer)
    {
      base.Write(writer);
      // Every registered id is recorded, bound or not, so stored entries for registered but
      // unbound commands are not copied through.
      var written = new HashSet<string>();
      foreach (var registered in m_registry)
      {
        if (registered.IsBound)
        {
          writer.Write(registered.Command.Id, registered.BoundKeys);
        }
        written.Add(registered.Command.Id);
      }
      var reader = m_element?.ToReader();
      if (reader is not null)
      {
        using (reader)
        {
          foreach (var key in reader.GetKeys())
          {
            if (!written.Contains(key))
            {
              writer.WriteElement(key, reader.GetElement(key));
            }
          }
        }
      }
    }

    public override void Read(IReader reader)
    {
      base.Read(reader);
      // The element is captured before binding, so commands registered later can still find their
      // keys. Bindings with no stored entry keep their current state.
      m_element = reader.ToElement();
      foreach (var binding in m_registry)
      {
        if (reader.TryRead(binding.Command.Id, out TKey keys))
        {
          binding.Command.BindKeys(keys);
          binding.Bind(keys);
        }
      }
      OnPropertyChanged(nameof(HasChanges));
    }
  }
}
