/*
 * Wires the editor page's script messages to an EdHost. PrepareConfigs is called from the base
 * constructor and registers m_host under each of the ten message names. The Register methods store
 * providers and callbacks on m_host.Handler, which EdHost calls when those messages arrive.
 */
using System;

using Eto.Forms;
using Eto.Mac.Forms.Controls;

using WebKit;

using Foundation;
using AppKit;
using Eto.Mac;

using Ed.Core;

namespace Ed.Eto.macOS;

public class EdHandler : EdCommonHandler, Ed.IHandler
{
    #region Public Methods

    public EdHandler () : base() {
    }

    /// <summary>
    /// Each Register method forwards unchanged to the EdProxyHost owned by m_host; the two error
    /// callbacks map to the registrations named ErrorMessageClicked and ErrorMessageCleared.
    /// </summary>
    public void RegisterCompletionsLegacyProvider (CompletionsLegacyProvider provider) => m_host.Handler.RegisterCompletionsLegacyProvider(provider);

    public void RegisterCompletionsProvider (CompletionsProvider provider) => m_host.Handler.RegisterCompletionsProvider(provider);

    public void RegisterSignatureLegacyProvider (SignatureLegacyProvider provider) => m_host.Handler.RegisterSignatureLegacyProvider(provider);

    public void RegisterSignatureProvider (SignatureProvider provider) => m_host.Handler.RegisterSignatureProvider(provider);

    public void RegisterHoverInfoProvider (HoverInfoProvider provider) => m_host.Handler.RegisterHoverInfoProvider(provider);

    public void RegisterContentChangedCallback (Action<ContentChangedArgs> callback) => m_host.Handler.RegisterContentChangedCallback(callback);

    public void RegisterContextMenuCallback (Action<ContextMenuArgs> callback) => m_host.Handler.RegisterContextMenuCallback(callback);

    public void RegisterBreakpointsChangedCallback (Action<BreakpointsChangedArgs> callback) => m_host.Handler.RegisterBreakpointsChangedCallback(callback);

    public void RegisterErrorClickedCallback (Action callback) => m_host.Handler.RegisterErrorMessageClickedCallback(callback);

    public void RegisterErrorClearedCallback (Action callback) => m_host.Handler.RegisterErrorMessageClearedCallback(callback);

    #endregion

    #region Protected Properties

    /// <summary>
    /// Created by a field initializer, so it exists before the base constructor calls
    /// PrepareConfigs.
    /// </summary>
    protected readonly EdHost m_host = new();

    #endregion

    #region Protected Methods

    protected override void PrepareConfigs(WKWebViewConfiguration configs)
    {
        // Keeps any setup from the base class before the message handlers are added.
        base.PrepareConfigs(configs);
        // Registering in WKContentWorld.Page makes each name visible to the page's own scripts as
        // window.webkit.messageHandlers.<name>. Because EdHost is a reply handler, postMessage
        // there returns a promise that EdHost's responder settles. These names must match the
        // cases in EdHost.DidReceiveScriptMessage.
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.GetCompletionsLegacyKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.GetCompletionsKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.GetSignatureLegacyKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.GetSignatureKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.GetHoverKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.ContentChangedKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.ContextMenuKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.BreakpointsChangedKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.ErrorMessageClickedKey);
        configs.UserContentController.AddScriptMessageHandler(m_host, WKContentWorld.Page, EdHost.ErrorMessageClearedKey);
    }

    #endregion
}
