// Compile-only stand-in for the macOS bindings (Xamarin.Mac): CoreGraphics' geometry structs (CGRect,
// CGSize). They keep their values.
namespace CoreGraphics
{
  public struct CGSize
  {
    public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
    public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
    public nfloat Width { get; set; }
    public nfloat Height { get; set; }
  }

  /// <summary>
  /// Only X, Y, Width and Height, without the real struct's Location and Size.
  /// </summary>
  public struct CGRect
  {
    public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
    public CGRect(double x, double y, double width, double height) { X = (nfloat)x; Y = (nfloat)y; Width = (nfloat)width; Height = (nfloat)height; }
    public nfloat X { get; set; }
    public nfloat Y { get; set; }
    public nfloat Width { get; set; }
    public nfloat Height { get; set; }
  }
}
