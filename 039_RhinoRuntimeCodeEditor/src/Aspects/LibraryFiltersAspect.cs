/*
 * Filters library paths and code entries for an associated aspect by search term, language and a
 * set of pluggable filters. Setting SearchTerm, LanguageFilter or EnumerateUnknowns updates
 * derived flags and raises change notifications for the dependent properties. Each candidate first
 * gets an Include or Exclude action from GetAction, then the filter set decides whether it passes;
 * Visits adds a search-term check before that. When no aspect was supplied, the interface checks
 * return false and Filter yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  using JetBrains.Annotations;
  using Editor;
  using Languages;
  using Models;
  using Serialization;
  using Text;

  public abstract class LibraryFiltersAspect<TAspect>
    : Aspect, ILibraryFiltersAspect

    where TAspect : ILibraryAspect
  {
    #region Constants

    /// <summary>
    /// Orders the result of the path Filter overload.
    /// </summary>
    protected static readonly LibraryPathComparer s_pathComparer = new LibraryPathComparer();
    /// <summary>
    /// Starting criteria that TryGetFilter extends with the raw search term.
    /// </summary>
    protected static readonly LibraryAspectSearchCriteria s_criteria = LibraryAspectSearchCriteria.None;
    
    #endregion
    #region Fields
    
    protected readonly TAspect m_aspect;
    protected readonly HashSet<LibraryAspectFilter> m_filters = new HashSet<LibraryAspectFilter>();

    protected string m_searchTerm = string.Empty;
    /// <summary>
    /// Lower-cased, trimmed copy of SearchTerm used for matching; for example "  Mesh " is kept as
    /// "mesh".
    /// </summary>
    protected string m_cachedTerm = string.Empty;
    protected bool m_enumUnknowns = false;
    protected LanguageSpec m_spec = LanguageSpec.Any;

    #endregion
    #region Properties
    #region ILibraryFiltersAspect

    public virtual bool IsFiltering => EnumerateUnknowns || HasLanguageFilter;
    public bool HasLanguageFilter { get; protected set; }
    public bool HasSearchTerm { get; protected set; }
    /// <summary>
    /// False whenever a language filter is active.
    /// </summary>
    public bool CanEnumerateUnknowns => !HasLanguageFilter;
    
    public bool EnumerateUnknowns
    {
      get => m_enumUnknowns;
      set
      {
        if (m_enumUnknowns == value)
          return;

        m_enumUnknowns = value;
        OnPropertyChanged(nameof(EnumerateUnknowns));
        OnPropertyChanged(nameof(IsFiltering));
      }
    }

    public string SearchTerm
    {
      get => m_searchTerm;
      set
      {
        // Null is stored as empty. The comparison uses the raw string, so a change only in case or
        // surrounding spaces still updates both fields and raises notifications.
        string nValue = value ?? string.Empty;
        string oValue = m_searchTerm;

        bool same   = oValue?.Equals(nValue) == true;

        if (same)
          return;

        m_searchTerm = nValue;
        m_cachedTerm = nValue.ToLower().Trim();
        // A whitespace-only term trims to empty, so HasSearchTerm stays false and titles are not
        // checked.
        HasSearchTerm = !string.IsNullOrWhiteSpace(m_cachedTerm);

        OnPropertyChanged(nameof(SearchTerm));
        OnPropertyChanged(nameof(HasSearchTerm));
      }
    }

    public LanguageSpec LanguageFilter
    {
      get => m_spec;
      set
      {
        // A null value is treated as LanguageSpec.Any, which clears the language filter.
        var spec = value ?? LanguageSpec.Any;

        bool same = m_spec == value;
        if (same)
          return;
        
        m_spec = spec;
        HasLanguageFilter = m_spec != LanguageSpec.Any;

        OnPropertyChanged(nameof(LanguageFilter));
        OnPropertyChanged(nameof(HasLanguageFilter));
        OnPropertyChanged(nameof(CanEnumerateUnknowns));
        OnPropertyChanged(nameof(IsFiltering));
      }
    }
    public ICollection<LibraryAspectFilter> Filters => m_filters;

    #endregion  
    #endregion
    #region Constructors
    
    protected LibraryFiltersAspect() : base() { }
    protected LibraryFiltersAspect([CanBeNull] TAspect aspect) : base() => m_aspect = aspect;
    
    #endregion
    #region ILibraryFiltersAspect

    /// <summary>
    /// The pattern match fails when no aspect was given, so with no aspect nothing visits or
    /// passes.
    /// </summary>
    bool ILibraryFiltersAspect.Visits(ILibraryPath path) => m_aspect is TAspect shelf && Visits(shelf, path);
    bool ILibraryFiltersAspect.Visits(ICode      code) => m_aspect is TAspect shelf && Visits(shelf, code);

    bool ILibraryFiltersAspect.Passes(ILibraryPath path) => m_aspect is TAspect shelf && Passes(shelf, path);
    bool ILibraryFiltersAspect.Passes(ICode      code) => m_aspect is TAspect shelf && Passes(shelf, code);

    public virtual bool TryGetFilter(out ILibraryFilter filter)
    {
      filter = null;

      // Passes the raw term rather than the cached lower-case one. Returns false when no term is
      // set or the criteria do not accept it.
      if (this.HasSearchTerm &&
          s_criteria.TryWithSearchTerm(m_searchTerm, out var criteria))
      {
        filter = new SearchCriteriaLibraryFilter(criteria);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Collects the passing paths into a list and returns them sorted by s_pathComparer; the sort
    /// runs when the result is enumerated.
    /// </summary>
    public virtual IEnumerable<ILibraryPath> Filter(IEnumerable<ILibraryPath> paths)
    {
      var aspect = m_aspect;
      if (aspect is null)
        return Enumerable.Empty<ILibraryPath>();

      var buf = new List<ILibraryPath>();
      foreach (var path in paths)
      {
        if (!Passes(aspect, path))
          continue;

        buf.Add(path);
      }

      return buf.OrderBy(p => p, s_pathComparer);
    }
    /// <summary>
    /// Lazy: codes are tested one at a time as the caller enumerates, in input order, with no
    /// sorting.
    /// </summary>
    public virtual IEnumerable<ICode> Filter(IEnumerable<ICode> codes)
    {
      var aspect = m_aspect;
      if (aspect is null)
        yield break;

      foreach (var code in codes)
      {
        if (!Passes(aspect, code))
          continue;

        yield return code;
      }
    }

    /// <summary>
    /// Each setter raises notifications only when its value actually changes.
    /// </summary>
    public virtual void Reset()
    {
      LanguageFilter = LanguageSpec.Any;
      SearchTerm = string.Empty;
      EnumerateUnknowns = false;
    }

    #endregion
    #region Methods

    /// <summary>
    /// The search-term check runs first, so a title mismatch rejects the entry without consulting
    /// the filter set.
    /// </summary>
    protected virtual bool Visits(TAspect aspect, ILibraryPath path)
    {
      if (!PassesTerm(path))
        return false;

      return Passes(aspect, path);
    }
    protected virtual bool Visits(TAspect aspect, ICode code)
    {
      if (!PassesTerm(code))
        return false;

      return Passes(aspect, code);
    }

    /// <summary>
    /// Included items pass unless some filter declines KeepIncluded; excluded items pass only if
    /// some filter declines KeepExcluded. With an empty filter set both Any calls are false, so
    /// included items pass and excluded ones fail.
    /// </summary>
    protected virtual bool Passes(TAspect aspect, ILibraryPath path)
    {
      bool ShouldExclude()
        => m_filters.Any(f => !f.KeepExcluded(path));
      bool Rejects()
        => m_filters.Any(f => !f.KeepIncluded(path));

      var action = this.GetAction(aspect, path);

      switch (action)
      {
        case LibraryFilterAction.Exclude:
          return ShouldExclude();

        default:
          return !Rejects();
      }
    }
    protected virtual bool Passes(TAspect aspect, ICode code)
    {
      bool ShouldExclude()
        => m_filters.Any(f => !f.KeepExcluded(code));
      bool Rejects()
        => m_filters.Any(f => !f.KeepIncluded(code));

      var action = this.GetAction(aspect, code);

      switch (action)
      {
        case LibraryFilterAction.Exclude:
          return ShouldExclude();

        default:
          return !Rejects();
      }
    }

    /// <summary>
    /// Paths are always included here; only code entries are screened by language.
    /// </summary>
    protected virtual LibraryFilterAction GetAction(TAspect aspect, ILibraryPath path)
      => LibraryFilterAction.Include;
    protected virtual LibraryFilterAction GetAction(TAspect aspect, ICode code)
    {
      // The && binds first. With no language filter, code whose spec is Any is included only when
      // EnumerateUnknowns is on, and any other spec is included. With a filter set, the spec must
      // match m_spec unless EnumerateUnknowns already admitted an Any entry.
      if (m_enumUnknowns && code.LanguageSpec == LanguageSpec.Any ||
         (HasLanguageFilter ? m_spec.Matches(code.LanguageSpec)
                            : code.LanguageSpec != LanguageSpec.Any)
        )
        return LibraryFilterAction.Include;

      return LibraryFilterAction.Exclude;
    }
    
    /// <summary>
    /// Paths have no title check by default, so every path clears the term stage.
    /// </summary>
    protected virtual bool PassesTerm(ILibraryPath path) => true;
    
    protected virtual bool PassesTerm(ICode code)
      => this.PassesTerm(code.Title);
    /// <summary>
    /// Null text and an absent term both pass; otherwise the lower-cased text must contain the
    /// cached term, so "MeshTools" matches "mesh".
    /// </summary>
    protected bool PassesTerm(string text)
      => !this.HasSearchTerm
      ||  text is null
      || (text.ToLower().Contains(m_cachedTerm));

    #endregion
  }
}
