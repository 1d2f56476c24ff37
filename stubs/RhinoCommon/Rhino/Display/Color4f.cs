// Stand-in for the host SDK: Rhino.Display.Color4f, a colour of four floats (0 to 1).
namespace Rhino.Display
{
  /// <summary>
  /// Four float colour channels, converted to and from System.Drawing.Color by scaling by 255.
  /// </summary>
  public struct Color4f
  {
    public Color4f(float red, float green, float blue, float alpha)
    {
      R = red;
      G = green;
      B = blue;
      A = alpha;
    }

    public Color4f(System.Drawing.Color color) : this(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f) { }

    public static Color4f Empty => new Color4f(0f, 0f, 0f, 0f);

    public float R { get; }
    public float G { get; }
    public float B { get; }
    public float A { get; }

    public System.Drawing.Color AsSystemColor() =>
      System.Drawing.Color.FromArgb((int)(A * 255f + 0.5f), (int)(R * 255f + 0.5f), (int)(G * 255f + 0.5f), (int)(B * 255f + 0.5f));
  }
}
