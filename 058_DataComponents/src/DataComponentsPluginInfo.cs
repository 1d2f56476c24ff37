/*
 * Registers the plugin with Grasshopper2, loading its icon once from an embedded resource in the
 * constructor and reporting the default licence description.
 */
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace DataComponents
{
    public sealed class DataComponentsPluginInfo : Plugin
    {
        public DataComponentsPluginInfo()
        {
            Icon = AbstractIcon.FromResource("DataLibrary", GetType());
        }

        public override IIcon Icon { get; }

        public sealed override string LicenceDescription => DefaultLicence;

        public sealed override string LicenceAgreement => "https://licence.example/9/eula";
    }
}
