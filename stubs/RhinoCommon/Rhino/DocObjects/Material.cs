// Stand-in for the host SDK: Rhino.DocObjects.Material, the colours and finish of a document material.
// Textures are files the host's renderer reads; none is attached here.
using System.Drawing;

namespace Rhino.DocObjects
{
  public class Material
  {
    public Material() { }

    public Color DiffuseColor { get; set; } = Color.White;
    public Color SpecularColor { get; set; } = Color.White;
    public Color EmissionColor { get; set; } = Color.Black;
    public double Shine { get; set; }
    public double Transparency { get; set; }

    public Texture GetBitmapTexture() => null;

    internal bool SameAs(Material other) =>
      other != null && DiffuseColor.ToArgb() == other.DiffuseColor.ToArgb() && SpecularColor.ToArgb() == other.SpecularColor.ToArgb() &&
      EmissionColor.ToArgb() == other.EmissionColor.ToArgb() && Shine == other.Shine && Transparency == other.Transparency;

    internal Material Duplicate() =>
      new Material { DiffuseColor = DiffuseColor, SpecularColor = SpecularColor, EmissionColor = EmissionColor, Shine = Shine, Transparency = Transparency };
  }
}
