namespace Rhino.Runtime.Code.Editor.Aspects
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Serialization;
  using Reads = Registry.DictionaryRegistryQuery<Rhino.Runtime.Code.Projects.IProjectServer, Rhino.Runtime.Code.Projects.ProjectServerIdentity, Rhino.Runtime.Code.Projects.ProjectServerSpec, Rhino.Runtime.Code.Projects.ProjectServerRegistry>;

  /// <summary>
  /// Encapsulates library filtering&amp;detection for user sites.
  /// </summary>
  /// <typeparam name="TAspect"> <see cref="ISiteAspect"/> </typeparam>
  public class SiteFiltersAspect<TAspect> : LibraryFiltersAspect<TAspect>, ISiteFiltersAspect
    where TAspect : ISiteAspect
  {
    // Only exclude FileManager skip-paths for these filters since they involve expensive enumerations of probable .git directories.
    protected static readonly PathSkipFilter s_gitFilter = new PathSkipFilter(new System.Text.RegularExpressions.Regex(@"(^|\/)?\.git"));

    // Only exclude FileManager skip-paths for these filters since project detection can involve multiple .dlls built in bin/Debug or bin/Release or obj/Debug or obj/Release.
    protected static readonly PathSkipFilter s_binFilter = new PathSkipFilter(new System.Text.RegularExpressions.Regex(@"^bin|^obj"));

    // Only exclude FileManager skip-paths for these filters since these pycache directories are created by VS 2022.
    protected static readonly PathSkipFilter s_pycFilter = new PathSkipFilter(new System.Text.RegularExpressions.Regex(@"^__pycache__"));

    /// <summary>
    /// Storage for the way projects should be enumerated by the <see cref="LibraryFiltersAspect{TAspect}.Filter"/> methods.
    /// </summary>
    protected readonly EnumerateProjectKind m_enumProjectsDefault;

    /// <summary>
    /// Storage for <see cref="EnumerateProjectsKind"/>.
    /// </summary>
    protected EnumerateProjectKind m_enumProjectsKind;

    /// <summary>
    /// Returns true if this aspect is configured to filter.
    /// </summary>
    public override bool IsFiltering => base.IsFiltering || m_enumProjectsKind != m_enumProjectsDefault;

    /// <summary>
    /// Returns true if project enumeration is enabled.
    /// </summary>
    public bool CanEnumerateProjects => !this.HasLanguageFilter;

    /// <summary>
    /// Gets or sets the way projects should be enumerated by the <see cref="LibraryFiltersAspect{TAspect}.Filter"/> methods.
    /// </summary>
    public EnumerateProjectKind EnumerateProjectsKind
    {
      get => m_enumProjectsKind;
      set
      {
        // Assignment and notification happen only on a real change, so re-setting the same value
        // raises no events.
        if (m_enumProjectsKind != value)
        {
          m_enumProjectsKind = value;
          OnPropertyChanged(nameof(EnumerateProjectsKind));
          // IsFiltering depends on the current kind differing from the default, so it must be
          // re-announced with every change of kind.
          OnPropertyChanged(nameof(IsFiltering));
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SiteFiltersAspect{TAspect}"/> class.
    /// </summary>
    /// <param name="enumProjectsKind">The default value for <see cref="EnumerateProjectsKind" />.</param>
    protected SiteFiltersAspect(EnumerateProjectKind enumProjectsKind)
    {
      // The default is stored apart from the current kind so that IsFiltering, Reset and Write can
      // compare against it later.
      m_enumProjectsDefault = enumProjectsKind;
      m_enumProjectsKind = enumProjectsKind;
      // Each instance adds the three shared static skip filters to its own filter list, so they
      // apply from the moment it is built.
      AppendDefaultFilters();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SiteFiltersAspect{TAspect}"/> class.
    /// </summary>
    /// <param name="siteAspect"> The <see cref="ISiteAspect"/> that owns this instance. </param>
    /// <param name="enumProjectsKind">The default value for <see cref="EnumerateProjectsKind" />.</param>
    public SiteFiltersAspect(TAspect siteAspect, EnumerateProjectKind enumProjectsKind)
      : base(siteAspect)
    {
      m_enumProjectsDefault = enumProjectsKind;
      m_enumProjectsKind = enumProjectsKind;
      AppendDefaultFilters();
    }

    /// <inheritdoc/>
    public override IEnumerable<ICode> Filter(IEnumerable<ICode> codes)
    {
      // Results from the base filter are ordered by Title, so callers always get titles in sorted
      // order.
      return base.Filter(codes).OrderBy(c => c.Title);
    }

    /// <inheritdoc/>
    public override void Reset()
    {
      // The kind is restored through the property setter so that observers are told about the
      // change before the base reset runs.
      EnumerateProjectsKind = m_enumProjectsDefault;
      base.Reset();
    }

    /// <inheritdoc/>
    protected override LibraryFilterAction GetAction(TAspect siteAspect, ICode code)
    {
      // In Only mode the language filter must not decide anything, because only projects are
      // wanted.
      var skipApplyLangFilter = EnumerateProjectKind.Only == m_enumProjectsKind;

      // Project detection runs only when no language filter is set, or in Only mode; otherwise a
      // project folder is judged like any other code.
      if (!HasLanguageFilter || skipApplyLangFilter)
      {
        var uri = code.Uri;
        // A code counts as a project when at least one project server reads its Uri. A null Uri
        // never counts as a project.
        if (null != uri && ((Reads)RhinoCode.ProjectServers.WhereReads(uri)).Count > 0)
        {
          // Include and Only both keep a detected project; only Exclude drops it.
          return EnumerateProjectKind.Exclude == m_enumProjectsKind
            ? LibraryFilterAction.Exclude
            : LibraryFilterAction.Include;
        }
      }

      // In Only mode anything that was not detected as a project above is dropped.
      if (skipApplyLangFilter)
      {
        return LibraryFilterAction.Exclude;
      }

      return base.GetAction(siteAspect, code);
    }

    /// <summary>
    /// Appends default filters that skip .git, bin, obj and __pycache__ directories.
    /// </summary>
    protected void AppendDefaultFilters()
    {
      m_filters.Add(s_gitFilter);
      m_filters.Add(s_binFilter);
      m_filters.Add(s_pycFilter);
    }

    /// <inheritdoc/>
    public override void Read(IReader reader)
    {
      base.Read(reader);

      // A missing "showProjects" entry leaves the kind as it is, so the constructor default stays
      // in force.
      if (reader.TryReadEnum("showProjects", out EnumerateProjectKind mode))
      {
        EnumerateProjectsKind = mode;
      }

      if
      (
        reader.TryReadBoolean
        (
          "showUnknowns",
          out var enumerateUnknowns
        )
      )
      {
        EnumerateUnknowns = enumerateUnknowns;
      }
    }

    /// <inheritdoc/>
    public override void Write(IWriter writer)
    {
      base.Write(writer);

      // The kind is written only when it differs from the default, so a stored preference never
      // pins the default value.
      if (m_enumProjectsDefault != EnumerateProjectsKind)
      {
        writer.WriteEnum("showProjects", EnumerateProjectsKind);
      }

      // "showUnknowns" is written only when true; Read leaves the value alone when the key is
      // absent, so false is the value assumed.
      if (EnumerateUnknowns)
      {
        writer.WriteBoolean("showUnknowns", EnumerateUnknowns);
      }
    }
  }
}
