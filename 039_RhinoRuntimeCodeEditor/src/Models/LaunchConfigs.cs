/*
 * Carries the settings an editor session is launched with: an id pair, host, debug controls,
 * cultures, platform output flags and storage site. Instances are built directly or cloned from
 * another set.
 */
using System;
using System.Globalization;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class LaunchConfigs
    {
        public LaunchConfigs(Guid id, Guid groupId)
        {
            Id = id;
            GroupId = groupId;
        }

        /// <summary>
        /// Clones configs first, then gives the clone the new id and groupId.
        /// </summary>
        public LaunchConfigs(Guid id, Guid groupId, LaunchConfigs configs)
            : this(configs)
        {
            Id = id;
            GroupId = groupId;
        }

        /// <summary>
        /// Copies host, debug controls, both write flags and storage site only; Id and GroupId stay
        /// Guid.Empty and both cultures keep the invariant default.
        /// </summary>
        public LaunchConfigs(LaunchConfigs configs)
        {
            EditorHost = configs.EditorHost;
            DebugControls = configs.DebugControls;
            PlatformWriteOutputs = configs.PlatformWriteOutputs;
            PlatformWriteErrors = configs.PlatformWriteErrors;
            StorageSite = configs.StorageSite;
        }

        public Guid Id { get; }
        public Guid GroupId { get; }

        public Host EditorHost { get; set; } = Host.None;
        public IDebugControls DebugControls { get; set; }

        public CultureInfo DefaultCulture { get; set; } = CultureInfo.InvariantCulture;
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;

        public bool PlatformWriteOutputs { get; set; }
        public bool PlatformWriteErrors { get; set; }

        public IStorageSite StorageSite { get; set; }
    }
}
