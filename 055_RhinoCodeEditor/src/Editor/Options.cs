/*
 * Gathers editor settings (general editor options, theme, layout, embedded options, per-language
 * options, advanced flags, a recent-file limit and a culture switch) and merges, compares and
 * serializes them as one unit. The &, | and ^ operators build a new Options by applying the same
 * operator to each part. Nullable scalars follow the same intersect or right-over-left rules as
 * LayoutOptions, and per-language entries are paired through the set's own equality. Overloads
 * taking WorkspaceOptions merge only editor options, theme and layout. Write omits parts still at
 * their empty value, and Read replaces only the parts whose keys are present.
 */
using EditorOptions = Rhino.Runtime.Code.Editing.EditorOptions;
using EditorTheme = Rhino.Runtime.Code.Editing.EditorTheme;
using Languages = Rhino.Runtime.Code.Languages;
using RegistrySpec = Rhino.Runtime.Code.Registry.RegistrySpec;
using Serialization = Rhino.Runtime.Code.Serialization;

#pragma warning disable CA2225
#pragma warning disable CA1034

namespace RhinoCodeEditor.Editor
{
  internal sealed class Options : IEquatable<Options>, Serialization.ISerializable
  {
    #region · Properties ·

    public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;

    public EditorTheme EditorTheme { get; set; } = EditorTheme.Empty;

    public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;

    public EmbeddedOptions EmbeddedOptions { get; set; } = new EmbeddedOptions();

    /// <summary>
    /// Only replaced as a whole, by Read or the copy constructor; callers change it through the
    /// collection itself.
    /// </summary>
    public ICollection<OptionsFlag> AdvancedFlags { get; private set; } = new HashSet<OptionsFlag>();

    public int? MaxRecentFiles { get; set; }

    /// <summary>
    /// These Has checks drive Write: a part still equal to its Empty value is not written.
    /// </summary>
    public bool HasEditorOptions => EditorOptions != EditorOptions.Empty;

    public bool HasEditorTheme => EditorTheme != EditorTheme.Empty;

    public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;

    public bool HasEmbeddedOptions => EmbeddedOptions != null;

    public bool? UseEditorCulture { get; set; }

    #region · Language Options ·

    /// <summary>
    /// True only if some language entry carries editor options; entries without them are neither
    /// counted here nor written.
    /// </summary>
    public bool HasLanguageOptions => _languageOptions?.Any(lo => lo.HasEditorOptions) ?? false;

    private readonly HashSet<LanguageOptions> _languageOptions = new HashSet<LanguageOptions>();

    public LanguageOptions GetLanguageOptions(Languages.LanguageSpec langSpec)
    {
      // Finds the first stored entry whose spec matches. With none, it builds a default entry that
      // takes this instance's general EditorOptions, and that entry is not stored.
      return _languageOptions.FirstOrDefault(lo => lo.LanguageSpec.Matches(langSpec))
        ?? GetDefaultLanguageOptions(langSpec);
    }

    public LanguageOptions GetDefaultLanguageOptions(Languages.LanguageSpec langSpec)
    {
      return new LanguageOptions { LanguageSpec = langSpec, EditorOptions = EditorOptions };
    }

    public bool SetLanguageOptions(LanguageOptions languageOptions)
    {
      // Clearing first removes every entry matching the spec before the new one is added; the
      // return value is the HashSet.Add result.
      ClearLanguageOptions(languageOptions.LanguageSpec);
      return _languageOptions.Add(languageOptions);
    }

    public void ClearLanguageOptions(Languages.LanguageSpec langSpec)
    {
      // ToList snapshots the set so entries can be removed while looping.
      foreach (var languageOptions in _languageOptions.ToList().Where(lo => lo.LanguageSpec.Matches(langSpec)))
      {
        _ = _languageOptions.Remove(languageOptions);
      }
    }

    #endregion

    public bool HasAdvancedFlags => AdvancedFlags.Any();

    #endregion

    #region · Initializers ·

    public Options() { } // To allow for deserialization instantiation

    /// <summary>
    /// Copies every setting, and AdvancedFlags and the language set get new collections, so later
    /// adds or removes on either Options don't reach the other.
    /// </summary>
    private Options(Options options)
    {
      MaxRecentFiles = options.MaxRecentFiles;
      UseEditorCulture = options.UseEditorCulture;
      AdvancedFlags = new HashSet<OptionsFlag>(options.AdvancedFlags);

      EmbeddedOptions = options.EmbeddedOptions;

      EditorOptions = options.EditorOptions;
      EditorTheme = options.EditorTheme;
      EditorLayout = options.EditorLayout;

      // Language options are immutable, therefore we don't clone the elements

      _languageOptions = new HashSet<LanguageOptions>(options._languageOptions);
    }

