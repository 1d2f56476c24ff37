using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace VectorComponents
{
    /// <summary>
    /// Plugin entry for this assembly. If this class fails to load then the rest of the plugin's DLL
    /// will be ignored and the user will see an error message in the Plugins dialog.
    /// </summary>
    public sealed class VectorComponentsPluginInfo : Plugin
    {
        /// <summary>
        /// Loads the plugin icon from the embedded resources.
        /// </summary>
        public VectorComponentsPluginInfo()
        {
            // The resource name and type decide which embedded icon is found; a mismatch fails at
            // plugin load.
            Icon = AbstractIcon.FromResource("VectorLibrary", typeof(VectorComponentsPluginInfo));
        }

        /// <summary>
        /// The plugin icon.
        /// </summary>
        public override IIcon Icon { get; }

        /// <summary>
        /// Describes the licence of this plugin.
        /// </summary>
        public sealed override string LicenceDescription => DefaultLicence;

        /// <summary>
        /// The url of the licence agreement.
        /// </summary>
        public sealed override string LicenceAgreement => "https://www.licence.example/9/eula";
    }
}
