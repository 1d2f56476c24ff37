// Stand-in for the host scripting core (Rhino.Runtime.Code): a filter of storages by file extensions, as storage prompts offer them ("C# (*.cs)").
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Storage;

public class StorageExtensionFilter : IStorageExtensionFilter
{
  public const string AnyExtension = "*";

  public StorageExtensionFilter(string description, params string[] extensions)
  {
    Description = description ?? string.Empty;
    Extensions = extensions.Select(e => e.TrimStart('*', '.')).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
  }

  /// <summary>A filter that a prompt offers first when <paramref name="isDefault"/>.</summary>
  public StorageExtensionFilter(string description, bool isDefault, params string[] extensions) : this(description, extensions) { IsDefault = isDefault; }

  public string Description { get; }
  public string[] Extensions { get; }
  public bool IsDefault { get; }

  public bool Matches(Uri uri) => Passes(uri);

  public bool Passes(Uri uri)
  {
    if (uri is null) return false;
    if (Extensions.Contains(AnyExtension)) return true;
    var ext = System.IO.Path.GetExtension(uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString).TrimStart('.');
    return Extensions.Contains(ext, StringComparer.OrdinalIgnoreCase);
  }

  public static StorageExtensionFilter AnyFile(string description) => new StorageExtensionFilter(description, AnyExtension);

  /// <summary>The filters of the extensions a language reads.</summary>
  public static IEnumerable<StorageExtensionFilter> OfLanguage(LanguageRegistryEntry language)
    => language is null ? Array.Empty<StorageExtensionFilter>()
     : language.Specifiers.OfType<StorageExtensionLanguageSpecifier>().Select(s => new StorageExtensionFilter(s.Description, s.Extension)).ToArray();

  public static IEnumerable<StorageExtensionFilter> OfLanguages(IEnumerable<LanguageRegistryEntry> languages) => languages.SelectMany(OfLanguage).ToArray();

  /// <summary>The filters of the files the project servers read.</summary>
  /// <summary>The filters of the extensions a project server reads.</summary>
  public static IEnumerable<StorageExtensionFilter> OfServer(IProjectServer server) => OfServers(new[] { server });

  public static IEnumerable<StorageExtensionFilter> OfServers(IEnumerable<IProjectServer> servers)
    => servers.SelectMany(s => s.StorageFilters).OfType<StorageExtensionFilter>().ToArray();

  /// <summary>One filter of all extensions of the languages that fit <paramref name="spec"/>.</summary>
  public static StorageExtensionFilter LoadAnyOfLanguage(LanguageSpec spec, string description)
    => Merge(OfLanguages(RhinoCode.Languages.QueryRegistered().WherePasses(spec)), description);

  /// <summary>One filter of all extensions of <paramref name="filters"/>; the description lists them when none is given.</summary>
  /// <summary>One filter of every extension of <paramref name="languages"/>.</summary>
  public static StorageExtensionFilter AnyOfLanguages(IEnumerable<LanguageRegistryEntry> languages, string description)
    => Merge(OfLanguages(languages), description);

  public static StorageExtensionFilter Merge(IEnumerable<StorageExtensionFilter> filters, string description)
  {
    var extensions = filters.SelectMany(f => f.Extensions).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    return new StorageExtensionFilter(description ?? string.Join(";", extensions.Select(e => "*." + e)), extensions);
  }

  public override string ToString() => $"{Description} ({string.Join(";", Extensions.Select(e => "*." + e))})";
}
