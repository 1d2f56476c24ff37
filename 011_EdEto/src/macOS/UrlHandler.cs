/*
 * Serves ed: scheme requests from memory. The startup script comes from the shared EdStartup and
 * other paths from EdProxy.GetContent. Each reply is sent as one response, with a content type
 * chosen by file extension.
 */
using System;
using System.IO;
using System.Linq;
using WebKit;
using Foundation;
using Ed.Core;

namespace Ed.Eto.macOS;

class UrlHandler : NSObject, IWKUrlSchemeHandler
{
    #region Public Interface

    public UrlHandler(EdStartup startup)
    {
        m_startup = startup;
    }

    // IWKUrlSchemeHandler
    public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask task)
    {
        var uri = task.Request.Url.ToString();
        var url = new NSUrl(uri.Replace("ed:///", "http://"));

        NSData data;
        if (uri.EndsWith("/ed.startup.js"))
        {
            data = NSData.FromString(m_startup.GetAwaitingScripts());
        }
        else
        {
            var text = EdProxy.GetContent(uri);
            if (text == null)
            {
                // A path with no content fails the task with FileDoesNotExist, and no response is
                // sent.
                task.DidFailWithError(new NSError(NSError.NSUrlErrorDomain, (int)NSUrlError.FileDoesNotExist));
                return;
            }

            data = NSData.FromString(text);
        }

        var contentType = s_types.FirstOrDefault(t => t.ext == Path.GetExtension(uri)).type ?? "";
        var response = new NSUrlResponse(url, contentType, Convert.ToInt32(data.Length), null);
        task.DidReceiveResponse(response);
        task.DidReceiveData(data);
        task.DidFinish();
    }

    // IWKUrlSchemeHandler
    public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask task)
    {
    }

    #endregion

    #region Private

    protected readonly EdStartup m_startup;

    protected static readonly (string ext, string type)[] s_types =
    {
    (".html", "text/html"),
    (".js",   "application/javascript"),
    (".css",  "text/css"),
    (".map",  "application/json")
    };

    #endregion
}
