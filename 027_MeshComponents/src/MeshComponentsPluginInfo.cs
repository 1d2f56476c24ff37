/*
 * Supplies the plug-in's metadata: an icon loaded by resource name relative to this type, the
 * default licence description and a licence agreement address.
 */
namespace MeshComponents
{
  using Grasshopper2.Framework;
  using Grasshopper2.UI.Icon;

  public sealed class MeshComponentsPluginInfo : Plugin
  {

    public MeshComponentsPluginInfo()
    {
      Icon = AbstractIcon.FromResource("MeshLibrary", typeof(MeshComponentsPluginInfo));
    }

    public override Grasshopper2.UI.Icon.IIcon Icon
    {
      get;
    }

    public sealed override string LicenceDescription
    {
      get { return DefaultLicence; }
    }

    public sealed override string LicenceAgreement
    {
      get { return "https://www.cad-vendor.example/9/eula"; }
    }

  }
}
