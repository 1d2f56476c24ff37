// Stand-in for the host scripting core (Rhino.Runtime.Code): reads the code a storage state of a code holds (its text).

namespace Rhino.Runtime.Code.Storage;

public sealed class CodeStateReader
{
  public SourceCode Read(StorageState state, Code code)
    => new SourceCode(code.LanguageSpec, code.Title, StorageCharData.GetCharacters(state.Data));
}
