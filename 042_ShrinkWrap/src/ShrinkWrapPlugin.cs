using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;


using Rhino.PlugIns;
namespace ShrinkWrap
{
    /// <summary>
    /// Plugin that provides the shrink wrap service to the RhinoCommon library
    /// </summary>
    public class ShrinkWrapPlugin : Rhino.PlugIns.PlugIn
    {
        /// <summary>
        /// Initializes a new instance of the ShrinkWrapPlugin class
        /// </summary>
        public ShrinkWrapPlugin()
        {
            // The last constructed instance is exposed through Instance, which
            // Volume.CreateFromMesh(Mesh) uses to read the settings.
            Instance = this;
        }

        /// <summary>
        /// Gets the singleton ShrinkWrapPlugin instance
        /// </summary>
        public static ShrinkWrapPlugin Instance
        {
            get; private set;
        }

        /// <summary>
        /// The plug-in loads only when first needed, so Instance is null until then.
        /// </summary>
        public override PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            return base.OnLoad(ref errorMessage);
        }

        /// <summary>
        /// Required Rhino call to allow script access to the new library
        /// </summary>
        public override object GetPlugInObject()
        {
            // Each call returns a new, stateless service object.
            return new ShrinkWrapForRhinoCommon();
        }

    }
}
