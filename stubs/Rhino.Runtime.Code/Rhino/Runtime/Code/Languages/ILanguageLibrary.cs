// Stand-in for the host scripting core (Rhino.Runtime.Code): a library of codes of one language.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageLibrary : ILibrary, ISerializable
{
  LanguageSpec LanguageSpec { get; }
  string Name { get; }
  LibraryEventFilter EventsFilter { get; set; }
}
