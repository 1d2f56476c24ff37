// Stand-in for the host scripting core (Rhino.Runtime.Code): the signature of a set of language libraries (a code's
// libraries are set again only when it changes).

namespace Rhino.Runtime.Code.Execution;

public static class LibrarySignatureExtensions
{
  public static string ComputeSignature(this IEnumerable<ILanguageLibrary> libraries)
    => string.Join(";", libraries.Select(l => l.Name));
}
