using System;

using Grasshopper2.Components;

using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;

namespace ScriptComponents.Components {
  /// <summary>
  /// Upgrades old components to Pear.CS
  /// </summary>
  public sealed class UpgradeGh1ComponentCSharp : UpgradeGh1ScriptComponent {
    /// <summary>
    /// Each subclass below is registered for one old block id and always builds its own language's
    /// component, ignoring langSpec.
    /// </summary>
    protected override Guid GetGuid() => GH_ArchiveIO.GH1ScriptComponentCSharp;

    protected override Component CreateComponent(
        LanguageSpec langSpec,
        string title,
        string source) => CSharpComponent.Create(title, source);
  }

  /// <summary>
  /// Upgrades old components to Pear.Py3
  /// </summary>
  public sealed class UpgradeGh1ComponentPython3 : UpgradeGh1ScriptComponent {
    protected override Guid GetGuid() => GH_ArchiveIO.GH1ScriptComponentPython3;

    protected override Component CreateComponent(
        LanguageSpec langSpec,
        string title,
        string source) => Python3Component.Create(title, source);
  }

  /// <summary>
  /// Upgrades old components to Pear.Py2
  /// </summary>
  public sealed class UpgradeGh1ComponentIronPython2 : UpgradeGh1ScriptComponent {
    protected override Guid GetGuid() => GH_ArchiveIO.GH1ScriptComponentIronPython2;

    protected override Component CreateComponent(
        LanguageSpec langSpec,
        string title,
        string source) => IronPython2Component.Create(title, source);
  }

  /// <summary>
  /// Upgrades old components to any arbitrary language by pushing the language
  /// spec to the script component
  /// </summary>
  public sealed class UpgradeGh1ComponentGeneric : UpgradeGh1ScriptComponent {
    protected override Guid GetGuid() => GH_ArchiveIO.GH1ScriptComponentGeneric;

    /// <summary>
    /// The generic old block may hold any language, so the spec is checked against the known
    /// languages before falling back.
    /// </summary>
    protected override Component CreateComponent(
        LanguageSpec langSpec,
        string title,
        string source) {

      // If we can nail down the lang spec, we can use a specific version of
      // the component to get the best UI.
      // otherwise we'll be stuck with the generic block.

      if (LanguageSpec.CSharp.Matches(langSpec)) {
        // The order of checks matters if a spec matches more than one language: the first match
        // wins.
        return CSharpComponent.Create(title, source);
      }

      if (LanguageSpec.Python3.Matches(langSpec)) {
        return Python3Component.Create(title, source);
      }

      if (LanguageSpec.Python2.Matches(langSpec)) {
        return IronPython2Component.Create(title, source);
      }

      var sc = ScriptComponent.Create(title, source);
      // A null spec leaves the generic component's default language unchanged.
      if (langSpec is not null) {
        ((IScriptComponent)sc).LanguageSpec = langSpec;
      }

      return sc;
    }
  }
}
