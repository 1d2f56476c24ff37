// Compile-only stand-in for the macOS bindings (Xamarin.Mac): CoreAnimation.CALayer, a view's layer.
namespace CoreAnimation
{
  public class CALayer : Foundation.NSObject
  {
    public nfloat CornerRadius { get; set; }
    public bool MasksToBounds { get; set; }
  }
}
