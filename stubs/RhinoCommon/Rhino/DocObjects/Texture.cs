// Stand-in for the host SDK: Rhino.DocObjects.Texture, an image file mapped onto a material.
namespace Rhino.DocObjects
{
  public class Texture
  {
    public Texture() { }

    public string FileName { get; set; } = string.Empty;
  }
}
