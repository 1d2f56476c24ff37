/*
 * Defines the IronPython 2 script component by handing the IronPython 2 spec, archive id, icon
 * name and titles to the shared language component base, with factories for template or given
 * source.
 */
using System.Drawing;

using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.GH1.IO;

namespace RhinoCodePluginGH.Components
{
  /// <summary>
  /// Represents an IronPython 2 scripting component.
  /// </summary>
  public sealed class IronPython2Component : BaseLanguageComponent
  {
    public static IronPython2Component Create(string title, Bitmap icon = null, bool emptyScript = false)
    {
      // Starts from the IronPython 2 template text unless emptyScript is true; the same flag is
      // forwarded as the empty-params argument.
      var src = emptyScript ? string.Empty : Grasshopper1Script.PY2Script.Text;
      return Create<IronPython2Component>(title, src, icon, emptyScript);
    }
    public static IronPython2Component Create(string title, string source, Bitmap icon = null, bool emptyParams = false)
      => Create<IronPython2Component>(title, source, icon, emptyParams);

    public IronPython2Component() : base(
      Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2,
      GH_ArchiveIO.GH1ScriptComponentIronPython2,
      @"ScriptComponent_ironpython",
      "IronPython 2 Script",
      "IPy2",
      "IronPython 2 scripting component")
    {
    }
  }
}
