using System;
using System.Text;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;

using ObjCRuntime;
using Foundation;
using WebKit;

using CoreGraphics;
using AppKit;

using Eto.Forms;
using Eto.Mac.Forms.Controls;
using Eto.Mac;

using Ed;
using Ed.Common;
using Ed.Core;
using Ed.Core.Json2DotnetTypes;

namespace Ed.Eto.XamMac2
{
    public class EdHandler : WKWebViewHandler, Ed.IHandler
    {
        private EdScriptMessageHandler? edScriptMessageHandler;
        private Action<string>? logger;
        // method to clean the cache at startup
        private static void ClearCache()
        {
            NSSet<NSString> dataTypes = new NSSet<NSString>(WKWebsiteDataType.Cookies,
                                        WKWebsiteDataType.DiskCache,
                                        WKWebsiteDataType.IndexedDBDatabases,
                                        WKWebsiteDataType.LocalStorage,
                                        WKWebsiteDataType.MemoryCache,
                                        WKWebsiteDataType.OfflineWebApplicationCache,
                                        WKWebsiteDataType.SessionStorage,
                                        WKWebsiteDataType.WebSQLDatabases);
                                                                                    
            // Fetching and removing are asynchronous; the handler's constructor and page load do
            // not wait for them to finish.
            WKWebsiteDataStore.DefaultDataStore.FetchDataRecordsOfTypes(dataTypes, 
                (NSArray records) =>
                {
                    for (nuint i = 0; i < records.Count; i++)
                    {
                        var record = records.GetItem<WKWebsiteDataRecord>(i);
                        // Each record is removed on its own, with only the data types it reports
                        // holding.
                        WKWebsiteDataStore.DefaultDataStore.RemoveDataOfTypes(record.DataTypes, new WKWebsiteDataRecord[] { record }, 
                            () =>
                            {
                                Console.Write("deleted: " + record.DisplayName);
                            }
                        );
                    }
                    
                }
            );            
        }

        private static List<(string, string)> contentTypes = 
            new List<(string, string)>()
            {
                (".html", "text/html"),
                (".js", "application/javascript"),
                (".css", "text/css")
            };

        /// <summary>
        /// Runs once per process, before the first handler is created, so data left in the default
        /// WebKit store from earlier runs is removed before any page loads.
        /// </summary>
        static EdHandler()
        {
            ClearCache();
        }

        // run JavaScript code in a thread-safe manner, asynchronously. Returns the output of the code, or null if no value returned.
        // an exception will be thrown if the underlying WebView control throws an exception.
        async Task<string?> global::Eto.Forms.WebView.IHandler.ExecuteScriptAsync(string script) 
        {
            // while the startup script is still being collected, scripts are appended to it
            // instead of being executed directly
            if (startupScript != null)
            {
                // Scripts are concatenated into one file, so a ";" is added when missing to keep
                // one script from running into the next; for example "a()" then "b();" become
                // "a();" plus a newline, then "b();".
                startupScript.Append(script);
                if (!script.EndsWith(";"))
                {
                    startupScript.AppendLine(";");
                }
                return default;
            }

            // Unlike the Option-returning overload, exceptions from evaluation propagate to the
            // caller.
            var res = await base.Control.EvaluateJavaScriptAsync(script);

            if (res == null)
            {
                return default;
            }
            return res.ToString();
        }

        // set logger to the Eto style Logger
        public Action<string>? Logger
        {
            set { logger = value; }
        }

