// Stand-in for the Ed (Monaco) editor control's message host (Ed.Core): the providers and callbacks a
// platform handler registers, and the messages the control's page posts to them. Registrations are
// kept. Messages without data reach their callbacks; the format of the page's request and context-menu
// messages (and of the answers it expects) is the page's, which is not in the repository, so those
// throw NotSupportedException.
using System;
using System.Threading.Tasks;

namespace Ed.Core
{
  public class EdProxyHost
  {
    CompletionsLegacyProvider m_completionsLegacy;
    CompletionsProvider m_completions;
    SignatureLegacyProvider m_signatureLegacy;
    SignatureProvider m_signature;
    HoverInfoProvider m_hover;
    Action<ContentChangedArgs> m_contentChanged;
    Action<ContextMenuArgs> m_contextMenu;
    Action<BreakpointsChangedArgs> m_breakpointsChanged;
    Action m_errorMessageClicked;
    Action m_errorMessageCleared;

    public void RegisterCompletionsLegacyProvider(CompletionsLegacyProvider provider) => m_completionsLegacy = provider;
    public void RegisterCompletionsProvider(CompletionsProvider provider) => m_completions = provider;
    public void RegisterSignatureLegacyProvider(SignatureLegacyProvider provider) => m_signatureLegacy = provider;
    public void RegisterSignatureProvider(SignatureProvider provider) => m_signature = provider;
    public void RegisterHoverInfoProvider(HoverInfoProvider provider) => m_hover = provider;
    public void RegisterContentChangedCallback(Action<ContentChangedArgs> callback) => m_contentChanged = callback;
    public void RegisterContextMenuCallback(Action<ContextMenuArgs> callback) => m_contextMenu = callback;
    public void RegisterBreakpointsChangedCallback(Action<BreakpointsChangedArgs> callback) => m_breakpointsChanged = callback;
    public void RegisterErrorMessageClickedCallback(Action callback) => m_errorMessageClicked = callback;
    public void RegisterErrorMessageClearedCallback(Action callback) => m_errorMessageCleared = callback;

    public Task<string> GetCompletionsLegacy(string message) => throw PageFormat();
    public Task<string> GetCompletions(string message) => throw PageFormat();
    public Task<string> GetSignatureLegacy(string message) => throw PageFormat();
    public Task<string> GetSignature(string message) => throw PageFormat();
    public Task<string> GetHover(string message) => throw PageFormat();
    public void ContextMenu(string message) => throw PageFormat();

    public void ContentChanged(string message) => m_contentChanged?.Invoke(new ContentChangedArgs());
    public void BreakpointsChanged(string message) => m_breakpointsChanged?.Invoke(new BreakpointsChangedArgs());
    public void ErrorMessageClicked() => m_errorMessageClicked?.Invoke();
    public void ErrorMessageCleared() => m_errorMessageCleared?.Invoke();

    static NotSupportedException PageFormat() => new NotSupportedException("The Ed control's page (and its message format) is not in the repository.");
  }
}
