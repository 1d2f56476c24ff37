/*
 * Registers the plugin with Grasshopper, supplying its icon from an embedded resource and licence
 * text that derived types cannot override.
 */
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace MathsComponents;

/// <inheritdoc />
public sealed class MathsComponentsPluginInfo : Plugin
{
  /// <inheritdoc />
  public MathsComponentsPluginInfo()
  {
    // The resource is loaded once here, and the getter-only property keeps that instance.
    this.Icon = AbstractIcon.FromResource("MathsLibrary", typeof(MathsComponentsPluginInfo));
  }

  /// <inheritdoc />
  public override Grasshopper2.UI.Icon.IIcon Icon { get; }

  /// <inheritdoc />
  public sealed override string LicenceDescription => DefaultLicence;

  /// <inheritdoc />
  public sealed override string LicenceAgreement => "https://www.vendor.example/9/eula";
}
