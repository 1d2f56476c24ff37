/*
 * Supplies the plug-in's metadata: an icon loaded once at construction from the assembly's
 * MigrationComponents resource, the default licence description, and a fixed licence agreement
 * string.
 */
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace MigrationComponents
{
  public sealed class MigrationComponentsPluginInfo : Plugin
  {
    public MigrationComponentsPluginInfo()
      : base()
    {
      Icon = AbstractIcon.FromResource("MigrationComponents", GetType().Assembly);
    }

    public override Grasshopper2.UI.Icon.IIcon Icon { get; }

    public override sealed string LicenceDescription => Grasshopper2.Framework.Plugin.DefaultLicence;

    public override sealed string LicenceAgreement => "https://www.priviza.com/9/eula";
  }
}
