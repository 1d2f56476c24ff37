// Stand-in for the host scripting core (Rhino.Runtime.Code): specifies a language by the first line of a script's text
// (a hash-bang such as "#! python 3").

namespace Rhino.Runtime.Code.Languages;

public sealed class TextLanguageSpecifier : ILanguageSpecifier
{
  /// <summary>"#! python 2" or "#! python 3" on the first line.</summary>
  public static TextLanguageSpecifier HashBang { get; } = new TextLanguageSpecifier();

  TextLanguageSpecifier() { }

  public string Description => "Hash-bang (#! python 3)";

  public bool Passes(Uri uri) => TrySpecify(uri, out _);

  public bool TrySpecify(Uri uri, out LanguageSpec spec)
  {
    spec = null;
    if (uri is null || !uri.IsAbsoluteUri || !uri.IsFile || !File.Exists(uri.LocalPath))
      return false;
    using var reader = new StreamReader(uri.LocalPath);
    var first = (reader.ReadLine() ?? string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
    if (first.StartsWith("#!python3")) spec = LanguageSpec.Python3;
    else if (first.StartsWith("#!python2")) spec = LanguageSpec.Python2;
    return spec is not null;
  }
}
