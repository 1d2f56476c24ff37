using Rhino.Runtime.Code;
using RhinoCodePlatform.GH1;
using Xunit;

namespace RhinoCodePlatformGH1.Tests;

public class ScriptParameterTests
{
  // A parameter wrapped without a converter gives a script param of any type.
  [Fact]
  public void ParameterWithoutConverterGivesAScriptParamOfAnyType()
  {
    var param = new ScriptParameter(new RhinoCodePlatform.GH.ScriptParam("x", typeof(int), "x", "", RhinoCodePlatform.GH.ScriptParamAccess.Item));

    Assert.Equal(ParamType.Any, param.CreateScriptParam().ValueType);
  }
}
