using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace MetaComponents
{
    /// <summary>
    /// Magical class that provides information about this Grasshopper 2 plugin.
    /// </summary>
    public sealed class MetaComponentsPluginInfo : Plugin
    {
        /// <summary>
        /// The icon is loaded once at construction and exposed through a getter-only property.
        /// </summary>
        public MetaComponentsPluginInfo()
        {
            Icon = AbstractIcon.FromResource("MetaLibrary", typeof(MetaComponentsPluginInfo));
        }

        /// <summary>
        /// Plugin icon.
        /// </summary>
        public override IIcon Icon { get; }

        /// <summary>
        /// Licence description.
        /// </summary>
        public sealed override string LicenceDescription => DefaultLicence;

        /// <summary>
        /// Licence agreement URL.
        /// </summary>
        public sealed override string LicenceAgreement => "https://www.vendor.example/9/eula";
    }
}
