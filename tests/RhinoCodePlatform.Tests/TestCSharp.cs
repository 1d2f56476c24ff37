using System;
using System.Collections.Generic;
using System.Runtime.Loader;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;

namespace RhinoCodePlatformTests;

// Part 036's C# language as the platform binds it (like the platform's own TelteRaCSharp), taking the .NET reference
// assemblies from the user's NuGet packages folder (where this project's restore puts them), so it is ready at once.
// Registered once for the process, as the host's scripting platform registers its languages.
sealed class TestCSharp : CSharp<TestCSharpCode>
{
  static readonly Lazy<TestCSharp> s_registered = new Lazy<TestCSharp>(() =>
  {
    var language = new TestCSharp();
    RhinoCode.Languages.Register(language);
    return language;
  });

  public static TestCSharp Registered => s_registered.Value;

  TestCSharp() : base("csharp", "teltera.roslyn.csharp") { }

  public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.CSharpSpecifiers;
  public override TestCSharpCode CreateCode() => new TestCSharpCode(this);

  protected override RuntimePackage GetNETCoreFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetWindowsDesktopFallbackPackage(TargetFramework f) => null;
  protected override RuntimePackage GetNETFrameworkFallbackPackage(TargetFramework f) => null;
}

sealed class TestCSharpCode : CSharpCode
{
  public TestCSharpCode(TestCSharp lang) : base(lang, lang.CSharpVersion, "// #! csharp\nusing System;\n", false) { }

  protected override AssemblyLoadContext GetHostLoadContext() => AssemblyLoadContext.Default;
}
