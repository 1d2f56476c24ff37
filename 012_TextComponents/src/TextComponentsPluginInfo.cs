/*
 * Supplies the plugin's details to the host: an icon loaded from the embedded TextLibrary
 * resource, the default licence description and a fixed licence agreement address.
 */
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;
using TextComponents.Properties;

namespace TextComponents
{
  public sealed class TextComponentsPluginInfo : Plugin
  {
    public TextComponentsPluginInfo()
    {
      Icon = AbstractIcon.FromResource(nameof(Resources.TextLibrary), typeof(TextComponentsPluginInfo));
    }

    public override Grasshopper2.UI.Icon.IIcon Icon { get; }

    public sealed override string LicenceDescription => DefaultLicence;
    public sealed override string LicenceAgreement => "https://www.priviza.com/9/eula";
  }
}
