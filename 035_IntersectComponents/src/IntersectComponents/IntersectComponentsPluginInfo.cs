/*
 * Describes the plugin: it loads its icon from an embedded resource and reports the default
 * licence description.
 */
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace IntersectComponents;

public sealed class IntersectComponentsPluginInfo : Plugin
{
  public IntersectComponentsPluginInfo()
  {
    Icon = AbstractIcon.FromResource("IntersectLibrary", typeof(IntersectComponentsPluginInfo));
  }

  public override IIcon Icon { get; }

  public sealed override string LicenceDescription => DefaultLicence;

  public sealed override string LicenceAgreement => "https://www.priviza.com/9/eula";
}