        // ExecuteScriptAsync collects scripts into the startup script while it is still
        // being built. Otherwise it evaluates the script, catches exceptions and returns
        // the result as an Option<string>. Exceptions are printed out to the console
        // and passed to the logger.
        async Task<Option<string>> ExecuteScriptAsync(string script) // implements ExecuteScriptFunctionAsync
        {
            // Same buffering as the Eto interface overload; while buffering, the caller gets None
            // and the script only runs once the page loads ed.startup.js.
            if (startupScript != null)
            {
                startupScript.Append(script);
                if (!script.EndsWith(";"))
                {
                    startupScript.AppendLine(";");
                }
                return Option<string>.None;
            }

            var rs = "null";
            try
            {
                var res = await base.Control.EvaluateJavaScriptAsync(script);

                // A missing result and the string form of a JavaScript null both end up as "null",
                // which is reported as None below.
                rs = res?.ToString() ?? "null";
                if (rs == "<null>")
                    rs = "null";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                if (logger != null)
                    logger(ex.Message);
            }

            // A script whose result is the literal string "null" is also reported as None, the
            // same as no value at all. Exceptions are swallowed here, so a failing script also
            // yields None.
            return rs == "null" ? Option<string>.None : Option<string>.Some(rs);
        }

        // ExecuteScriptFunctionAsync is required for use with JsInterop.
        public Func<string, Task<Option<string>>> ExecuteScriptFunctionAsync 
        { 
            // Hands out this method group so JsInterop goes through the same buffering and error
            // handling.
            get { return this.ExecuteScriptAsync; }
        }

        /// <summary>
        /// Non-null from construction, so every script sent before the page has asked for
        /// ed.startup.js is queued rather than evaluated.
        /// </summary>
        private StringBuilder? startupScript = new StringBuilder(); // used through logic at startup, to be wiped out afterwards...future startups no longer use it

