// Stand-in for the host scripting core (Rhino.Runtime.Code): a library that stands for another (e.g. one a project
// keeps by a location relative to its file) and is read and written in its place.

namespace Rhino.Runtime.Code.Languages;

public interface IProxy : ILanguageLibrary, ISerializable
{
  /// <summary>The library the proxy stands for.</summary>
  ILanguageLibrary GetLibrary();
}
