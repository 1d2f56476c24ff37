// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSUrl, NSUrlRequest and
// NSUrlResponse.
namespace Foundation
{
  public class NSUrl : NSObject
  {
    public NSUrl(string urlString) { }
  }

  public class NSUrlRequest : NSObject
  {
    public NSUrl Url { get; }
  }

  public class NSUrlResponse : NSObject
  {
    public NSUrlResponse(NSUrl url, string mimetype, nint expectedContentLength, string textEncodingName) { }
  }
}
