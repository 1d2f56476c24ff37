using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace DisplayComponents;

/// <summary>
/// Represents a Grasshopper plugin information.
/// </summary>
public sealed class DisplayComponentsPluginInfo : Plugin
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayComponentsPluginInfo"/> class.
    /// </summary>
    public DisplayComponentsPluginInfo()
    {
        // The icon is loaded from an embedded resource next to this type's assembly.
        Icon = AbstractIcon.FromResource("DisplayLibrary", typeof(DisplayComponentsPluginInfo));

        // hook up documentation images
        Grasshopper2.Documentation.Docs.ImageRequest += Scene.FigurineDocumentation.FigurineRequestHandler;
    }

    /// <summary>
    /// Gets the icon of the plugin.
    /// </summary>
    public override IIcon Icon { get; }

    /// <summary>
    /// Gets the plugin's licence description line. When a non-empty string is returned this will be 
    /// added to the "Nickname & version (LicenceDescription)" information which can be found in the 
    /// Grasshopper assembly manager.
    /// </summary>
    /// <example>"Ninjas inc. Free for schools use but not for solo ninjas or kids."</example>
    public sealed override string LicenceDescription => Plugin.DefaultLicence;

    /// <summary>
    /// Gets the URL for the plugin's license agreement that will be shown when the Grasshopper nagging is invoked.
    /// </summary>
    public sealed override string LicenceAgreement => "https://www.eula.example/9/eula";
}
