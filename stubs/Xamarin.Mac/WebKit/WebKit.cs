// Compile-only stand-in for the macOS bindings (Xamarin.Mac): the WebKit types (WKWebView, its
// configuration, script messages, URL scheme handlers and website data) that the Ed editor's macOS
// handlers (part 011) use. A web view needs macOS.
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
  public class WKWebView : NSView
  {
    /// <summary>
    /// Null in this stub, as nothing sets it; WebKit returns the configuration the view was made
    /// with.
    /// </summary>
    public WKWebViewConfiguration Configuration { get; }

    public Task<NSObject> EvaluateJavaScriptAsync(string javascriptString) => throw MacOnly.Error;
  }

  public class WKWebViewConfiguration : NSObject
  {
    public WKPreferences Preferences { get; set; }
    public WKUserContentController UserContentController { get; set; }

    public void SetUrlSchemeHandler(IWKUrlSchemeHandler urlSchemeHandler, string urlScheme) => throw MacOnly.Error;
  }

  public class WKPreferences : NSObject
  {
  }

  public class WKUserContentController : NSObject
  {
    public void AddScriptMessageHandler(IWKScriptMessageHandlerWithReply scriptMessageHandler, WKContentWorld contentWorld, string name) => throw MacOnly.Error;
  }

  public class WKContentWorld : NSObject
  {
    public static WKContentWorld Page => throw MacOnly.Error;
  }

  public class WKScriptMessage : NSObject
  {
    /// <summary>
    /// Name and Body stay null here; WebKit fills them from the page's posted message.
    /// </summary>
    public string Name { get; }
    public NSObject Body { get; }
  }

  public interface IWKScriptMessageHandlerWithReply
  {
    void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message, Action<NSObject, NSString> replyHandler);
  }

  public interface IWKUrlSchemeHandler
  {
    void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
    void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
  }

  public interface IWKUrlSchemeTask
  {
    NSUrlRequest Request { get; }
    void DidReceiveResponse(NSUrlResponse response);
    void DidReceiveData(NSData data);
    void DidFinish();
    void DidFailWithError(NSError error);
  }

  public static class WKWebsiteDataType
  {
    public static NSString Cookies => throw MacOnly.Error;
    public static NSString DiskCache => throw MacOnly.Error;
    public static NSString IndexedDBDatabases => throw MacOnly.Error;
    public static NSString LocalStorage => throw MacOnly.Error;
    public static NSString MemoryCache => throw MacOnly.Error;
    public static NSString OfflineWebApplicationCache => throw MacOnly.Error;
    public static NSString SessionStorage => throw MacOnly.Error;
    public static NSString WebSQLDatabases => throw MacOnly.Error;
  }

  public class WKWebsiteDataStore : NSObject
  {
    public static WKWebsiteDataStore DefaultDataStore => throw MacOnly.Error;

    public void FetchDataRecordsOfTypes(NSSet<NSString> dataTypes, Action<NSArray> completionHandler) => throw MacOnly.Error;
    public void RemoveDataOfTypes(NSSet<NSString> dataTypes, WKWebsiteDataRecord[] records, Action completionHandler) => throw MacOnly.Error;
  }

  public class WKWebsiteDataRecord : NSObject
  {
    public NSSet<NSString> DataTypes { get; }
    public string DisplayName { get; }
  }
}
