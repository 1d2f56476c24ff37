/*
 * Registers Grasshopper 1 definitions as a language that can execute but has no editor. Binary .gh
 * files, XML .ghx files and any text containing the root archive element all resolve to the same
 * spec, and value converters come straight from Grasshopper1.
 */
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

internal static class GrasshopperLoader
{
  /// <summary>
  /// One spec is shared by all three specifiers below, so every matching route identifies the same
  /// language.
  /// </summary>
  private static readonly LanguageSpec s_ghSpec = new("*.*.grasshopper", "1");

  public static IEnumerable<ILanguageSpecifier> Grasshopper1Specifiers { get; } =
  [
    new StorageExtensionLanguageSpecifier("Grasshopper Binary (*.gh)", "gh", s_ghSpec),
    new StorageExtensionLanguageSpecifier("Grasshopper XML (*.ghx)", "ghx", s_ghSpec),
    new TextLineLanguageSpecifier(new Regex("Archive name=\"Root\""), s_ghSpec),
  ];

  public static LanguageCapabilities Grasshopper1Capabilities { get; } =
    LanguageCapabilities.Execution.WithEditor(EditorKind.None);

  public static ILanguage StartGrasshopper1Language(LanguageIdentity identity) => new Grasshopper1(identity);

  public static IEnumerable<IParamValueConverter> GetConverters() => Grasshopper1.GetConverters();
}
