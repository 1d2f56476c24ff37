/*
 * Describes the plugin to Grasshopper2 through its icon, which is loaded from an embedded resource
 * in the constructor, and through its licence description and agreement strings.
 */
namespace TransformComponents
{
    using Grasshopper2.Framework;
    using Grasshopper2.UI.Icon;

    /// <summary>
    /// TransformComponents plugin information.
    /// </summary>
    public sealed class TransformComponentsPluginInfo : Plugin
    {
        public TransformComponentsPluginInfo() : base() => this.Icon = AbstractIcon.FromResource(
            "TransformLibrary",
            typeof(TransformComponentsPluginInfo));

        /// <summary>
        /// Get-only, so the constructor is the only place it can be assigned.
        /// </summary>
        public override IIcon Icon { get; }

        public sealed override string LicenceDescription => Plugin.DefaultLicence;

        public sealed override string LicenceAgreement =>
            "https://www.eula-host.example/9/eula";
    }
}
