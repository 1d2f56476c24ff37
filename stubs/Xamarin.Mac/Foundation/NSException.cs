// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSException, an Objective-C
// exception.
namespace Foundation
{
  public class NSException : NSObject
  {
    public string Name { get; }
    public string Reason { get; }
  }
}
