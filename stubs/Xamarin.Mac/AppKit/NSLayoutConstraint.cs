// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSLayoutConstraint, an Auto Layout
// constraint.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSLayoutConstraint : NSObject
  {
    public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute, NSLayoutRelation relation, nfloat multiplier, nfloat constant) => throw MacOnly.Error;
  }
}
