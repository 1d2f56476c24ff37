// Stand-in for the host scripting core (Rhino.Runtime.Code): a library built from source codes in memory.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageSourceLibrary : LanguageLibrary
{
  protected LanguageSourceLibrary(LanguageSpec spec, string name)
    : base(spec, RhinoCode.Base, name) { }

  protected LanguageSourceLibrary(LanguageSpec spec, ILanguageLibrary library)
    : base(spec, library.Base, library.Name)
  {
    foreach (var code in library.GetCodes())
      Add(code);
  }
}
