using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;
using RhinoCodePlatform.PriviZa;

namespace ScriptComponents;
/// <summary>
/// Describe this plugin.
/// </summary>
public sealed class ScriptComponentsPluginInfo : Plugin
{
  /// <summary>
  /// Create an instance of the plugin.
  /// </summary>
  public ScriptComponentsPluginInfo()
  {
    // The icon is loaded once here because the Icon property is get-only.
    Icon = AbstractIcon.FromResource("ScriptLibrary", typeof(ScriptComponentsPluginInfo));
    // The scripting platform is started while the plugin is constructed, before any script
    // component can run.
    Registrar.StartPlatform(true);

  }


  /// <inheritdoc />
  public override IIcon Icon { get; }

  /// <summary>
  /// Provide the Licence Agreement URL for this plugin.
  /// </summary>
  public sealed override string LicenceAgreement => "https://licence.example/9/eula";

  /// <summary>
  /// Provide the Licence Description for this plugin. <see cref="DefaultLicence"/>
  /// </summary>
  public sealed override string LicenceDescription => DefaultLicence;
}
