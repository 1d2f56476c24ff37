/*
 * Hosts the editor page in a WKWebView for Eto on macOS. Type setup clears stored website data.
 * Each instance then turns on developer extras, serves the custom "ed" URL scheme through a
 * UrlHandler that shares its m_startup, lets subclasses extend the configuration, and raises
 * OnReady. A script passed to ExecuteScriptAsync may be held by m_startup instead of run, and the
 * page later loads held scripts through ed.startup.js.
 */
using System;
using System.Threading.Tasks;

using Eto.Forms;
using Eto.Mac.Forms.Controls;

using WebKit;

using Foundation;
using AppKit;
using Eto.Mac;

using Ed.Core;

namespace Ed.Eto.macOS;

public abstract class EdCommonHandler : WKWebViewHandler, global::Eto.Forms.WebView.IHandler
{
    #region Public Properties

    public bool IsReady { get; protected set; }=true;

    #endregion

    #region Protected Properties

    protected readonly EdStartup m_startup = new();

    #endregion

    #region Public Interface

    /// <summary>
    /// Runs once for the type: caches the setInspectable: selector, then asks the default data
    /// store for records of the listed types and removes each record inside the async callback; any
    /// exception thrown while starting this is swallowed.
    /// </summary>
    static EdCommonHandler () {
        s_selSetInspectable = ObjCRuntime.Selector.GetHandle("setInspectable:");
        try {
            var types = new NSSet<NSString>(
                WKWebsiteDataType.Cookies,
                WKWebsiteDataType.DiskCache,
                WKWebsiteDataType.IndexedDBDatabases,
                WKWebsiteDataType.LocalStorage,
                WKWebsiteDataType.MemoryCache,
                WKWebsiteDataType.OfflineWebApplicationCache,
                WKWebsiteDataType.SessionStorage,
                WKWebsiteDataType.WebSQLDatabases);
            WKWebsiteDataStore.DefaultDataStore.FetchDataRecordsOfTypes(types, records => {
                for (nuint i = 0; i < records.Count; i++) {
                    var record = records.GetItem<WKWebsiteDataRecord>(i);
                    WKWebsiteDataStore.DefaultDataStore.RemoveDataOfTypes(record.DataTypes, new[] { record }, () => { });
                }
            });
        } catch (Exception) { }
    }

    public EdCommonHandler () {
        var configs=Configuration;
        ((NSObject)configs.Preferences).SetValueForKey (NSObject.FromObject(true), new NSString("developerExtrasEnabled"));
        configs.SetUrlSchemeHandler(new UrlHandler(m_startup), "ed");
        // PrepareConfigs is virtual, and EdHandler's m_host is already set when it runs here,
        // because derived field initializers run before this base constructor body.
        PrepareConfigs(configs);
        Configuration=configs;
        Control.SetValueForKey (NSNumber.FromBoolean(false), new NSString("drawsBackground"));
        OnHandlerReady();
    }

    async Task<string> global::Eto.Forms.WebView.IHandler.ExecuteScriptAsync (string script) { 
        // A script that m_startup takes is not evaluated, and the caller gets an empty string.
        if (m_startup.TryBufferScript(script))
            return string.Empty;

        string? rs = null;
        try {
            rs=(await Control.EvaluateJavaScriptAsync(script))?.ToString();
            // The text "<null>" counts as no result, so the caller gets an empty string, as it
            // also does when evaluation throws or returns nothing.
            if (rs=="<null>")
                rs=null;
        } catch (Exception) { }
        return string.IsNullOrEmpty(rs) ? string.Empty : rs!;
    }

    public void ShowDevTools () {
        Messaging.void_objc_msgSend_bool(Control.Handle, s_selSetInspectable, true);
    }

    public event OnReadyHandler? OnReady;

    #endregion

    #region Protected Methods

    protected virtual void PrepareConfigs(WKWebViewConfiguration configs)
    {
    }

    protected void OnHandlerReady () => OnReady?.Invoke();

    #endregion

    #region Private Properties

    protected static readonly nint s_selSetInspectable;

    #endregion
}
