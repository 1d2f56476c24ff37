using System;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Editor.Models
{
    /// <summary>
    /// Represents a set of Rhinocode launch options
    /// </summary>
    public class LaunchOptions
    {
        #region Properties
        /// <summary>
        /// Gets the unique id for the editor
        /// </summary>
        public Guid Id { get; }
        /// <summary>
        /// Gets or sets the language specification for the editor
        /// </summary>
        public LanguageSpec LanguageSpec { get; set; } = LanguageSpec.Any;
        /// <summary>
        /// Gets or sets the editors host/origin
        /// </summary>
        public Host EditorHost { get; set; } = Host.None;
        /// <summary>
        /// Gets or sets the platform to be used with debugging controls/execution
        /// </summary>
        public PlatformSpec DebugControlsPlatform { get; set; } = PlatformSpec.Any;
        #endregion

        #region Ctor
        /// <summary>
        /// Id is assigned a new unique Guid value here.
        /// </summary>
        public LaunchOptions()
        { Id = Guid.NewGuid(); }

        #endregion
    }
}
