/*
 * Serializes the project's libraries as plain language libraries rather than proxies: each entry
 * is unwrapped through CoerceLibrary, and nothing is written when the set is empty.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using System.Linq;

namespace RhinoCodePlatform.Projects
{
  public class PriviZaProjectLibraries : PriviZaProjectProxyLibraries
  {
    public override void Write(IWriter writer)
    {
      if (m_libraries.Count == 0)
        return;

      using (var arr = writer.ToArray<ILanguageLibrary>())
      {
        arr.WriteArray(m_libraries.Select(CoerceLibrary));
      }
    }

    public PriviZaProjectLibraries()
    {
    }
  }
}
