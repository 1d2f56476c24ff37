/*
 * Defines this platform's C# language on top of the Roslyn C# base. It takes its capabilities and
 * specifiers from the caller and produces TelteRaCSharpCode objects. When reference-assembly
 * packages for a target framework are needed as a fallback, it points to nupkg files embedded as
 * resources in this assembly. Those resource names are built from the framework's major, minor and
 * patch numbers, while .NET Framework always maps to one fixed 4.8 package.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.Roslyn;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Languages.CSharp;

internal sealed class TelteRaCSharp : global::Rhino.Runtime.Code.Languages.Roslyn.CSharp<TelteRaCSharpCode>
{
  public override LanguageCapabilities Capabilities { get; }
  public override IEnumerable<ILanguageSpecifier> Specifiers { get; }

  public TelteRaCSharp(LanguageIdentity identity, LanguageCapabilities capabilities,
    IEnumerable<ILanguageSpecifier> specifiers)
    : base(identity.Name, identity.Taxon.Id)
  {
    Capabilities = capabilities;
    Specifiers = specifiers;
    // Runs after both properties are assigned, so the language is fully populated when culture
    // settings are applied to it.
    RuntimeSupport.ApplyCulture(this);
  }

  public override TelteRaCSharpCode CreateCode()
  {
    return new TelteRaCSharpCode(this);
  }

  /// <summary>
  /// The resource name follows the pattern microsoft.netcore.app.ref.{Major}.{Minor}.{Patch}.nupkg,
  /// and the package id comes from NuGetEnvirons for the same three numbers.
  /// </summary>
  protected override RuntimePackage GetNETCoreFallbackPackage(TargetFramework f)
  {
    return new RuntimePackage(
        NuGetEnvirons.GetNETCoreAssembliesSpec(f.Major, f.Minor, f.Patch).Id,
        typeof(TelteRaCSharp).Assembly,
        $"Languages.Resources.microsoft.netcore.app.ref.{f.Major}.{f.Minor}.{f.Patch}.nupkg",
        TargetArchitecture.Any);
  }

  protected override RuntimePackage GetWindowsDesktopFallbackPackage(TargetFramework f)
  {
    return new RuntimePackage(
        NuGetEnvirons.GetWindowsDesktopAssembliesSpec(f.Major, f.Minor, f.Patch).Id,
        typeof(TelteRaCSharp).Assembly,
        $"Languages.Resources.microsoft.windowsdesktop.app.ref.{f.Major}.{f.Minor}.{f.Patch}.nupkg",
        TargetArchitecture.Any);
  }

  /// <summary>
  /// The requested framework is ignored; the package id and the resource are always the 4.8 ones.
  /// </summary>
  protected override RuntimePackage GetNETFrameworkFallbackPackage(TargetFramework a)
  {
    return new RuntimePackage(NuGetEnvirons.GetNETFrameworkAssembliesSpec(4, 8).Id,
      typeof(TelteRaCSharp).Assembly,
      "Languages.Resources.microsoft.netframework.referenceassemblies.net48.1.0.3.nupkg",
      TargetArchitecture.Any);
  }
}
