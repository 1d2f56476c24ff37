namespace Rhino.Runtime.Code.Editor.Aspects {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Environments;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Registry;
  using Rhino.Runtime.Code.Text;

  public enum EnvironsItemKind {
    Language,
    Environ,
    Package,
  }

  public interface IEnvironsItem : IExpandable {
    EnvironsItemKind Kind { get; }
    string Title { get; }
    string Description { get; }
    IEnvironsItem Parent { get; }
    IEnumerable<IEnvironsItem> Children { get; }
    bool TryGet(out ILanguage language);
    bool TryGet(out IPackage package);
    bool TryGet(out IEnviron environ);
  }

#if OTHER_VERSION // another version of IEnvironsAspect; src/Aspects/IEnvironsAspect.cs (the fuller one, which EnvironsAspect implements) is built
  public interface IEnvironsAspect : ISelectListAspect<IEnvironsItem> {
    LanguageSpec LanguageSpec { get; set;}
  }
#endif

  public abstract class EnvironsAspect :
    SelectListAspect<EnvironsAspect.EnvironsItem, IEnvironsItem>,
    IEnvironsAspect {

    /// <summary>
    /// Tree node for one language, environ or package; Kind is fixed by which constructor built it,
    /// and the fields that constructor leaves unset stay null.
    /// </summary>
    public abstract class EnvironsItem : Expandable, IEnvironsItem {

      protected readonly ILanguage m_language;
      protected readonly IEnviron m_environ;
      protected readonly IPackage m_package;
      protected readonly List<EnvironsItem> m_childs = new List<EnvironsItem>();
      protected EnvironsItem m_parent = null;
      protected bool m_isSelected = false;

      public EnvironsItemKind Kind { get; }
      
      protected string m_title = string.Empty;
      public string Title {
        get { return m_title; }
        protected set {
          // Null is stored as empty so Title never returns null, and assigning null over an empty
          // title raises no change event.
          value ??= string.Empty;
          if (m_title != value) {
            m_title = value;
            OnPropertyChanged(nameof(Title));
          }
        }
      }

      protected string m_descr = string.Empty;
      public string Description {
        get { return m_descr; }
        protected set {
          value ??= string.Empty;
          if (m_descr != value) {
            m_descr = value;
            OnPropertyChanged(nameof(Description));
          }
        }
      }

      IEnvironsItem IEnvironsItem.Parent => m_parent;
      public EnvironsItem Parent {
        get => m_parent;
        protected set {
          if (m_parent == value)
            return;

          m_parent = value;
          OnPropertyChanged(nameof(Parent));
        }
      }

      /// <summary>
      /// Language and environ nodes start expandable and expanded so the filtered tree shows every
      /// match without user clicks; package nodes are leaves.
      /// </summary>
      public EnvironsItem(ILanguage language, string title) {
        m_language = language;
        m_title = title;
        m_isExpandable = true;
        m_isExpanded = true;
        Kind = EnvironsItemKind.Language;
      }
      public EnvironsItem(ILanguage language, IEnviron environ, string title) {
        m_language = language;
        m_environ = environ;
        m_title = title;
        m_isExpandable = true;
        m_isExpanded = true;
        Kind = EnvironsItemKind.Environ;
      }
      public EnvironsItem(ILanguage language, IEnviron environ, IPackage package, string title) {
        m_language = language;
        m_environ = environ;
        m_package = package;
        m_title = title;
        Kind = EnvironsItemKind.Package;
      }

      public bool TryGet(out ILanguage language) {
        language = m_language;
        return language != null;
      }

      public bool TryGet(out IEnviron environ) {
        environ = m_environ;
        return environ != null;
      }

      /// <summary>
      /// Only package nodes return true here; language and environ nodes leave the package field
      /// null.
      /// </summary>
      public bool TryGet(out IPackage package) {
        package = m_package;
        return package != null;
      }

      IEnumerable<IEnvironsItem> IEnvironsItem.Children => m_childs;
      public IEnumerable<EnvironsItem> Children => m_childs;
      /// <summary>
      /// Sets the child's Parent before adding it, so the Parent change event already sees the new
      /// owner.
      /// </summary>
      public virtual void AddEnvironsItem(EnvironsItem item) {
        item.Parent = this;
        m_childs.Add(item);
      }

      /// <summary>
      /// Children are owned by this node: each is disposed before the list is cleared, so a dropped
      /// subtree is torn down recursively.
      /// </summary>
      protected void DropChildren() {
        m_childs.ForEach(c => c.Dispose());
        m_childs.Clear();
      }

      protected override void Dispose(bool disposing) {
        if (disposing) {
          DropChildren();
          m_parent = null;
        }

        base.Dispose(disposing);
      }
    }

    public string Title {
      get { return m_title; }
      protected set {
        value ??= string.Empty;
        if (m_title != value) {
          m_title = value;
          OnPropertyChanged(nameof(Title));
        }
      }
    }
    protected string m_title = string.Empty;

    public LanguageSpec LanguageSpec {
      get { return m_spec; }
      set {
        // Null falls back to LanguageSpec.Any, so the spec never becomes null and clearing it
        // means no language filter.
        LanguageSpec spec = value ?? LanguageSpec.Any;
        if (m_spec != spec) {
          m_spec = spec;
          OnPropertyChanged(nameof(LanguageSpec));
          // The returned task is not awaited, so the setter returns before the tree is rebuilt;
          // IsBusy reports the pending refresh.
          RefreshPackageEnvironsItems();
        }
      }
    }
    protected LanguageSpec m_spec = LanguageSpec.Any;

    public bool IsBusy {
      get { return m_busy; }
      protected set {
        if (m_busy != value) {
          m_busy = value;
          OnPropertyChanged(nameof(IsBusy));
        }
      }
    }
    protected bool m_busy = false;

    public bool HasSearchTerm => !string.IsNullOrWhiteSpace(m_searchTerm);

    public string SearchTerm {
      get { return m_searchTerm; }
      set {
        value ??= string.Empty;
        // Assigning the same term, or null when the term is already empty, returns early and
        // starts no refresh.
        if (m_searchTerm?.Equals(value) ?? false)
          return;

        m_searchTerm = value;
        OnPropertyChanged(nameof(SearchTerm));
        OnPropertyChanged(nameof(HasSearchTerm));
        RefreshPackageEnvironsItems();
      }
    }
    protected string m_searchTerm = string.Empty;

    public ICommand ClearSearchCommand {
      get { return m_clearSearchCmd; }
      set {
        if (m_clearSearchCmd == value)
          return;

        m_clearSearchCmd = value;
        OnPropertyChanged(nameof(ClearSearchCommand));
      }
    }
    protected ICommand m_clearSearchCmd = null;

    /// <summary>
    /// The -1 passed to the base is kept as is; its meaning is defined by SelectListAspect.
    /// </summary>
    public EnvironsAspect() : base(-1) { }

    // ISelectListAspect<IEnvironsItem> implementation.
    IEnvironsItem ISelectListAspect<IEnvironsItem>.Selected {
      get => base.Selected;
      set {
        // Only EnvironsItem instances can be selected; any other IEnvironsItem implementation
        // throws rather than being silently ignored.
        if (value == null)
          base.Selected = null;
        else if (value is EnvironsItem typedItem)
          base.Selected = typedItem;
        else
          throw new ArgumentTypeException(nameof(ISelectListAspect<IEnvironsItem>.Selected), typeof(EnvironsItem));
      }
    }

    // IListAspect<IEnvironsItem> implementation.
    IEnumerable<IEnvironsItem> IListAspect<IEnvironsItem>.GetItems() => m_items;
    IEnvironsItem IListAspect<IEnvironsItem>.GetItemAt(int index) => GetItemAt(index);

    public virtual void StorePrefs(IAspectPrefs prefs) {

    }
    public virtual void LoadPrefs(IAspectPrefs prefs) {

    }

    protected abstract EnvironsItem CreateItem(ILanguage language);
    protected abstract EnvironsItem CreateItem(ILanguage language, IEnviron environ);
    protected abstract EnvironsItem CreateItem(ILanguage language, IEnviron environ, IPackage package);

    protected virtual void OnPackageEnvironsItemsChanged() {

    }

    protected async Task RefreshPackageEnvironsItems() {

      try {

        IsBusy = true;

        // Items are collected on a worker thread, and the old tree is disposed and replaced only
        // after collection succeeds; on failure the previous items stay in place and the error is
        // logged.
        var moreItems = await Task.Run(CollectItems);
        m_items.ForEach(i => i.Dispose());
        m_items.Reset(moreItems);
      }
      catch (Exception e) {
        RhinoCode.Logger.Error($"Error collecting environ packages ({m_spec}) | {e}");
      }
      finally {
        IsBusy = false;
      }

      // Runs after IsBusy is cleared, whether or not collection failed, so overrides always see
      // the final state.
      OnPackageEnvironsItemsChanged();
    }

    protected IEnumerable<EnvironsItem> CollectItems() {

      bool hasSearchTerm = HasSearchTerm;
      // Lower-cased and trimmed once here, so "  NumPy " and "numpy" match the same package ids.
      string searchTerm = m_searchTerm.ToLower().Trim();
      var items = new List<EnvironsItem>();
      foreach (var lang in RhinoCode.Languages.WherePasses(m_spec)) {
        var langItem = CreateItem(lang);

        // A language with no environ provider contributes an empty sequence instead of throwing.
        var environs = lang.Environs?.QueryEnvirons() ?? Enumerable.Empty<IEnviron>();
        foreach (var environ in environs) {
          var environItem = CreateItem(lang, environ);

          var packages = environ.QueryPackages();
          foreach (var package in packages) {
            // Matching is a case-insensitive substring test on package Id only; with no search
            // term every package passes.
            if (hasSearchTerm && !package.Id.ToLower().Contains(searchTerm))
              continue;

            var packageItem = CreateItem(lang, environ, package);
            environItem.AddEnvironsItem(packageItem);
          }

          // Environs with no matching packages, and then languages with no surviving environs, are
          // left out so the tree shows only branches that lead to a package.
          if (environItem.Children.Any())
            langItem.AddEnvironsItem(environItem);
        }

        if (langItem.Children.Any())
          items.Add(langItem);
      }

      return items;
    }

  }
}
