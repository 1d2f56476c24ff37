/*
 * Defines the Python 3 script component by handing the Python 3 spec, archive id, icon name and
 * titles to the shared language component base, with factories for template or given source.
 */
using System.Drawing;

using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.GH1.IO;

namespace RhinoCodePluginGH.Components
{
  /// <summary>
  /// Represents a Python 3 scripting component.
  /// </summary>
  public sealed class Python3Component : BaseLanguageComponent
  {
    public static Python3Component Create(string title, Bitmap icon = null, bool emptyScript = false)
    {
      // Starts from the Python 3 template text unless emptyScript is true; the same flag is
      // forwarded as the empty-params argument.
      var src = emptyScript ? string.Empty : Grasshopper1Script.PY3Script.Text;
      return Create<Python3Component>(title, src, icon, emptyScript);
    }
    public static Python3Component Create(string title, string source, Bitmap icon = null, bool emptyParams = false)
      => Create<Python3Component>(title, source, icon, emptyParams);

    public Python3Component() : base(
      Rhino.Runtime.Code.Languages.LanguageSpec.Python3,
      GH_ArchiveIO.GH1ScriptComponentPython3,
      @"ScriptComponent_python",
      "Python 3 Script",
      "Py3",
      @"Python 3 scripting component")
    {
    }
  }
}
