/*
 * Checks that a C# script component reports an error when its library input holds a library whose
 * language spec matches no registered language. The test reads the shared libraries and then
 * inspects only the component's runtime messages.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePluginGH.Components;
using RhinoCodePluginGH.Types;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePluginGHTests;

/// <summary>The language check of the libraries given to a script component.</summary>
public class LanguageCheckTests
{
  [Fact]
  public void LibraryInALanguageNobodyRegisteredIsReported()
  {
    var component = CSharpComponent.Create("Add", "a = 1;");
    // Turning on the library input lets the test fill the component's first input with a library.
    component.UsingLibraryInputParam = true;
    new GH_Document().AddObject(component, false);
    var library = new ScriptLibraryType(new Grasshopper1ScriptLibrary(new LanguageSpec("*.*.nosuchlanguage")));
    ((GH_Param<ScriptLibraryType>)component.Params.Input[0]).AddVolatileDataList(new GH_Path(0), new[] { library });

    // Record.Exception swallows anything that reading SharedLibraries throws, so only the error
    // message matters below.
    Record.Exception(() => ((RhinoCodePlatform.GH.IScriptComponent)component).SharedLibraries.ToArray());

    Assert.Contains(component.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("is not registered"));
  }
}
