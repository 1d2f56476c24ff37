using System;
using System.Linq;

namespace Grasshopper2.Framework
{
    /// <summary>
    /// Describes the package that could supply a required plugin, or why
    /// no package can.
    /// </summary>
    public sealed class PackageOffer
    {
        /// <summary>
        /// Only the factories construct offers, so an offer is either obtainable with versions or
        /// blocked with an obstacle, never both.
        /// </summary>
        private PackageOffer(PluginRequirement requirement, string packageName, string latest, string required, string obstacle)
        {
            Requirement = requirement ?? throw new ArgumentNullException(nameof(requirement));
            PackageName = packageName;
            LatestVersion = latest;
            RequiredVersion = required;
            Obstacle = obstacle;
        }

        internal static PackageOffer Obtainable(PluginRequirement requirement, string packageName, YakVersionDetails details, byte[] icon)
        {
            // Obstacle is null here, which is what makes IsAvailable true.
            return new PackageOffer(requirement, packageName, details.Latest, details.Required, null)
            {
                Description = Tidy(details.Description),
                Authors = Tidy(details.Authors),
                Homepage = Tidy(details.Homepage),
                Icon = icon
            };
        }

        private static string Tidy(string text)
        {
            // Blank server fields become null so callers test one case instead of both null and
            // whitespace.
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        internal static PackageOffer Blocked(PluginRequirement requirement, string obstacle, string packageName = null)
        {
            // A null obstacle is replaced with a generic message; an offer made here is therefore
            // never available.
            return new PackageOffer(requirement, packageName, null, null, obstacle ?? "This plugin is not available from any configured package source.");
        }

        /// <summary>The requirement the package would serve.</summary>
        public PluginRequirement Requirement { get; }

        /// <summary>The package identifier, or null if nothing provides the requirement.</summary>
        public string PackageName { get; }

        /// <summary>The newest version, or null if there was no answer.</summary>
        public string LatestVersion { get; }

        /// <summary>
        /// The version that carries the object ids the requirement names,
        /// or null when there is no answer.
        /// </summary>
        public string RequiredVersion { get; }

        /// <summary>
        /// The version to download: the one carrying the named ids when
        /// <paramref name="fleeting"/> is true, otherwise the newest.
        /// </summary>
        public string VersionFor(bool fleeting)
        {
            // A temporary install prefers the version carrying the named ids and falls back to the
            // newest when no required version came back.
            return fleeting ? RequiredVersion ?? LatestVersion : LatestVersion;
        }

        /// <summary>Why restoring is impossible, or null when it is possible.</summary>
        public string Obstacle { get; }

        /// <summary>The package description, or null.</summary>
        public string Description { get; private set; }

        /// <summary>Plain text, as the server gave it, or null.</summary>
        public string Authors { get; private set; }

        /// <summary>A link, or null.</summary>
        public string Homepage { get; private set; }

        /// <summary>
        /// Raw image bytes for the package tile, or null.
        /// </summary>
        public byte[] Icon { get; private set; }

        public bool IsAvailable => Obstacle == null;

        public override string ToString()
        {
            if (!IsAvailable)
                return Obstacle;
            // Offers one version when both agree or only the newest is known, for example "Foo 1.2
            // is available"; otherwise both, as in "Foo is available, 1.3 or 1.2".
            if (RequiredVersion == null || RequiredVersion == LatestVersion)
                return PackageName + " " + LatestVersion + " is available";
            return PackageName + " is available, " + LatestVersion + " or " + RequiredVersion;
        }
    }
}
