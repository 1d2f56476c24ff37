// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of a library.

namespace Rhino.Runtime.Code;

public interface ILibraryPath
{
  Uri Uri { get; }

  /// <summary>True for the library's base folder.</summary>
  bool IsRoot { get; }

  /// <summary>The language of the codes in the folder (Any when they are of any language).</summary>
  LanguageSpec LanguageSpec { get; }
}
