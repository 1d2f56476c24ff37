/*
 * Builds the non-executable text languages from the family name in a language identity, pairing
 * each with its capabilities and with specifiers that tie file extensions to it. Every capability
 * set is NonExecutableText, and Git dot-files add WithDotTitles. The XML specifiers are extended
 * with MSBuild .props and .targets filters mapped to the XML spec. Any family not listed falls
 * back to the plain text language.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using RhinoCodePlatform.PriviZa.Languages.Text;

namespace RhinoCodePlatform.PriviZa;

static class TextLoader
{
   /// <summary>
   /// Static properties are set once, so every language built by StartTextLanguage shares the same
   /// capability and specifier instances.
   /// </summary>
   public static LanguageCapabilities TextCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   public static IEnumerable<ILanguageSpecifier> TextSpecifiers { get; } = StorageExtensionLanguageSpecifier.PlainTextSpecifiers;

   public static LanguageCapabilities JSONCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   public static IEnumerable<ILanguageSpecifier> JSONSpecifiers { get; } = StorageExtensionLanguageSpecifier.JSONSpecifiers;

   public static LanguageCapabilities YamlCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   public static IEnumerable<ILanguageSpecifier> YamlSpecifiers { get; } = StorageExtensionLanguageSpecifier.YamlSpecifiers;

   public static LanguageCapabilities XmlCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   /// <summary>
   /// Each filter pairs a dialog description with an extension given without the dot.
   /// </summary>
   public static Rhino.Runtime.Code.Storage.StorageExtensionFilter MSBuildPropsFile { get; }
      = new Rhino.Runtime.Code.Storage.StorageExtensionFilter("MSBuild Property Sheet (*.props)", "props");
   public static Rhino.Runtime.Code.Storage.StorageExtensionFilter MSBuildTargetsFile { get; }
      = new Rhino.Runtime.Code.Storage.StorageExtensionFilter("MSBuild Targets (*.targets)", "targets");
   public static StorageExtensionLanguageSpecifier MSBuildProps { get; }
      = new StorageExtensionLanguageSpecifier(MSBuildPropsFile, LanguageSpec.Xml);
   public static StorageExtensionLanguageSpecifier MSBuildTargets { get; }
      = new StorageExtensionLanguageSpecifier(MSBuildTargetsFile, LanguageSpec.Xml);
   /// <summary>
   /// Append yields new sequences, so the MSBuild specifiers come after the built-in XML list and
   /// the built-in list itself is not changed.
   /// </summary>
   public static IEnumerable<ILanguageSpecifier> XmlSpecifiers { get; }
      = StorageExtensionLanguageSpecifier.XmlSpecifiers
      .Append(MSBuildProps)
      .Append(MSBuildTargets);

   public static LanguageCapabilities IniCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   public static IEnumerable<ILanguageSpecifier> IniSpecifiers { get; } = StorageExtensionLanguageSpecifier.IniSpecifiers;

   public static LanguageCapabilities GitCapabilities { get; } = LanguageCapabilities.NonExecutableText.WithDotTitles();
   public static IEnumerable<ILanguageSpecifier> GitSpecifiers { get; } = StorageExtensionLanguageSpecifier.GitDotFileSpecifiers;

   public static LanguageCapabilities MarkdownCapabilities { get; } = LanguageCapabilities.NonExecutableText;
   public static IEnumerable<ILanguageSpecifier> MarkdownSpecifiers { get; } = StorageExtensionLanguageSpecifier.MarkdownSpecifiers;

   /// <summary>
   /// Each call creates a new language object. A C# string switch is exact and case-sensitive, so a
   /// family of "XML" gets the plain text language rather than XmlLanguage.
   /// </summary>
   public static ILanguage StartTextLanguage(LanguageIdentity identity)
   {
      return identity.Taxon.Family switch
      {
         "ini" => new IniLanguage(identity, IniCapabilities, IniSpecifiers),
         "gitdotfile" => new GitDotFileLanguage(identity, GitCapabilities, GitSpecifiers),
         "yaml" => new YamlLanguage(identity, YamlCapabilities, YamlSpecifiers),
         "xml" => new XmlLanguage(identity, XmlCapabilities, XmlSpecifiers),
         "json" => new JsonLanguage(identity, JSONCapabilities, JSONSpecifiers),
         "markdown" => new MarkdownLanguage(identity, MarkdownCapabilities, MarkdownSpecifiers),
         _ => new TextLangauge(identity, TextCapabilities, TextSpecifiers)
      };
   }
}
