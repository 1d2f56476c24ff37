// Stand-in for the host SDK: Rhino.Display.DisplayMaterial, the colours shaded geometry is drawn with.
using System;
using System.Drawing;

namespace Rhino.Display
{
  /// <summary>
  /// Holds front and back colours as plain properties, and Dispose here does nothing, whereas
  /// RhinoCommon's releases a native material.
  /// </summary>
  public class DisplayMaterial : IDisposable
  {
    public DisplayMaterial() { }

    public DisplayMaterial(Color diffuse) => Diffuse = BackDiffuse = diffuse;

    public DisplayMaterial(Color diffuse, double transparency) : this(diffuse)
    {
      Transparency = BackTransparency = transparency;
    }

    public DisplayMaterial(Color diffuse, Color specular, Color ambient, Color emission, double shine, double transparency)
      : this(diffuse, transparency)
    {
      Specular = BackSpecular = specular;
      Ambient = ambient;
      Emission = BackEmission = emission;
      Shine = BackShine = shine;
    }

    public DisplayMaterial(DisplayMaterial other)
    {
      Diffuse = other.Diffuse; Specular = other.Specular; Ambient = other.Ambient; Emission = other.Emission;
      Shine = other.Shine; Transparency = other.Transparency; IsTwoSided = other.IsTwoSided;
      BackDiffuse = other.BackDiffuse; BackSpecular = other.BackSpecular; BackEmission = other.BackEmission;
      BackShine = other.BackShine; BackTransparency = other.BackTransparency;
    }

    public Color Diffuse { get; set; } = Color.White;
    public Color Specular { get; set; } = Color.White;
    public Color Ambient { get; set; } = Color.Black;
    public Color Emission { get; set; } = Color.Black;
    public double Shine { get; set; }
    public double Transparency { get; set; }
    public bool IsTwoSided { get; set; }
    public Color BackDiffuse { get; set; } = Color.White;
    public Color BackSpecular { get; set; } = Color.White;
    public Color BackEmission { get; set; } = Color.Black;
    public double BackShine { get; set; }
    public double BackTransparency { get; set; }

    public void Dispose() { }
  }
}
