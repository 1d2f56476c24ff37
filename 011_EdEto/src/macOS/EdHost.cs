/*
 * Answers messages that the editor page posts through WebKit's reply-capable script message
 * handler. DidReceiveScriptMessage picks a method by message name, and each method passes the
 * message body as text to the EdProxyHost in Handler and then calls the responder. Five names are
 * queries whose awaited string result goes back to the page. The other five are notifications
 * answered with an empty string. An exception becomes an error reply with a null result.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using WebKit;
using Ed.Core;

namespace Ed.Eto.macOS;

public class EdHost : NSObject, IWKScriptMessageHandlerWithReply
{
    /// <summary>
    /// The page's scripts post under these names, and EdHandler registers the same constants, so a
    /// renamed constant also needs the matching name in the page script.
    /// </summary>
    public const string GetCompletionsLegacyKey = "GetCompletionsLegacy";
    public const string GetCompletionsKey = "GetCompletions";
    public const string GetSignatureLegacyKey = "GetSignatureLegacy";
    public const string GetSignatureKey = "GetSignature";
    public const string GetHoverKey = "GetHover";
    public const string ContentChangedKey = "ContentChanged";
    public const string ContextMenuKey = "ContextMenu";
    public const string BreakpointsChangedKey = "BreakpointsChanged";
    public const string ErrorMessageClickedKey = "ErrorMessageClicked";
    public const string ErrorMessageClearedKey = "ErrorMessageCleared";

    /// <summary>
    /// Holds the providers and callbacks registered through EdHandler; every message method
    /// delegates to it.
    /// </summary>
    public EdProxyHost Handler { get; } = new();

    public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        // A name without a case gets no reply. The query methods return a Task that is not awaited
        // here, so this method returns at their first await and the reply is sent later, when the
        // lookup completes.
        switch (message.Name)
        {
            case GetCompletionsLegacyKey:
                GetCompletionsLegacy(message, responder);
                break;
            case GetCompletionsKey:
                GetCompletions(message, responder);
                break;
            case GetSignatureLegacyKey:
                GetSignatureLegacy(message, responder);
                break;
            case GetSignatureKey:
                GetSignature(message, responder);
                break;
            case GetHoverKey:
                GetHover(message, responder);
                break;
            case ContentChangedKey:
                ContentChanged(message, responder);
                break;
            case ContextMenuKey:
                ContextMenu(message, responder);
                break;
            case BreakpointsChangedKey:
                BreakpointsChanged(message, responder);
                break;
            case ErrorMessageClickedKey:
                ErrorMessageClicked(message, responder);
                break;
            case ErrorMessageClearedKey:
                ErrorMessageCleared(message, responder);
                break;
        }
    }

    protected async Task GetCompletionsLegacy(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            // message.Body.ToString() gives the text of the posted value. A null provider result
            // is sent as an empty string. The NSString is disposed when the method ends, after
            // responder has been called.
            using var rs = new NSString(await Handler.GetCompletionsLegacy(message.Body.ToString()) ?? string.Empty);
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected async Task GetCompletions(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            using var rs = new NSString(await Handler.GetCompletions(message.Body.ToString()) ?? string.Empty);
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    /// <summary>
    /// Signature and hover queries follow the same shape as the completion queries: await, map null
    /// to empty, then reply.
    /// </summary>
    protected async Task GetSignatureLegacy(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            using var rs = new NSString(await Handler.GetSignatureLegacy(message.Body.ToString()) ?? string.Empty);
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected async Task GetSignature(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            using var rs = new NSString(await Handler.GetSignature(message.Body.ToString()) ?? string.Empty);
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected async Task GetHover(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            using var rs = new NSString(await Handler.GetHover(message.Body.ToString()) ?? string.Empty);
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    /// <summary>
    /// Notification handlers run the callback synchronously and reply with an empty NSString, so
    /// the page's promise resolves.
    /// </summary>
    protected void ContentChanged(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            Handler.ContentChanged(message.Body.ToString());
            using var rs = new NSString();
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected void ContextMenu(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            Handler.ContextMenu(message.Body.ToString());
            using var rs = new NSString();
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected void BreakpointsChanged(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            Handler.BreakpointsChanged(message.Body.ToString());
            using var rs = new NSString();
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected void ErrorMessageClicked(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            // The body is not read, because the message itself is the whole event.
            Handler.ErrorMessageClicked();
            using var rs = new NSString();
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    protected void ErrorMessageCleared(WKScriptMessage message, Action<NSObject?, NSString?> responder)
    {
        try
        {
            Handler.ErrorMessageCleared();
            using var rs = new NSString();
            responder(rs, null);
        }
        catch (Exception ex)
        {
            ReplyWithError(message, responder, ex);
        }
    }

    /// <summary>
    /// Replies with a null result and the fixed text "Error getting completions" for every message
    /// kind, so the page sees the same error whichever call failed.
    /// </summary>
    protected static void ReplyWithError(WKScriptMessage message, Action<NSObject?, NSString?> responder, Exception ex)
    {
        using var error = new NSString("Error getting completions");
        responder(null, error);
    }
}