    /// <summary>
    /// Takes only editor options, theme and layout from a workspace; everything else keeps its
    /// default.
    /// </summary>
    private Options(WorkspaceOptions options)
    {
      EditorOptions = options.EditorOptions;
      EditorTheme = options.EditorTheme;
      EditorLayout = options.EditorLayout;
    }

    #endregion

    #region · Operations ·

    public static bool operator !=(Options left, Options right)
    {
      return !(left == right);
    }

    public static bool operator ==(Options left, Options right)
    {
      // Two nulls are equal; a null and a non-null are not.
      if (left is null)
        return right is null;

      return left.Equals(right);
    }

    public static Options operator &(Options left, Options right)
    {
      // With one side null, the other is returned as is, so null leaves the other side's values
      // intact.
      if (left is null || right is null)
        return left ?? right;

      // The result starts fresh, so AdvancedFlags are not carried into it.
      var options = new Options();

      // Kept only when both sides hold the same limit: 10 and 10 gives 10, while 10 and 20 gives
      // null.
      options.MaxRecentFiles = right.MaxRecentFiles == left.MaxRecentFiles ? left.MaxRecentFiles : options.MaxRecentFiles;

      options.EmbeddedOptions = left.EmbeddedOptions & right.EmbeddedOptions;
      options.EditorOptions = left.EditorOptions & right.EditorOptions;
      options.EditorTheme = left.EditorTheme & right.EditorTheme;
      options.EditorLayout = left.EditorLayout & right.EditorLayout;
      options.UseEditorCulture = right.UseEditorCulture == left.UseEditorCulture ? left.UseEditorCulture : options.UseEditorCulture;

      // Only language entries present on both sides survive, each as the & of the left and right
      // entry; entries found on one side only are dropped.
      foreach (var rightLanguageOption in right._languageOptions)
      {
        if (left._languageOptions.TryGetValue(rightLanguageOption, out var leftLanguageOption))
          _ = options._languageOptions.Add(leftLanguageOption & rightLanguageOption);
      }

      return options;
    }

    public static Options operator &(Options left, WorkspaceOptions right)
    {
      // A null Options becomes one built from the workspace's three parts, and a null workspace
      // returns left itself, not a copy.
      if (left is null)
        return new Options(right);

      if (right is null)
        return left;

      return new Options(left)
      {
        EditorOptions = left.EditorOptions & right.EditorOptions,
        EditorTheme = left.EditorTheme & right.EditorTheme,
        EditorLayout = left.EditorLayout & right.EditorLayout
      };
    }

    public static Options operator |(Options left, Options right)
    {
      if (left is null || right is null)
        return left ?? right;

      var options = new Options();

      // Right wins where set: 20 over 10 gives 20, and null over 10 gives 10.
      options.MaxRecentFiles = right.MaxRecentFiles ?? left.MaxRecentFiles;

      options.EmbeddedOptions = left.EmbeddedOptions | right.EmbeddedOptions;
      options.EditorOptions = left.EditorOptions | right.EditorOptions;
      options.EditorTheme = left.EditorTheme | right.EditorTheme;
      options.EditorLayout = left.EditorLayout | right.EditorLayout;
      options.UseEditorCulture = right.UseEditorCulture ?? left.UseEditorCulture;

      // Starts from every left entry. Each right entry then either replaces the equal entry with
      // the merged result or is added when no equal entry exists. The Remove before Add is needed
      // because HashSet.Add would otherwise keep the old entry and return false.
      foreach (var leftLanguageOption in left._languageOptions)
        options._languageOptions.Add(leftLanguageOption);

      foreach (var rightLanguageOption in right._languageOptions)
      {
        if (options._languageOptions.TryGetValue(rightLanguageOption, out var result))
        {
          _ = options._languageOptions.Remove(result);
          _ = options._languageOptions.Add(result | rightLanguageOption);
        }
        else
          _ = options._languageOptions.Add(rightLanguageOption);
      }

      return options;
    }

    public static Options operator |(Options left, WorkspaceOptions right)
    {
      if (left is null)
        return new Options(right);

      if (right is null)
        return left;

      return new Options(left)
      {
        EditorOptions = left.EditorOptions | right.EditorOptions,
        EditorTheme = left.EditorTheme | right.EditorTheme,
        EditorLayout = left.EditorLayout | right.EditorLayout
      };
    }

