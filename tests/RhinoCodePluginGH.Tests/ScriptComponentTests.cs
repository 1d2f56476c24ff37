using Grasshopper.Kernel;
using RhinoCodePluginGH.Components;
using RhinoCodePluginGH.Types;

namespace RhinoCodePluginGHTests;

/// <summary>Part 029's script component and script data on plain input.</summary>
public class ScriptComponentTests
{
  [Fact]
  public void NoOutputGoesBetweenTheScriptAndStandardOutputs()
  {
    // Script output at 0, standard output ("out") at 1: the first variable output may go at 2, not at 1.
    var component = CSharpComponent.Create("Add", "a = 1;");
    component.UsingScriptOutputParam = true;
    Assert.True(component.UsingStandardOutputParam);
    Assert.False(component.CanInsertParameter(GH_ParameterSide.Output, 1));
    Assert.True(component.CanInsertParameter(GH_ParameterSide.Output, 2));
  }

  [Fact]
  public void ScriptWithoutValueDoesNotCastToALibrary()
  {
    ScriptLibraryType library = null;
    Assert.False(new ScriptType(null).CastTo(ref library));
  }
}
