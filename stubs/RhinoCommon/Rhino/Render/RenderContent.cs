// Stand-in for the host SDK: Rhino.Render.RenderContent, the base of render materials, environments
// and textures.
namespace Rhino.Render
{
  public abstract class RenderContent
  {
    /// <summary>Who makes a change to render content.</summary>
    public enum ChangeContexts
    {
      Program = 3
    }

    internal RenderContent() { }
  }
}