    public static Options operator ^(Options left, Options right)
    {
      if (left is null || right is null)
        return left ?? right;

      var options = new Options();

      // Scalars use the same right-over-left rule as |, while the parts and language entries are
      // combined with their own ^ operators.
      options.MaxRecentFiles = right.MaxRecentFiles ?? left.MaxRecentFiles;

      options.EmbeddedOptions = left.EmbeddedOptions ^ right.EmbeddedOptions;
      options.EditorOptions = left.EditorOptions ^ right.EditorOptions;
      options.EditorTheme = left.EditorTheme ^ right.EditorTheme;
      options.EditorLayout = left.EditorLayout ^ right.EditorLayout;
      options.UseEditorCulture = right.UseEditorCulture ?? left.UseEditorCulture;

      foreach (var leftLanguageOption in left._languageOptions)
        options._languageOptions.Add(leftLanguageOption);

      foreach (var rightLanguageOption in right._languageOptions)
      {
        if (options._languageOptions.TryGetValue(rightLanguageOption, out var result))
        {
          _ = options._languageOptions.Remove(result);
          _ = options._languageOptions.Add(result ^ rightLanguageOption);
        }
        else
          _ = options._languageOptions.Add(rightLanguageOption);
      }

      return options;
    }

    public static Options operator ^(Options left, WorkspaceOptions right)
    {
      if (left is null)
        return new Options(right);

      if (right is null)
        return left;

      return new Options(left)
      {
        EditorOptions = left.EditorOptions ^ right.EditorOptions,
        EditorTheme = left.EditorTheme ^ right.EditorTheme,
        EditorLayout = left.EditorLayout ^ right.EditorLayout
      };
    }

    /////

    public bool Equals(Options other)
    {
      if (other is null)
        return false;

      // Equality compares the hashes computed by GetHashCode below.
      return GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Options);
    }

    public override int GetHashCode()
    {
      var hash = 17;

      hash = hash * 23 + MaxRecentFiles.GetHashCode();
      hash = hash * 23 + EmbeddedOptions.GetHashCode();
      hash = hash * 23 + EditorOptions.GetHashCode();
      hash = hash * 23 + EditorTheme.GetHashCode();
      hash = hash * 23 + EditorLayout.GetHashCode();

      // Sorting by taxon id keeps the hash independent of the set's enumeration order.
      foreach (var langOpts in _languageOptions.OrderBy(lot => lot.LanguageSpec.Taxon.Id))
        hash = hash * 23 + langOpts.GetHashCode();

      hash = hash * 23 + UseEditorCulture.GetHashCode();

      return hash;
    }

    #endregion

    #region · ISerializable ·

    public void Read(Serialization.IReader reader)
    {
      if (reader.TryReadInt32("maxRecent", out var maxRecentFiles))
        MaxRecentFiles = maxRecentFiles;

      if (reader.TryRead<EmbeddedOptions>("embeddedOptions", out var embeddedOptions))
        EmbeddedOptions = embeddedOptions;

      if (reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
        EditorOptions = editorOptions;

      if (reader.TryRead<EditorTheme>("editorTheme", out var editorTheme))
        EditorTheme = editorTheme;

      if (reader.TryRead<LayoutOptions>("editorLayout", out var editorLayout))
        EditorLayout = editorLayout;

      if (reader.TryReadArray<LanguageOptions>("languageOptions", out var langOptions))
      {
        // A present array replaces the whole set, while an absent key keeps the current entries.
        _languageOptions.Clear();
        _languageOptions.UnionWith(langOptions);
      }

      // Likewise, the flags are replaced, not appended.
      if (reader.TryReadArray<OptionsFlag>("flags", out var advancedFlags))
        AdvancedFlags = new HashSet<OptionsFlag>(advancedFlags);

      if (reader.TryReadBoolean("useEditorCulture", out var useEditorCulture))
        UseEditorCulture = useEditorCulture;
    }

    public void Write(Serialization.IWriter writer)
    {
      if (MaxRecentFiles is int maxRecentFiles)
        writer.WriteInt32("maxRecent", maxRecentFiles);

      if (HasEmbeddedOptions)
        writer.Write("embeddedOptions", EmbeddedOptions);

      if (HasEditorOptions)
        writer.Write("editorOptions", EditorOptions);

      if (HasEditorTheme)
        writer.Write("editorTheme", EditorTheme);

      if (HasEditorLayout)
        writer.Write("editorLayout", EditorLayout);

      // Writes only the entries that carry editor options, matching HasLanguageOptions.
      if (HasLanguageOptions)
        writer.WriteArray("languageOptions", _languageOptions.Where(l => l.HasEditorOptions));

      if (HasAdvancedFlags)
        writer.WriteArray("flags", AdvancedFlags);

      if (UseEditorCulture is bool useEditorCulture)
        writer.WriteBoolean("useEditorCulture", useEditorCulture);
    }

    #endregion
  }
}
