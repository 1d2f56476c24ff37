// Stand-in for the host scripting core (Rhino.Runtime.Code): a code whose source (and so its language) is read later.

namespace Rhino.Runtime.Code;

public interface ICodeDeferred : ICode
{
  /// <summary>Reads the source far enough to know its language; false when it could not be read.</summary>
  Task<bool> TryReadLanguageSpecAsync();
}
