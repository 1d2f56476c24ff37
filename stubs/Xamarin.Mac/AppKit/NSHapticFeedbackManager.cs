// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSHapticFeedbackManager, the trackpad's
// haptic feedback.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public interface INSHapticFeedbackPerformer
  {
    void PerformFeedback(NSHapticFeedbackPattern pattern, NSHapticFeedbackPerformanceTime performanceTime);
  }

  public class NSHapticFeedbackManager : NSObject
  {
    public static INSHapticFeedbackPerformer DefaultPerformer => throw MacOnly.Error;
  }
}
