// Stand-in for the host SDK: Rhino.Render.CustomRenderMeshes.RenderMeshProvider, the base of what makes
// an object's render meshes. No provider (host plug-ins that add custom render meshes) is here: an
// object's render meshes are its own meshes (see RhinoObject.RenderMeshes).
namespace Rhino.Render.CustomRenderMeshes
{
  public abstract class RenderMeshProvider
  {
    /// <summary>How render meshes are asked for; no flag changes what the stand-in gives.</summary>
    [System.Flags]
    public enum Flags
    {
      None = 0
    }

    protected RenderMeshProvider() { }
  }
}
