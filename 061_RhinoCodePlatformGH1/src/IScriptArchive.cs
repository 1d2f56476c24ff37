using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH.Display;

namespace RhinoCodePlatform.GH1
{
    /// <summary>
    /// Archived script component whose data is serialized through ScriptArchiveSerializer.
    /// </summary>
    [DataSerializer( typeof( ScriptArchiveSerializer ) )]
    public interface IScriptArchive : GH.IScriptComponent, ISerializable
    {
        bool IsContextual { get; }
        bool HasScript { get; }

        /// <summary>
        /// Gets or sets the sub category of the component.
        /// </summary>
        string SubCategory { get; set; }

        /// <summary>
        /// Gets or sets the script exposure.
        /// </summary>
        GH.ScriptExposure Exposure { get; set; }

        /// <summary>
        /// Gets or sets the image set.
        /// </summary>
        ScriptImageSet Image { get; set; }

    }
}
