using System;

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>Base record for <see cref="LegacyRuiFile"/> and <see cref="LegacyWorkspaceFile"/></summary>
    internal abstract class 
        LegacyRhinoXmlFile
    {
        /// <summary>Unique identifier of the file</summary>
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Left at the enum's default until set by the reader.
        /// </summary>
        public LegacyXmlFilePlatform PlatformCreatedOn { get; set; }

        /// <summary>File version, usually just 1.0, or for files that are part if the default Rhino install it may be 200910221920.0</summary>
        public Version Version { get; set; } = new(0, 0, 0, 0);

        /// <summary>RhinoCompilation version number that the file changed in</summary>
        public Version CreatedOnRhinoVersion { get; set; } = new(0, 0, 0, 0);

        /// <summary>Named file</summary>
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;

        /// <summary>Original path</summary>
        public String OriginalPath { get; set; } = String.Empty;
    }
}
