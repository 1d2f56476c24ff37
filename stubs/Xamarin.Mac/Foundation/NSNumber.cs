// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSNumber.
namespace Foundation
{
  public class NSNumber : NSObject
  {
    public NSNumber(int value) { }
    public NSNumber(double value) { }

    public int Int32Value { get; }
    public bool BoolValue { get; }
    public double DoubleValue { get; }

    public static NSNumber FromBoolean(bool value) => throw ObjCRuntime.MacOnly.Error;
  }
}
