// Stand-in for the host scripting core (Rhino.Runtime.Code): specifies a language by the file extension of a script.

namespace Rhino.Runtime.Code.Languages;

public sealed class StorageExtensionLanguageSpecifier : ILanguageSpecifier
{
  public static IEnumerable<ILanguageSpecifier> CSharpSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("C# (*.cs)", "cs", LanguageSpec.CSharp) };
  public static IEnumerable<ILanguageSpecifier> VisualBasicSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Visual Basic (*.vb)", "vb", LanguageSpec.VisualBasic) };
  public static IEnumerable<ILanguageSpecifier> Python2Specifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Python 2 (*.py)", "py", LanguageSpec.Python2) };
  public static IEnumerable<ILanguageSpecifier> Python3Specifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Python 3 (*.py)", "py", LanguageSpec.Python3) };

  public static IEnumerable<ILanguageSpecifier> PlainTextSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Text (*.txt)", "txt", LanguageSpec.PlainText) };
  public static IEnumerable<ILanguageSpecifier> JSONSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("JSON (*.json)", "json", LanguageSpec.JSON) };
  public static IEnumerable<ILanguageSpecifier> YamlSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Yaml (*.yaml)", "yaml", LanguageSpec.Yaml), new StorageExtensionLanguageSpecifier("Yaml (*.yml)", "yml", LanguageSpec.Yaml) };
  public static IEnumerable<ILanguageSpecifier> XmlSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Xml (*.xml)", "xml", LanguageSpec.Xml) };
  public static IEnumerable<ILanguageSpecifier> IniSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Ini (*.ini)", "ini", LanguageSpec.Ini) };
  public static IEnumerable<ILanguageSpecifier> GitDotFileSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Git Ignore (.gitignore)", "gitignore", LanguageSpec.GitDotFile), new StorageExtensionLanguageSpecifier("Git Attributes (.gitattributes)", "gitattributes", LanguageSpec.GitDotFile) };
  public static IEnumerable<ILanguageSpecifier> MarkdownSpecifiers { get; } = new[] { new StorageExtensionLanguageSpecifier("Markdown (*.md)", "md", LanguageSpec.Markdown) };

  /// <summary>Specifies <paramref name="spec"/> for the storages of a filter's (first) extension.</summary>
  public StorageExtensionLanguageSpecifier(Storage.IStorageExtensionFilter filter, LanguageSpec spec)
    : this(filter.Description, filter.Extensions.FirstOrDefault() ?? string.Empty, spec) { }

  public StorageExtensionLanguageSpecifier(string description, string extension, LanguageSpec spec)
  {
    Description = description;
    Extension = extension.TrimStart('.');
    Spec = spec;
  }

  public string Description { get; }
  public string Extension { get; }
  public LanguageSpec Spec { get; }

  public bool Passes(Uri uri) => TrySpecify(uri, out _);

  public bool TrySpecify(Uri uri, out LanguageSpec spec)
  {
    spec = null;
    if (uri is null) return false;
    var ext = System.IO.Path.GetExtension(uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString).TrimStart('.');
    if (!string.Equals(ext, Extension, StringComparison.OrdinalIgnoreCase)) return false;
    spec = Spec;
    return true;
  }
}
