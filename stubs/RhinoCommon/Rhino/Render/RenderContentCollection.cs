// Stand-in for the host SDK: Rhino.Render.RenderContentCollection, a selection of render contents.
namespace Rhino.Render
{
  public class RenderContentCollection
  {
  }
}