        public EdHandler() 
        {
            var configuration = base.Configuration;
            // Enables the WebKit developer extras, such as the inspector context menu entry, for
            // this web view.
            configuration.Preferences.SetValueForKey(NSObject.FromObject(true), new NSString("developerExtrasEnabled"));
            // Every "ed:" URL the page loads, including ed.startup.js, is routed to
            // EdUrlSchemeHandler, which holds this handler to reach the startup buffer.
            configuration.SetUrlSchemeHandler(new EdUrlSchemeHandler(this), "ed");

            // setup 'Ed' script message handler
            edScriptMessageHandler = new ();

            // Each name must match the handler name the page posts to; all of them go to one
            // EdScriptMessageHandler, which dispatches on message.Name. They are registered in the
            // page content world so page scripts can reach them.
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "EvaluateEdCommand");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "GetCompletions");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "GetCompletionsWithSymbolKinds");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ResolveCompletionItem");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "GetCompletionItems");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ResolveCompletionItemCI");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ProvideSignatureHelp");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ProvideHoverInfo");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ContentChanged");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ErrMsgClicked");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ErrMsgCleared");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "ContextMenu");
            configuration.UserContentController.AddScriptMessageHandler(edScriptMessageHandler, WKContentWorld.Page, "BreakpointsChanged");

            // The configuration is assigned back after the scheme and message handlers are added.
            Configuration = configuration; 

            // make the WebView transparent
            base.Control.SetValueForKey(NSNumber.FromBoolean(false), new NSString("drawsBackground"));            
        }
        
        public bool RegisterEdCommands(Action<string> evaluateEdCommand)
        {
            // The result is always true.
            edScriptMessageHandler.SetEvaluateEdCommand(evaluateEdCommand);
            return true;
        }

        public void RegisterGetCompletions(
            Func<string, int, char, Task<List<string>>> getCompletions) // function to register completions
        {
            edScriptMessageHandler.SetGetCompletions(getCompletions);
        }

        public void RegisterProvideCompletions(
            Func<string, int, char, Task<List<string>>> provideCompletions) // function to register completions
        {
            // Shares the setter with RegisterGetCompletions, so whichever of the two is called
            // last provides the "GetCompletions" replies.
            edScriptMessageHandler.SetGetCompletions(provideCompletions);
        }

        public void RegisterProvideCompletions(
            Func<string, int, int, int, char, Task<List<CompletionItem>>> provideCompletions) // function to register completions
        {
            // This overload fills the row and column based "GetCompletionItems" provider, not the
            // offset based one.
            edScriptMessageHandler.SetGetCompletions(provideCompletions);
        }

        public void RegisterProvideCompletionsWithSymbolKinds(
            Func<string, int, char, Task<List<(string, string)>>> provideCompletions) // function to register completions
        {
            edScriptMessageHandler.SetGetCompletionsWithSymbolKinds(provideCompletions);
        }

        public void RegisterResolveCompletionItem(
            Func<string, Task<(string, string)>> resolveCompletionItem
        )
        {
            edScriptMessageHandler.SetResolveCompletionItem(resolveCompletionItem);
        }
        public void RegisterResolveCompletionItem(
            Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem
        )
        {
            edScriptMessageHandler.SetResolveCompletionItem(resolveCompletionItem);
        }
        public void RegisterProvideSignatureHelp( 
            Func<string, int,       // parameters sent by Javascript to EdScriptMessageHandler when requesting signature help
                 Task<(
                        int,        // activeParamter (index), 
                        int,        // activeSignature (index),
                        IList<      // Eto JSON StringListValue marshaling optimization
                            (int,   // function definition index   
                            string, // function label 
                            string, // function description
                            IList<(string, string)> // error message <message, severity>
                            )>        
                      )>> provideSignatureHelp
         )
        {
            edScriptMessageHandler.SetProvideSignatureHelp(provideSignatureHelp);
        }

        public void RegisterProvideHoverInfo(
            Func<string, int, Task<List<string>>> provideHoverInfo
        )
        {
            edScriptMessageHandler.SetProvideHoverInfo(provideHoverInfo);
        }

        public void SubscribeToMonacoModelContentChangedEvent(Action<string> callback)
        {
            // The callback is stored before the page is told to subscribe, so the first change the
            // page sends already finds it. If called before the page loads, the subscribe script
            // is queued in the startup buffer.
            edScriptMessageHandler.SetContentChangedCallback(callback);
            // send punch through event JavaScript invocation
            JsInterop.ExecJsAsync("ed.subscribeToContentChangeEvent();", this.ExecuteScriptAsync);
        }

        public void UnsubscribeToMonacoModelContentChangedEvent()
        {
            // Only the page side is unsubscribed; the stored callback stays set and is used again
            // by a later subscribe.
            JsInterop.ExecJsAsync("ed.unsubscribeToContentChangeEvent();", this.ExecuteScriptAsync);
        }
        public void SubscribeToMonacoModelContentChangedEvent2(Action<string> callback)
        {
        }

        public void UnsubscribeToMonacoModelContentChangedEvent2()
        {
        }

        public void SubscribeToMonacoOnKeyDownEvent(Action<string> callback)
        {
        }

        public void UnsubscribeToMonacoOnKeyDownEvent()
        {
        }

        public void SubscribeToContentChangedWithKeyInputEvent(Action<string> callback)
        {
        }

        public void UnsubscribeToContentChangedWithKeyInputEvent()
        {
        }

        public void SubscribeToCursorPositionWithExtraInfoChangedEvent(Action<string> callback)
        {
        }

        public void UnsubscribeToCursorPositionWithExtraInfoChangedEvent()
        {
        }

        public void SubscribeToErrMsgClickedEvent(Action<string> callback)
        {
            edScriptMessageHandler.SetErrMsgClickedCallback(callback);
        }

        public void UnsubscribeToErrMsgClickedEvent()
        {
        }

        public void SubscribeToErrMsgClearedEvent(Action callback)
        {
            edScriptMessageHandler.SetErrMsgClearedCallback(callback);
        }

        public void UnsubscribeToErrMsgClearedEvent()
        {
        }

        public void SubscribeToMonacoContextMenuEvent(Action<string> callback)
        {
            edScriptMessageHandler.SetContextMenuCallback(callback);
            // send punch through event JavaScript invocation
            JsInterop.ExecJsAsync("ed.subscribeToContextMenuEvent();", this.ExecuteScriptAsync);
        }

        public void UnsubscribeToMonacoContextMenuEvent()
        {
            JsInterop.ExecJsAsync("ed.unsubscribeToContextMenuEvent();", this.ExecuteScriptAsync);
        }

        public void SubscribeToMonacoModelBreakpointsChangedEvent(Action<string> callback)
        {
            edScriptMessageHandler.SetBreakpointsChangedCallback(callback);
        }
        public void ShowDevTools()
        {
            // Sends setInspectable: directly to the native web view, so it can be opened from
            // Safari's developer tools.
            global::Eto.Mac.Messaging.void_objc_msgSend_bool(Control.Handle, selSetInspectable, true);
        }

        static IntPtr selSetInspectable = ObjCRuntime.Selector.GetHandle("setInspectable:");

        internal string GetStartupScript()
        {
            if (this.startupScript == null)
                return string.Empty;

            var res = this.startupScript.ToString();
            // Setting the buffer to null is the switch that ends buffering: both
            // ExecuteScriptAsync overloads test it for null and evaluate directly afterwards. It
            // only happens once, so any later call returns an empty string.
            this.startupScript = null; // at this point we don't need the js any more and always take scripts directly

            return res;
        }
    }

    /// <summary>
    /// Receives every message the page posts to the registered names and, where the page expects
    /// one, answers through replyHandler with a JSON string.
    /// </summary>
    public class EdScriptMessageHandler : NSObject, IWKScriptMessageHandlerWithReply
    {
        // Toplevel application command(s) like Edit->Copy, Run, publish to app, etc.
        private Action<string>? evaluateEdCommand;
        // Used by custom provider to implement acutompletions. Called by Javascript
        private Func<string,            // Contents of codeview window 
                     int,               // Offset currsor position offset in the content
                     char,              // Command key pressed to trigger (i.e. '.' Pressed)
                     Task<List<string>> // list of completions
                     >? getCompletions;
        
        // Used by custom provider to implement acutompletions. Called by Javascript
        private Func<string,                   // Contents of codeview window 
                     int,                      // 0 based line position of cursor
                     int,                      // 0 based col  position of cursor
                     int,                      // len of char trigger
                     char,                     // Command key pressed to trigger (i.e. '.' Pressed)
                     Task<List<CompletionItem>>// list of completions
                     >? getCompletionItems;
        
        private Func<string,                   // Contents of codeview window 
                     int,                      // Offset currsor position offset in the content
                     char,                     // Command key pressed to trigger (i.e. '.' Pressed)
                     Task<List<(string, string)>> // list of completions as type <name, symbolkind>
                     >? getCompletionsWithSymbolKinds;
        // Used to resolve additional meta data (if required) when a particular Completion item is selected by user
        private Func<string,
                     Task<(string, string)>
                     >? resolveCompletionItem; // used to resolve additional info about symbol
                                               // takes tuple <name, type> returns <name, resolved type info>
        private Func<string,      // symbol token to resolve
                    int,          // string offset of completion item click in code view
                    CompletionItem, // completion item selected by user 
                    Task<CompletionItem>
                    >? resolveCompletionItemCI; // used to resolve additional info about symbol
 
        // Used by custom provider to implment signature help (intellisense-like infrastructure). Called by Javascript
        private Func<string,      // Contents of codeview window 
                     int,          // Offset currsor position offset in the content
                     Task<(
                            int,        // activeParamter (index), 
                            int,        // activeSignature (index),
                            IList<(int, // function definition index 
                                    string, // function label 
                                    string, // function description
                                    IList<(string, string)> // error message <message, severity>
                                  )>
                     )>
                     >? provideSignatureHelp;

        // Used by editors to implment hover info (intellisense-like infrastructure). Called by Javascript
        private Func<string,      // Contents of codeview window 
                     int,          // Offset currsor position offset in the content
                     Task<List<string>> // list of completions
                     >? provideHoverInfo;

        // Used by editors to to implement structural highlighting
        private Action<string>? contentChangedCallback;
        // Used by error markers
        private Action<string>? errMsgClickedCallback;

        // Used by error markers
        private Action? errMsgClearedCallback;
        private Action<string>? contextMenuCallback;
        private Action<string>? breakpointsChangedCallback;

        internal void SetEvaluateEdCommand(Action<string> evaluateEdCommand)
        {
            this.evaluateEdCommand = evaluateEdCommand;
        }
        internal void SetGetCompletions(Func<string, int, char, Task<List<string>>> getCompletions)
        {
            this.getCompletions = getCompletions;
        }
        internal void SetGetCompletions(Func<string, int, int, int, char, Task<List<CompletionItem>>> getCompletionItems)
        {
            this.getCompletionItems = getCompletionItems;
        }
        internal void SetGetCompletionsWithSymbolKinds(Func<string, int, char, Task<List<(string, string)>>> getCompletionsWithSymbolKinds)
        {
            this.getCompletionsWithSymbolKinds = getCompletionsWithSymbolKinds;
        }
        
        internal void SetResolveCompletionItem(Func<string, Task<(string, string)>> resolveCompletionItem)
        {
            this.resolveCompletionItem = resolveCompletionItem;
        }
        internal void SetResolveCompletionItem(Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem)
        {
            this.resolveCompletionItemCI = resolveCompletionItem;
        }
        internal void SetProvideSignatureHelp(
            Func<string, int,       // parameters sent by Javascript to EdScriptMessageHandler when requesting signature help
            Task<(
                    int,        // activeParamter (index), 
                    int,        // activeSignature (index),
                    IList<      // Eto JSON StringListValue marshaling optimization
                        (int,   // function definition index   
                        string, // function label 
                        string, // function description
                        IList<(string, string)> // error message <message, severity>
                        )>        
                )>> provideSignatureHelp
        ) {
            this.provideSignatureHelp = provideSignatureHelp;
        }
        internal void SetProvideHoverInfo(Func<string, int, Task<List<string>>> provideHoverInfo)
        {
            this.provideHoverInfo = provideHoverInfo;
        }
        internal void SetContentChangedCallback(Action<string> contentChangedCallback)
        {
            this.contentChangedCallback = contentChangedCallback;
        }

        internal void SetErrMsgClickedCallback(Action<string> errMsgClickedCallback)
        {
            this.errMsgClickedCallback = errMsgClickedCallback;
        }

        internal void SetErrMsgClearedCallback(Action errMsgClearedCallback)
        {
            this.errMsgClearedCallback = errMsgClearedCallback;
        }

        internal void SetContextMenuCallback(Action<string> contextMenuCallback)
        {
            this.contextMenuCallback = contextMenuCallback;
        }
        internal void SetBreakpointsChangedCallback(Action<string> breakpointsChangedCallback)
        {
            this.breakpointsChangedCallback = breakpointsChangedCallback;
        }

        // HACK - is suspect there is a better way to deal with the paramterization.
        // perhaps generics would even work with a factory method?
        public async void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message, Action<NSObject, NSString> replyHandler)
        {
            // jsInterop expects a certain field name to be sent from JavaScript
            // unfortunately WKScriptMessageHandlerWithReply -> DidReceiveScriptMessage has a fixed signature
            // so these parameters (or payload of the hosted Javascript ed object) 
            // are not passed along directly.
            if (message.Name == "GetCompletions") 
            {
                // Without a provider this request replies with an empty string so the page's
                // request still completes; the other requests below do not reply in that case.
                if (this.getCompletions == null)
                {
                    replyHandler(new NSString(), null);
                    return;
                }
                // The body is a JSON text carrying the code, cursor offset and trigger key.
                var (code, pos, cmdKey) = JsInterop.DestructureCompletionRequest(message.Body.ToString());
                var ss = JsInterop.StringListToJson(await this.getCompletions(code, pos, cmdKey));
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "GetCompletionItems") 
            {
                if (this.getCompletionItems == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'GetCompletionItems is null'");
                }
                var (code, row, col, lenTrigger, cmdKey) = JsInterop.DestructureCompletionRequest2(message.Body.ToString());
                var items = await this.getCompletionItems(code, row, col, lenTrigger, cmdKey);

                var ss = JsInterop.SerializeToJson(items);
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "GetCompletionsWithSymbolKinds") 
            {
                if (this.getCompletionsWithSymbolKinds == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'getCompletionsWithSymbolKinds is null'");
                }
                var (code, pos, cmdKey) = JsInterop.DestructureCompletionRequest(message.Body.ToString());
                var ss = JsInterop.CompletionWithSymbolKindToJson(await this.getCompletionsWithSymbolKinds(code, pos, cmdKey));
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "ResolveCompletionItem") 
            {
                if (this.resolveCompletionItem == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'resolveCompletionItem is null'");
                }
                var symbol =JsInterop.DestructureResolveCompletionItemRequest(message.Body.ToString());
                var ss = JsInterop.CompletionItemResolvedDataToJson(await this.resolveCompletionItem(symbol));
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "ResolveCompletionItemCI") 
            {
                if (this.resolveCompletionItemCI == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'resolveCompletionItemCI is null'");
                }
                var (symbol, pos, citem) = JsInterop.DestructureResolveCompletionItemRequest2(message.Body.ToString());
                var ss = JsInterop.SerializeToJson(await this.resolveCompletionItemCI(symbol, pos, citem));
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "ProvideSignatureHelp") 
            {
                if (this.provideSignatureHelp == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'provideSignatureHelp is null'");
                }


                var (code, pos) = JsInterop.DestructureSignatureHelpRequest(message.Body.ToString());
                // The tuple from the provider is copied into SignatureHelp so System.Text.Json can
                // produce the reply. A null signatures list stays null in the JSON.
                var (activeParameter, activeSignature, signatures) = await this.provideSignatureHelp(code, pos);
                
                // premature optimization? can use Eto.JSON marshaling for known return types. otherwise
                // incur serialization deserialization overhead. currently there is only one type this
                // feature is tailored too. (signature)-> activeParameter[], activeSigature, signatures... 
                var quickResult2 = new SignatureHelp()
                {
                    activeParameter = activeParameter,
                    activeSignature = activeSignature,
                    signatures = signatures?.Select((s) => new SignatureInformation()
                    {
                        activeParameter = s.Item1,
                        label = s.Item2,
                        description = s.Item3,
                        parameters = s.Item4.Select((p) => new ParameterInformation()
                        {
                            documentation = p.Item1,
                            label = p.Item2
                        }).ToList()
                    }).ToList(),
                };

                var json = System.Text.Json.JsonSerializer.Serialize(quickResult2);

                replyHandler(new NSString(json), null);
            }
            else if (message.Name == "ProvideHoverInfo") 
            {
                if (this.provideHoverInfo == null) 
                {
                    // can't do anything with this.
                    throw new Exception("'provideHoverInfo is null'");
                }
                var (code, pos) = JsInterop.DestructureHoverInfoRequest(message.Body.ToString());
                var ss = JsInterop.HoverInfoToJson(await this.provideHoverInfo(code, pos));
                replyHandler(new NSString(ss), null);
            }
            else if (message.Name == "EvaluateEdCommand") 
            {
                // Commands get no reply; the page must not wait for one.
                if (this.evaluateEdCommand == null) 
                {
                    // can't do anything with this.
                    throw new Exception("evaluateEdCommand is null");
                }
                var code = message.Body.ToString();
                this.evaluateEdCommand(code);
            }
            else if (message.Name == "ContentChanged") 
            {                
                if (this.contentChangedCallback == null) 
                {
                    // can't do anything with this.
                    throw new Exception("contentChangedCallback is null");
                }
                // The reply carries no value; it only tells the page the change was handled.
                contentChangedCallback(message.Body.ToString());
                replyHandler(null, null);
            }
            else if (message.Name == "ErrMsgClicked") 
            {
                // Error marker clicks and clears are ignored when no callback is registered, and
                // then no reply is sent either.
                if (this.errMsgClickedCallback != null) 
                {
                    errMsgClickedCallback(message.Body.ToString());
                    replyHandler(null, null);
                }
            }
            else if (message.Name == "ErrMsgCleared") 
            {
                if (this.errMsgClearedCallback != null) 
                {
                    errMsgClearedCallback();
                    replyHandler(null, null);
                }
            }
            else if (message.Name == "ContextMenu") 
            {
                if (this.contextMenuCallback == null) 
                {
                    // can't do anything with this.
                    throw new Exception("contextMenuCallback is null");
                }
                contextMenuCallback(message.Body.ToString());
                replyHandler(null, null);
            }
            else if (message.Name == "BreakpointsChanged") 
            {
                if (this.breakpointsChangedCallback == null) 
                {
                    // can't do anything with this.
                    throw new Exception("breakpointsChangedCallback is null");
                }
                breakpointsChangedCallback(message.Body.ToString());
                replyHandler(null, null);
            }
        }
    }

    /// <summary>
    /// Serves the bundled web files for the "ed" scheme, and ed.startup.js from the handler's
    /// startup buffer.
    /// </summary>
    public class EdUrlSchemeHandler : NSObject, IWKUrlSchemeHandler
    {
        private EdHandler _handler;
        public EdUrlSchemeHandler(EdHandler handler)
        {
            _handler = handler;
        }

        public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
        {
            string edSchemeUrl = urlSchemeTask.Request.Url.ToString();

            var url = new NSUrl(edSchemeUrl.Replace("ed:///", "http://"));
            var filetype   = System.IO.Path.GetExtension(edSchemeUrl.ToString());
            // An extension not in the table yields a default tuple whose Item2 is null, so the
            // MIME type falls back to an empty string rather than throwing; ".map" files are
            // served as JSON.
            var mime_type = contentTypes.FirstOrDefault((t) => t.Item1 == filetype).Item2 ?? "";
            
            NSData data;

            // Requesting ed.startup.js drains the startup buffer through GetStartupScript, so the
            // page gets every script queued before it loaded, and from then on ExecuteScriptAsync
            // evaluates scripts directly. A second request for this file gets an empty body.
            if (edSchemeUrl.EndsWith("/ed.startup.js")) 
            {
                // the startup script collected by the handler is served as ed.startup.js
                data = NSData.FromString(_handler.GetStartupScript());
            }
            else 
            {
                // all other ed:/// urls are resolved to their web content at runtime
                var content = JsInterop.WebContentAsString(edSchemeUrl);

                // When no web content exists for the URL, the task fails, so the load does not hang.
                if (content == null) 
                {
                    urlSchemeTask.DidFailWithError(new NSError(NSError.NSUrlErrorDomain, (int)NSUrlError.FileDoesNotExist));
                    return;
                }

                data = NSData.FromString(content);
            }
            
            // The content length is taken from the encoded NSData, not from the string, so it
            // counts bytes; multi-byte characters make it larger than the character count.
            NSUrlResponse response = new NSUrlResponse(url, mime_type, (nint) (int) data.Length, null);
            
            // WebKit expects response, then data, then finish, in this order.
            urlSchemeTask.DidReceiveResponse(response);
            urlSchemeTask.DidReceiveData(data);
            
            urlSchemeTask.DidFinish();
        }

        public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
        {
        }

        private static List<(string, string)> contentTypes = new List<(string, string)>()
            {
                (".html", "text/html"),
                (".js", "application/javascript"),
                (".css", "text/css"),
                (".map", "application/json")
            };
    }
}
