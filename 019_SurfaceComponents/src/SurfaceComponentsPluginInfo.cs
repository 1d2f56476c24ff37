using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace SurfaceComponents
{
  /// <summary>
  /// Plugin object for loading/unloading of this plug-in.
  /// </summary>
  public sealed class SurfaceComponentsPluginInfo : Plugin
  {
    /// <summary>
    /// License description should be a clear and concise description of the license.
    /// This is the title text displayed by stand-alone licensing oversight applications.
    /// </summary>
    public sealed override string LicenceDescription
    {
      // Uses the host's default licence text rather than a custom description.
      get { return Plugin.DefaultLicence; }
    }

    /// <summary>
    /// License agreement can either be a description of the license, or it can be an url reference.
    /// This is the main text displayed by stand-alone licensing oversight applications.
    /// </summary>
    public sealed override string LicenceAgreement
    {
      get { return "https://www.vendor.example/9/eula"; }
    }

    /// <summary>
    /// The icon is assigned here because the Icon property has no setter and can only be set during
    /// construction.
    /// </summary>
    public SurfaceComponentsPluginInfo() : base()
    {
      // The resource lookup is keyed by this assembly's name and type, so renaming either breaks
      // the icon load.
      Icon = AbstractIcon.FromResource("SurfaceLibrary", typeof(SurfaceComponentsPluginInfo));
    }

    public override IIcon Icon { get; }
  }
}
