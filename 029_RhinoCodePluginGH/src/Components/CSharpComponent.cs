/*
 * Defines the C# script component by handing the C# language spec, its archive id, icon name and
 * titles to the shared language component base, with factory methods that build instances from
 * template or given source.
 */
using System.Drawing;

using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.GH1.IO;

namespace RhinoCodePluginGH.Components
{
  /// <summary>
  /// Represents a C# scripting component.
  /// </summary>
  public sealed class CSharpComponent : BaseLanguageComponent
  {
    public static CSharpComponent Create(string title, Bitmap icon = null, bool emptyScript = false)
    {
      // Uses the C# template text unless emptyScript is true, in which case the source is empty
      // and the same flag is forwarded as the empty-params argument.
      var src = emptyScript ? string.Empty : Grasshopper1Script.CSScriptInstance.Text;
      return Create<CSharpComponent>(title, src, icon, emptyScript);
    }
    public static CSharpComponent Create(string title, string source, Bitmap icon = null, bool emptyParams = false)
      => Create<CSharpComponent>(title, source, icon, emptyParams);

    public CSharpComponent() : base(
      Rhino.Runtime.Code.Languages.LanguageSpec.CSharp,
      GH_ArchiveIO.GH1ScriptComponentCSharp,
      @"ScriptComponent_csharp",
      "C# Script",
      "C#",
      "C# scripting component"
      )
    {
    }
  }
}
