/*
 * Keeps one editor context per code item in the list, plus an optional preview context, and pushes
 * editor options, theme, search criteria and diagnostics to all of them. Options come from an
 * options aspect assigned through Options. Its change events and its collection of per-language
 * options fan out to OnEditorOptionsChanged and OnEditorThemeChanged, each call taking a token
 * from m_optionsTokens and checking it between items. Add and insert overrides send codes with a
 * custom editor kind to an external editor; other codes go to the base list, and each added item
 * is then prepared by PrepareEditContext. The nested CodeItemEx builds its editor in its
 * constructor, forwards editor events to the owning model, syncs project inputs, libraries and
 * text references, and re-runs diagnostics after text or input changes, raising the model's
 * IsDiagnosing around each run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// The constraints require TItem to be both a CodeItemEx of this same generic instantiation and
    /// a TItemOut. The explicit interface members below rely on this to cast between ICodeItemEx
    /// and TItem.
    /// </summary>
    public abstract class CodesAspectEx<TItem, TItemOut, TCodesList> : CodesAspect<TItem, TItemOut, TCodesList>, ICodesAspectEx
        where TItem : CodesAspectEx<TItem, TItemOut, TCodesList>.CodeItemEx, TItemOut
        where TItemOut : ICodeItemEx
        where TCodesList : ICodesListEx
    {
        /// <summary>
        /// May be null, for example after Dispose. GetEditorOptions and GetEditorTheme then fall
        /// back to EditorOptions.Empty and EditorTheme.Empty.
        /// </summary>
        protected IOptionsAspect
            m_options;
        /// <summary>
        /// Editor context for the preview code. OnPreviewChanged replaces it on each preview
        /// change, and it is null whenever no preview context exists.
        /// </summary>
        protected IPreviewItem
            m_previewCtx;
        /// <summary>
        /// Backing flags for IsShowingPreview, IsDiagnosing and PrefixContextId.
        /// </summary>
        protected bool
            m_showingPreview,
            m_diagnosing,
            m_prefixContextId;

        protected abstract bool CanCreatePreviewContext(ICode code);
        protected abstract IPreviewItem CreatePreviewContext(ICode code);
        protected abstract string GetItemOpenErrorMessage(TItem item, EditorContextOpenCodeArgs e);

        public IOptionsAspect Options
        {
            get => m_options;
            set
            {
                // Assigning the same instance again is a no-op, so the handlers are not attached
                // twice.
                if (ReferenceEquals(m_options, value))
                    return;
                // The old aspect is unsubscribed before the new one is subscribed, so only the
                // current aspect can trigger refreshes. Only editor options are pushed here, not
                // the theme.
                EndOptions(m_options);
                m_options = value;
                BeginOptions(m_options);
                OnPropertyChanged();
                OnEditorOptionsChanged(m_optionsTokens.NextToken());
            }
        }
        public SearchCriteria SearchCriteria
        {
            get => m_searchCriteria;
            set
            {
                if (m_searchCriteria != value)
                {
                    // A null value is stored as SearchCriteria.None, so the field never holds
                    // null.
                    m_searchCriteria = value ?? SearchCriteria.None;
                    OnPropertyChanged();
                    OnSearchCriteriaChanged(m_findTokens.NextToken());
                }
            }
        }
        public bool IsActiveCodeOnly
        {
            get => m_isActiveCodeOnly;
            set
            {
                // This setter only records the flag. It takes effect on the next
                // OnSearchCriteriaChanged run and does not re-run the search itself.
                if (m_isActiveCodeOnly == value)
                    return;
                m_isActiveCodeOnly = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A single flag shared by every item's diagnostic run. It is a plain flag rather than a
        /// counter, so whichever run finishes first sets it back to false.
        /// </summary>
        public bool IsDiagnosing
        {
            get => m_diagnosing;
            set
            {
                if (m_diagnosing == value)
                    return;
                m_diagnosing = value;
                OnPropertyChanged();
                OnIsDiagnosingChanged();
            }
        }
        /// <summary>
        /// Read by CodeItemEx.TryGetBreakError to put the run's context name in front of execution
        /// error messages.
        /// </summary>
        public bool PrefixContextId
        {
            get => m_prefixContextId;
            set
            {
                if (m_prefixContextId == value)
                    return;
                m_prefixContextId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised with the item whose editor reported an error click or an error clear, through
        /// OnItemErrorClicked and OnItemErrorCleared.
        /// </summary>
        public event CodeItemHandler<ICodeItemEx> ErrorClicked;
        public event CodeItemHandler<ICodeItemEx> ErrorCleared;

        /// <summary>
        /// Token source shared by the Options setter, the options Changed handler and the options
        /// collection handler.
        /// </summary>
        protected readonly AutoTokenSource
            m_optionsTokens = new AutoTokenSource();
        /// <summary>
        /// Token source used only by the SearchCriteria setter.
        /// </summary>
        protected readonly AutoTokenSource
            m_findTokens = new AutoTokenSource();
        protected SearchCriteria
            m_searchCriteria = SearchCriteria.None;
        /// <summary>
        /// Defaults to true, so search results show only in the current item's editor until this is
        /// turned off.
        /// </summary>
        protected bool
            m_isActiveCodeOnly = true;

        protected CodesAspectEx(LaunchConfigs configs) : base(configs)
        { }

        IEnumerable<ICodeItem> IListAspect<ICodeItem>.CastEnumerable() => CastEnumerable();

        #region Implementation of ICodesAspectEx

        /// <summary>
        /// The explicit members below turn interface types into TItem. An argument of any other
        /// item type throws ArgumentTypeException instead of returning false or -1.
        /// </summary>
        ICodesListEx ICodesAspectEx.CodesList => (ICodesListEx)CodesList;
        ICodeItemEx ICodesAspectEx.Current
        {
            get => (ICodeItemEx)Current;
            set
            {
                if (value is TItem item)
                    Current = item;
                else
                    throw new ArgumentTypeException(nameof(Current), typeof(TItem));
            }
        }

        int ICodesAspectEx.IndexOf(ICodeItemEx item) => item is TItem next ? IndexOf(next) : throw new ArgumentTypeException(nameof(item), typeof(TItem));
        ICodeItemEx ICodesAspectEx.Find(Guid codeId) => (ICodeItemEx)Find(codeId);
        ICodeItemEx ICodesAspectEx.Find(ICode code) => (ICodeItemEx)Find(code);
        ICodeItemEx ICodesAspectEx.Find(CodeReference reference) => (ICodeItemEx)Find(reference);
        ICodeItemEx ICodesAspectEx.Find(ExecFrame frame) => (ICodeItemEx)Find(frame);
        ICodeItemEx ICodesAspectEx.Find(Diagnostic diagnostic) => (ICodeItemEx)Find(diagnostic);
        bool ICodesAspectEx.IsCurrent(ICodeItemEx item) => item is TItem next ? IsCurrent(next) : throw new ArgumentTypeException(nameof(item), typeof(TItem));
        /// <summary>
        /// Copies the TItem out as ICodeItemEx. On failure the out value stays null.
        /// </summary>
        bool ICodesAspectEx.TryGetCurrent(out ICodeItemEx item)
        {
            item = null;
            if (!TryGetCurrent(out TItem next))
                return false;
            item = next;
            return true;
        }

        bool ICodesAspectEx.TryFind(ICode code, out ICodeItemEx match)
        {
            match = null;
            if (!TryFind(code, out TItem next))
                return false;
            match = next;
            return true;
        }
        bool ICodesAspectEx.TryFind(Guid id, out ICodeItemEx match)
        {
            match = null;
            if (!TryFind(id, out TItem next))
                return false;
            match = next;
            return true;
        }
        bool ICodesAspectEx.TryFind(CodeReference reference, out ICodeItemEx match)
        {
            match = null;
            if (!TryFind(reference, out TItem next))
                return false;
            match = next;
            return true;
        }

        #endregion

        /// <summary>
        /// Works on an array snapshot so that items added or removed while a Diagnose call is
        /// awaited do not disturb the loop. Items are diagnosed one after another, not in parallel.
        /// </summary>
        public async Task DiagnoseAll()
        {
            IsDiagnosing = true;
            foreach (var item in m_items.ToArray())
                await item.Editor.Diagnose();
            IsDiagnosing = false;
        }

        /// <summary>
        /// The lookup is keyed on the code's LanguageSpec, so codes in the same language share the
        /// same options and theme.
        /// </summary>
        public virtual EditorOptions GetEditorOptions(ICode code)
            => m_options?.GetEditorOptions(code.LanguageSpec) ?? EditorOptions.Empty;
        public virtual EditorTheme GetEditorTheme(ICode code)
            => m_options?.GetEditorTheme(code.LanguageSpec) ?? EditorTheme.Empty;

        public bool TryFindEditor(Guid id, out ICodeEditContext context)
        {
            context = null;
            // An empty id never matches, even if some code carries Guid.Empty.
            if (id == Guid.Empty)
                return false;
            // When several items share the id, the first item in list order wins.
            var item = m_items.FirstOrDefault(i => i.Code.Id == id);
            if (item is not null)
            {
                context = item.Editor;
                return true;
            }
            return false;
        }
        public bool TryFindEditor(CodeReference reference, out ICodeEditContext context)
        {
            context = null;
            if (reference is null)
                return false;
            // Matching is decided by reference.References on each code's Uri, again taking the
            // first match.
            var item = m_items.FirstOrDefault(i => reference.References(i.Code.Uri));
            if (item is not null)
            {
                context = item.Editor;
                return true;
            }
            return false;
        }
        public bool TryFindPreviewEditor(out IPreviewItem context)
        {
            context = m_previewCtx;
            return context is not null;
        }

        /// <summary>
        /// An editor that does not support preview always counts as editing. One that does support
        /// preview counts only while its IsEditing is true. A code with no open editor returns
        /// false.
        /// </summary>
        public bool IsEditing(Code code)
        {
            if (TryFindEditor(code.Id, out var ctx))
                return ctx is not IEditContextPreview prev || prev.IsEditing;
            return false;
        }
        public bool IsShowingPreview
        {
            get => m_showingPreview;
            // Set only by TrySwitchToEditor and TrySwitchToPreview, so it follows the last switch
            // and not later changes made directly on the editor.
            protected set
            {
                if (m_showingPreview == value)
                    return;
                m_showingPreview = value;
                OnPropertyChanged();
            }
        }
        public bool TrySwitchToEditor()
        {
            // Works only when the current item's editor supports preview. Otherwise it returns
            // false and IsShowingPreview stays unchanged.
            if (Current is TItem ci && ci.Editor is IEditContextPreview prev)
            {
                prev.Edit();
                IsShowingPreview = false;
                return true;
            }
            return false;
        }
        public bool TrySwitchToPreview()
        {
            if (Current is TItem ci && ci.Editor is IEditContextPreview prev)
            {
                prev.Preview();
                IsShowingPreview = true;
                return true;
            }
            return false;
        }

        #region CodesAspect<TItem,TItemOut,TCodesList>

        protected override bool AddCodeAfterCurrent(Code code, AddOptions options, out TItem added)
        {
            // A code with a custom editor kind is opened outside this list. The method returns
            // false with a default item, so callers see that nothing was added.
            if (TryEditExternally(code))
            {
                added = default;
                return false;
            }
            return base.AddCodeAfterCurrent(code, options, out added);
        }
        protected override bool AddItemAfterCurrent(TItem item, out TItem added)
        {
            // The editor context is prepared only after the base list has accepted the item. The
            // same rule holds for AddItem and InsertItem below.
            if (base.AddItemAfterCurrent(item, out added))
            {
                PrepareEditContext(item);
                return true;
            }
            return false;
        }

        protected override bool AddCode(Code code, AddOptions options, out TItem added)
        {
            if (TryEditExternally(code))
            {
                added = default;
                return false;
            }
            return base.AddCode(code, options, out added);
        }
        protected override bool AddItem(TItem item, out TItem added)
        {
            if (base.AddItem(item, out added))
            {
                PrepareEditContext(item);
                return true;
            }
            return false;
        }

        protected override bool InsertCode(int index, Code code, AddOptions options, out TItem added)
        {
            if (TryEditExternally(code))
            {
                added = default;
                return false;
            }
            return base.InsertCode(index, code, options, out added);
        }
        protected override bool InsertItem(int index, TItem item, out TItem added)
        {
            if (base.InsertItem(index, item, out added))
            {
                PrepareEditContext(item);
                return true;
            }
            return false;
        }

        protected override void OnCurrentChanged()
        {
            base.OnCurrentChanged();
            // Re-applies the stored search criteria to the editor of the newly current item. With
            // no current item the cast yields null and FindCriteria returns at once.
            FindCriteria(((TItem)Current)?.Editor);
        }
        protected override Task OnPreviewChanged()
        {
            // The old preview context is cleared and the field set to null before
            // DropPreviewContext runs, so the hook sees a state with no preview. The new context
            // is created only after that.
            if (HasPreview && CanCreatePreviewContext(m_preview))
            {
                if (m_previewCtx is IPreviewItem oldCtx)
                {
                    oldCtx.Clear();
                    m_previewCtx = null;
                    DropPreviewContext(oldCtx);
                }
                var preview = m_preview;
                m_previewCtx = CreatePreviewContext(preview);
                PreparePreviewContext(preview, m_previewCtx);
            }
            else if (m_previewCtx is IPreviewItem previewCtx)
            {
                m_previewCtx.Clear();
                m_previewCtx = null;
                DropPreviewContext(previewCtx);
            }
            // The base notification runs last, after m_previewCtx already reflects the new
            // preview.
            return base.OnPreviewChanged();
        }
        protected override void OnCurrentProjectChanged(IProject project)
        {
            base.OnCurrentProjectChanged(project);
            // A project change can alter inputs and libraries for every code, so all items are
            // diagnosed again.
            DiagnoseAll();
        }
        protected override void OnCurrentProjectLibrariesChanged(IProject project)
        {
            base.OnCurrentProjectLibrariesChanged(project);
            DiagnoseAll();
        }
        protected override void OnItemDebuggerPaused(TItem item, IDebugControls controls)
        {
            base.OnItemDebuggerPaused(item, controls);
            // The item is looked up by the current frame's code reference, so the break marker may
            // land in a different item than the one whose debugger paused.
            var frame = controls.Results.CurrentThread.CurrentFrame;
            if (TryFind(frame.Reference, out TItem ci))
                ci.Editor.Break(frame);
        }

        protected override void OnItemLastRunResultChanged(TItem item)
        {
            base.OnItemLastRunResultChanged(item);
            // A failed run in an item that is not current makes that item current. Successful runs
            // never change the selection.
            if (item.LastResult.Failure && !IsCurrent(item))
                Current = item;
        }

        #endregion

        #region Events

        /// <summary>
        /// Hook called after a preview context has been cleared and detached. The default does
        /// nothing.
        /// </summary>
        protected virtual void DropPreviewContext(IPreviewItem context)
        { }

        /// <summary>
        /// Runs the options pass and then the theme pass with the same token, so cancelling the
        /// token stops both.
        /// </summary>
        protected virtual async Task OnOptionsChanged(IOptionsAspect options, CancellationToken token)
        {
            await OnEditorOptionsChanged(token);
            await OnEditorThemeChanged(token);
        }
        protected virtual async Task OnEditorOptionsChanged(CancellationToken token)
        {
            // Each item gets its new options and is then diagnosed again under them. The preview
            // context gets options only and is not diagnosed.
            var items = m_items.ToArray();
            foreach (var ci in items)
            {
                if (token.IsCancellationRequested)
                    return;
                var options = GetEditorOptions(ci.Code);
                await ci.Editor.SetOptions(options);
                await ci.Editor.Diagnose();
            }
            if (HasPreview)
            {
                var options = GetEditorOptions(m_preview);
                m_previewCtx?.SetOptions(options);
            }
        }
        protected virtual async Task OnEditorOptionsChanged(ILanguageOptionsAspect options, CancellationToken token)
        {
            // Only items whose language id matches the changed language options are refreshed. For
            // example, adding options for one language leaves items in other languages untouched.
            var items = m_items.Where(i => options.LanguageSpec.Matches(i.Code.Language.Id)).ToArray();
            foreach (var ci in items)
            {
                if (token.IsCancellationRequested)
                    return;
                var editorOptions = GetEditorOptions(ci.Code);
                await ci.Editor.SetOptions(editorOptions);
                await ci.Editor.Diagnose();
            }
            // The preview is refreshed only when its language spec also matches the changed
            // options.
            if (HasPreview && options.LanguageSpec.Matches(m_preview.LanguageSpec))
            {
                var editorOptions = GetEditorOptions(m_preview);
                m_previewCtx?.SetOptions(editorOptions);
            }
        }
        protected virtual async Task OnEditorThemeChanged(CancellationToken token)
        {
            var items = m_items.ToArray();
            foreach (var ci in items)
            {
                if (token.IsCancellationRequested)
                    return;
                var theme = GetEditorTheme(ci.Code);
                await ci.Editor.SetTheme(theme);
            }
            if (HasPreview)
            {
                var theme = GetEditorTheme(m_preview);
                m_previewCtx?.SetTheme(theme);
            }
        }
        protected virtual async Task OnSearchCriteriaChanged(CancellationToken token)
        {
            var items = m_items.ToArray();
            // With no current item, currId is Guid.Empty. Under active-only mode every item whose
            // id differs from it has its find results cleared.
            var currId = Current?.Code.Id ?? Guid.Empty;
            var criteria = m_searchCriteria.ToSearchCriteria();
            foreach (var item in items)
            {
                if (token.IsCancellationRequested)
                    return;
                if (m_isActiveCodeOnly)
                {
                    if (currId == item.Code.Id)
                        await item.Editor.Find(criteria);
                    else
                        await item.Editor.ClearFind();
                }
                else
                    await item.Editor.Find(criteria);
            }
            // The preview context always gets the search, whatever IsActiveCodeOnly is set to.
            if (m_previewCtx is not null)
                await m_previewCtx.Find(criteria);
        }
        /// <summary>
        /// Hook called after IsDiagnosing changes. The default does nothing.
        /// </summary>
        protected virtual void OnIsDiagnosingChanged()
        { }

        protected virtual void OnItemOpenCode(TItem item, EditorContextOpenCodeArgs e)
        {
            // Only requests that carry a Template are handled. The template is added as a
            // temporary item, and other open requests are ignored here.
            if (e.Template is Template template)
                TryAdd(template, AddOptions.Temporary());
        }
        protected virtual void OnItemOpenError(TItem item, EditorContextOpenCodeArgs e)
        {
            // The text comes from the subclass, and the message is pushed under this aspect's
            // m_msgId.
            var message = GetItemOpenErrorMessage(item, e);
            Messages.Push(new Message(m_msgId, message, MessageKind.Error));
        }
        protected virtual void OnItemErrorClicked(TItem item)
        {
            ErrorClicked?.Invoke(item);
        }
        protected virtual void OnItemErrorCleared(TItem item)
        {
            ErrorCleared?.Invoke(item);
        }

        protected virtual void BeginOptions(IOptionsAspect options)
        {
            // A null aspect is accepted and simply subscribes nothing. EndOptions removes exactly
            // these two handlers.
            if (options is not null)
            {
                options.CollectionChanged += OnOptionsCollectionChanged;
                options.Changed += OnOptionsChanged;
            }
        }
        protected virtual void EndOptions(IOptionsAspect options)
        {
            if (options is not null)
            {
                options.Changed -= OnOptionsChanged;
                options.CollectionChanged -= OnOptionsCollectionChanged;
            }
        }

        #endregion

        #region Helpers

        protected bool TryEditExternally(Code code)
        {
            // Only the Custom editor kind goes external. The code is handed this aspect's options
            // and theme, and returning true tells the add and insert overrides to skip adding an
            // item.
            if (code.Language.Capabilities.EditorKind == EditorKind.Custom)
            {
                var editorOptions = GetEditorOptions(code);
                var editorTheme = GetEditorTheme(code);
                code.Edit<object>(editorOptions, editorTheme);
                return true;
            }
            return false;
        }

        /// <summary>Side effects applied to a new editor context.</summary>
        protected async Task PrepareEditContext(TItem item)
        {
            // Indentation is converted before the search is applied.
            await ConvertIndentation(item.Editor, item.Code);
            await FindCriteria(item.Editor);
        }
        /// <summary>Side effects applied to a new editor context.</summary>
        protected async Task ConvertIndentation(ICodeEditContext context, Code code)
        {
            // A null context is ignored.
            if (context is null)
                return;
            // Only the Code editor kind is reformatted. WhiteSpaceIndent defaults to true when
            // unset, so formatting with tabs happens only when it is explicitly false: null
            // becomes true and nothing happens, while false triggers the format.
            if (code.Language.Capabilities.EditorKind == EditorKind.Code)
            {
                var options = GetEditorOptions(code);
                if (!options.WhiteSpaceIndent.GetValueOrDefault(true))
                    await context.Format(new FormatOptions { IndentWithSpaces = false });
            }
        }

        /// <summary>Find the active search criteria.</summary>
        protected async Task FindCriteria(ICodeEditContext context)
        {
            // A null context is ignored. Otherwise the current criteria are converted and run in
            // that editor.
            if (context is null)
                return;
            var criteria = m_searchCriteria.ToSearchCriteria();
            await context.Find(criteria);
        }

        /// <summary>Side effects applied to a new preview context.</summary>
        protected async Task PreparePreviewContext(ICode preview, IPreviewItem context)
        {
            // Options and theme are set before the code is shown, and the search is applied last
            // to the shown preview.
            var editorOptions = GetEditorOptions(preview);
            var editorTheme = GetEditorTheme(preview);
            await context.SetOptions(editorOptions);
            await context.SetTheme(editorTheme);
            await context.Preview(preview);
            var criteria = m_searchCriteria.ToSearchCriteria();
            await context.Find(criteria);
        }

        protected void OnOptionsChanged(IOptionsAspect options, OptionsChangedArgs _)
            => OnOptionsChanged(options, m_optionsTokens.NextToken());
        protected void OnOptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added language options refresh the items of their new language. Removed ones refresh
            // the items of the language that lost its options. A replace refreshes both old and
            // new with one token. Other actions, such as Reset or Move, cause no refresh.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var token = m_optionsTokens.NextToken();
                        foreach (var option in e.NewItems.OfType<ILanguageOptionsAspect>())
                            OnEditorOptionsChanged(option, token);
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        var token = m_optionsTokens.NextToken();
                        foreach (var option in e.OldItems.OfType<ILanguageOptionsAspect>())
                            OnEditorOptionsChanged(option, token);
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        var token = m_optionsTokens.NextToken();
                        foreach (var option in e.OldItems.OfType<ILanguageOptionsAspect>())
                            OnEditorOptionsChanged(option, token);
                        foreach (var option in e.NewItems.OfType<ILanguageOptionsAspect>())
                            OnEditorOptionsChanged(option, token);
                        break;
                    }
            }
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Options is cleared through the property so the handlers are detached. This runs
                // before the token sources are disposed because the setter still takes a token
                // from m_optionsTokens.
                Options = null;
                m_optionsTokens.Dispose();
                m_findTokens.Dispose();
                m_previewCtx?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Proxy over the model that re-raises the model's IsDiagnosing change under the same
        /// property name and exposes its value.
        /// </summary>
        public class AutoCodesAspectEx<TModel> : CodesAspectProxy<TModel>, ICodesListEx where TModel : CodesAspectEx<TItem, TItemOut, TCodesList>
        {
            public AutoCodesAspectEx(TModel owner) : base(owner)
            {
                m_model.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(IsDiagnosing))
                        OnPropertyChanged(e.PropertyName);
                };
            }

            public bool IsDiagnosing => m_model.IsDiagnosing;
        }

        /// <summary>
        /// List item that owns one editor context for its code and keeps that editor in step with
        /// run results, debugger state, project data and text changes.
        /// </summary>
        public abstract class CodeItemEx : CodesAspect<TItem, TItemOut, TCodesList>.CodeItem, ICodeItemEx
        {
            /// <summary>
            /// Called from the CodeItemEx constructor, so an override runs before the body of the
            /// derived class's constructor.
            /// </summary>
            protected abstract ICodeEditContext CreateEditor(Code code, EditorOptions options, EditorTheme theme);

            /// <summary>
            /// Token source for the delayed diagnostic runs that RefreshDiagnostics starts after
            /// text edits in this item.
            /// </summary>
            protected readonly AutoTokenSource
                m_diagsTokens = new AutoTokenSource();

            public ICodeEditContext Editor { get; }

            public CodeItemEx(CodesAspectEx<TItem, TItemOut, TCodesList> model, Code code, bool locked, bool readOnly, IDebugControls debugger, IProfiler profiler) : base(model, code, locked, readOnly, debugger, profiler)
            {
                // The editor is built with the model's options and theme for this code's language.
                var editorOptions = model.GetEditorOptions(code);
                var editorTheme = model.GetEditorTheme(code);
                Editor = CreateEditor(code, editorOptions, editorTheme);
                Editor.OpenCode += OnOpenCode;
                Editor.ErrorClicked += OnErrorClicked;
                Editor.ErrorCleared += OnErrorCleared;
                // Starts setting read-only state and running the first diagnosis once the editor's
                // events are wired.
                BeginEditing();
            }

            public bool TryUpdateProject(IProject project)
            {
                // TryUnSetProject runs only when TrySetProject returns false.
                return TrySetProject(project) || TryUnSetProject(project);
            }
            public bool TrySetProject(IProject project)
            {
                var result = true;
                // The non-short-circuit | makes both setters run. This branch always returns true
                // because result starts true. A code that belongs to one of the project's
                // libraries gets text references instead, and a code in neither returns false.
                if (project.ContainsCode(Code))
                    return result
                        | TrySetCodeParams(project)
                        | TrySetCodeLibraries(project);
                else if (project.Libraries.TryFindLibrary(Code, out var lib))
                    return TrySetCodeTextReferences(lib);
                return false;
            }

            public bool TryUnSetProject(IProject project)
            {
                var result = true;
                if (project.ContainsCode(Code))
                    return result
                        | TryUnSetCodeParams()
                        | TryUnSetCodeLibraries();
                else if (project.Libraries.TryFindLibrary(Code, out var lib))
                    return TryUnSetCodeTextReferences();
                return false;
            }

            protected bool TrySetCodeParams(IProject project)
            {
                // The handler is detached while the inputs are replaced, so this item does not
                // treat the replacement as a params change and re-diagnose.
                Code.Inputs.Changed -= OnCodeParamsChanged;
                Code.Inputs.Set(project.Server.GetArguments(Code.Language.Id));
                Code.Inputs.Changed += OnCodeParamsChanged;
                return true;
            }
            protected bool TrySetCodeLibraries(IProject project)
            {
                Code.Libraries.Set(project.Libraries);
                return true;
            }
            protected bool TrySetCodeTextReferences(ILanguageLibrary library)
            {
                // Each other code in the library becomes a SourceCode reference. The item's own
                // Uri maps to null and is filtered out by OfType, and codes that are not
                // SourceCode are wrapped in a new SourceCode.
                Code.Text.References.Set(library
                    .GetCodes()
                    .Select(c =>
                    {
                        if (c.Uri == Code.Uri)
                            return null; // don't reference self, e.g. current file editing a source which belongs to same library
                        if (c is not SourceCode sc)
                            return new SourceCode(c);
                        return sc;
                    })
                    .OfType<SourceCode>());
                return true;
            }

            protected bool TryUnSetCodeParams()
            {
                Code.Inputs.Changed -= OnCodeParamsChanged;
                // Inputs fall back to the arguments from RhinoCode.ProjectServers for this
                // language, with the handler detached the same way as in TrySetCodeParams.
                Code.Inputs.Set(RhinoCode.ProjectServers.GetArguments(Code.Language.Id));
                Code.Inputs.Changed += OnCodeParamsChanged;
                return true;
            }
            protected bool TryUnSetCodeLibraries()
            {
                Code.Libraries.Set(Array.Empty<ILanguageLibrary>());
                return true;
            }
            protected bool TryUnSetCodeTextReferences()
            {
                Code.Text.References.Clear();
                return true;
            }

            protected async Task BeginEditing()
            {
                try
                {
                    // Read-only state is applied before any diagnosis. Diagnosis runs only for
                    // languages that report CanDiagnose.
                    await Editor.SetReadOnly(ReadOnly);
                    if (Editor.Code.Language.Support.Capabilities.CanDiagnose)
                    {
                        var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                        model.IsDiagnosing = true;
                        await Editor.Diagnose();
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error beginning editing on code {Code} | {ex}");
                }
                finally
                {
                    // The finally block clears the model's IsDiagnosing even when no diagnosis was
                    // started or it threw. Failures are logged and not rethrown.
                    var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                    model.IsDiagnosing = false;
                }
            }

            protected override void OnReadyOnlyChanged()
            {
                base.OnReadyOnlyChanged();
                // The task is discarded, so the read-only change is not awaited.
                _ = Editor.SetReadOnly(ReadOnly);
            }

            protected override void OnLastResultChanged()
            {
                base.OnLastResultChanged();
                // A located error shows as a break marker with its message. Any other result
                // clears the marker.
                if (TryGetBreakError(out var pos, out var msg))
                    Editor.BreakWithException(pos, msg, string.Empty);
                else
                    Editor.ClearBreak();
            }
            protected override void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
            {
                base.OnCodeTextChanged(code, args);
                // Any text edit clears the break marker and schedules a delayed diagnosis with a
                // new token.
                Editor.ClearBreak();
                RefreshDiagnostics(m_diagsTokens.NextToken());
            }
            /// <summary>
            /// Declared async void, so every failure is caught and logged here. The finally block
            /// resets IsDiagnosing.
            /// </summary>
            protected override async void OnCodeParamsChanged(Code code)
            {
                base.OnCodeParamsChanged(code);
                try
                {
                    await Editor.ClearBreak();
                    var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                    model.IsDiagnosing = true;
                    await Editor.Diagnose();
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running diagnostics on code params change | {ex}");
                }
                finally
                {
                    var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                    model.IsDiagnosing = false;
                }
            }

            protected override void OnCodeDebuggerDetached(IExecTracer tracer)
            {
                base.OnCodeDebuggerDetached(tracer);
                Editor.ClearBreak();
            }

            protected virtual void OnOpenCode(EditorContextOpenCodeArgs e)
            {
                // The cast to TItem relies on this instance being a TItem, which is also what the
                // model's handlers expect. The same holds for the two forwards below.
                GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>().OnItemOpenCode((TItem)this, e);
            }
            protected virtual void OnErrorClicked()
            {
                GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>().OnItemErrorClicked((TItem)this);
            }
            protected virtual void OnErrorCleared()
            {
                GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>().OnItemErrorCleared((TItem)this);
            }

            protected async Task RefreshDiagnostics(CancellationToken token)
            {
                // The delay sits outside the try block. If the token is cancelled during the 200
                // ms, the task ends as cancelled without diagnosing and without touching
                // IsDiagnosing.
                await Task.Delay(200, token);
                try
                {
                    // Checked again after the delay, so a run proceeds only if its token is still
                    // uncancelled at that point.
                    if (token.IsCancellationRequested)
                        return;
                    var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                    model.IsDiagnosing = true;
                    await Editor.Diagnose();
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running diagnostics on code text change | {ex}");
                }
                finally
                {
                    var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                    model.IsDiagnosing = false;
                }
            }

            protected bool TryGetBreakError(out TextPosition position, out string message)
            {
                position = null;
                message  = null;
                var model = GetModel<CodesAspectEx<TItem, TItemOut, TCodesList>>();
                var execError = false;
                // A compile error is looked for on the result itself, then as an inner exception.
                // Only the first diagnosis is used, and only if it has a real position.
                if (LastResult.TryGetException(out CompileException cex)
                    || LastResult.TryGetInnerException(ref cex))
                {
                    var diag = cex.Diagnosis.FirstOrDefault();
                    if (diag is not null && diag.HasReference && diag.Reference.Position != TextPosition.None)
                    {
                        position = diag.Reference.Position;
                        message = diag.Message;
                        // Compile errors return here and never get the context prefix.
                        return true;
                    }
                }
                else if (LastResult.TryGetException(out ExecuteException eex))
                {
                    var epos = eex.Position;
                    if (epos is not null && epos != TextPosition.None)
                    {
                        execError = true;
                        position = epos;
                        message = eex.Message;
                    }
                }
                // Only execution errors are prefixed, and only when the model asks for it and the
                // context id is set. For example, context name N and message M become "N: M".
                if (execError && model.PrefixContextId && LastResult.ContextId != ContextIdentity.Empty)
                    message = $"{LastResult.ContextId.Name}: {message}";
                return execError;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Editor handlers are detached before the editor is disposed, so it cannot
                    // call back into a disposed item.
                    m_diagsTokens.Dispose();
                    Editor.ErrorCleared -= OnErrorCleared;
                    Editor.ErrorClicked -= OnErrorClicked;
                    Editor.OpenCode -= OnOpenCode;
                    Editor.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
