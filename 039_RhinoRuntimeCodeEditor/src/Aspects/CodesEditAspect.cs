/*
 * Keeps a list of code items, each owning a text editor, in step with editor options, themes,
 * search criteria, project settings, debugger frames and run results. Code added through the Add
 * and Insert overrides is first offered to a custom external editor; otherwise the base list adds
 * it and PrepareEditContext converts indentation and applies the current search. The nested
 * CodeItemEx builds its editor from the outer aspect's options and theme, sends editor events back
 * to that aspect, and reruns diagnostics when text or inputs change. Option changes arrive through
 * subscriptions made in the Options setter and reach the items, current item first, and the single
 * preview context. The IsDiagnosing flag is raised around DiagnoseAll and around the diagnostic
 * runs started by CodeItemEx.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Text;
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;


namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// TItem is both the nested CodeItemEx and the outward TItemOut, so the explicit
    /// ICodesEditAspect members can cast items in either direction.
    /// </summary>
    public abstract class CodesEditAspect<TItem, TItemOut, TCodesList> : CodesAspect<TItem, TItemOut, TCodesList>,
        ICodesEditAspect
        where TItem : CodesEditAspect<TItem, TItemOut, TCodesList>.CodeItemEx , TItemOut
        where TItemOut : ICodeEditItem
        where TCodesList : ICodesList
    {

        #region Data

        /// <summary>
        /// Holds the options source that supplies per-language editor options and themes. When it
        /// is null, GetEditorOptions and GetEditorTheme fall back to the Empty values.
        /// </summary>
        protected IOptionsAspect m_options;

        /// <summary>
        /// Supplies a fresh cancellation token for each options or theme refresh, and is disposed
        /// with the aspect.
        /// </summary>
        protected readonly AutoTokenSource m_optionsTokens = new AutoTokenSource();

        /// <summary>
        /// The single editor context used to show m_preview. It is replaced or dropped in
        /// OnPreviewChanged.
        /// </summary>
        protected IPreviewItem m_previewCtx;

        protected bool m_showingPreview;

        /// <summary>
        /// Supplies a fresh token each time the search criteria or the active-only flag changes.
        /// </summary>
        protected readonly AutoTokenSource m_findTokens = new AutoTokenSource();

        /// <summary>
        /// Never left null: the setter turns null into SearchCriteria.None.
        /// </summary>
        protected SearchCriteria m_searchCriteria = SearchCriteria.None;

        /// <summary>
        /// When true and there is a current item, OnSearchCriteriaChanged highlights matches only
        /// in the current editor and clears the others.
        /// </summary>
        protected bool m_isActiveCodeOnly = true;

        /// <summary>
        /// Read by TryGetBreakError to put the run's context name in front of execution error
        /// messages.
        /// </summary>
        protected bool m_prefixContextId = false;

        #endregion

        #region Properties

        public IOptionsAspect Options
        {
            get => m_options;
            set
            {
                // Assigning the same instance does nothing. Otherwise the old object's handlers
                // are detached before the new one's are attached, so a replaced options object
                // stops driving this aspect.
                if (m_options == value) return;
                EndOptions(m_options);
                m_options = value;
                BeginOptions(m_options);
                OnPropertyChanged(nameof(Options));
                // Null is accepted here. GetEditorOptions then returns EditorOptions.Empty, so
                // every editor is refreshed with empty options.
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
                    // HasSearchCriteria is derived from the stored value right after it is set, so
                    // the two properties always change together and raise their notifications
                    // together.
                    m_searchCriteria = value ?? SearchCriteria.None;
                    HasSearchCriteria = m_searchCriteria != SearchCriteria.None;
                    OnPropertyChanged(nameof(SearchCriteria));
                    OnPropertyChanged(nameof(HasSearchCriteria));
                    OnSearchCriteriaChanged(m_findTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// Only the SearchCriteria setter assigns this flag. FindCriteria uses it to skip searching
        /// when there are no criteria.
        /// </summary>
        public bool HasSearchCriteria { get; protected set; }

        public bool IsActiveCodeOnly
        {
            get => m_isActiveCodeOnly;
            set
            {
                if (m_isActiveCodeOnly != value)
                {
                    m_isActiveCodeOnly = value;
                    OnPropertyChanged(nameof(IsActiveCodeOnly));
                    // Changing the flag reruns the whole search pass, because it decides which
                    // editors keep their highlights.
                    OnSearchCriteriaChanged(m_findTokens.NextToken());
                }
            }
        }

        /// <summary>
        /// Changing this flag raises a notification but refreshes no editor. The new value only
        /// shows in the next error message built by TryGetBreakError.
        /// </summary>
        public bool PrefixContextId
        {
            get => m_prefixContextId;
            set
            {
                if (m_prefixContextId != value)
                {
                    m_prefixContextId = value;
                    OnPropertyChanged(nameof(PrefixContextId));
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised through OnItemErrorClicked when an item's editor reports a click on its error
        /// marker.
        /// </summary>
        public event CodeItemHandler<ICodeEditItem> ErrorClicked;

        /// <summary>
        /// Raised after the item has reset its run result, when its editor reports that the error
        /// was cleared.
        /// </summary>
        public event CodeItemHandler<ICodeEditItem> ErrorCleared;

        #endregion

        #region Constructors

        protected CodesEditAspect( LaunchConfigs configs ) : base( configs )
        {
        }

        #endregion

        #region ICodesEditAspect

        /// <summary>
        /// Diagnoses each editor in turn, awaiting each before the next. If one throws, the loop
        /// stops there, but the finally block still lowers IsDiagnosing.
        /// </summary>
        public async Task DiagnoseAll()
        {
            try
            {
                IsDiagnosing = true;
                foreach (var item in m_items)
                {
                    await item.Editor.Diagnose();
                }
            }
            finally
            {
                IsDiagnosing = false;
            }
        }

        #endregion

        #region IListAspect<ICodeItem>

        /// <summary>
        /// Explicit bridge so the aspect can also be enumerated as plain ICodeItem.
        /// </summary>
        IEnumerable<ICodeItem> IListAspect<ICodeItem>.CastEnumerable()
        {
            return CastEnumerable();
        }

        #endregion

        #region IListAspect<ICodeEditItem>

        /// <summary>
        /// Only TItem values are accepted. Null also throws, because a null reference never matches
        /// the type pattern.
        /// </summary>
        ICodeEditItem ICodesEditAspect.Current
        {
            get => Current;
            set
            {
                if (value is TItem item)
                { Current = item; }
                else { throw new ArgumentTypeException(nameof(Current), typeof(TItem)); }
            }
        }

        /// <summary>
        /// A foreign item type throws instead of returning -1, so the caller learns it passed the
        /// wrong list's item.
        /// </summary>
        int ICodesEditAspect.IndexOf(ICodeEditItem item)
        {
            if (item is TItem cast) return IndexOf(cast);
            else { throw new ArgumentTypeException(nameof(item), typeof(TItem)); };
        }

        /// <summary>
        /// These Find overloads forward to the base lookups; their TItem result is returned as
        /// ICodeEditItem.
        /// </summary>
        ICodeEditItem ICodesEditAspect.Find(Guid codeId) => Find(codeId);

        ICodeEditItem ICodesEditAspect.Find(ICode code) => Find(code);

        ICodeEditItem ICodesEditAspect.Find(CodeReference reference) => Find(reference);

        ICodeEditItem ICodesEditAspect.Find(Uri uri) => Find(uri);

        ICodeEditItem ICodesEditAspect.Find(ExecFrame frame) => Find(frame);

        ICodeEditItem ICodesEditAspect.Find( Diagnostic diagnostic ) => Find(diagnostic);

        /// <summary>
        /// Like IndexOf, an item of another type throws instead of answering false.
        /// </summary>
        bool ICodesEditAspect.IsCurrent(ICodeEditItem item)
        {
            if (item is TItem cast)
            { return IsCurrent(cast); }
            else { throw new ArgumentTypeException(nameof(item), typeof(TItem)); };
        }

        /// <summary>
        /// The out value is null whenever false is returned; the Try methods below follow the same
        /// rule.
        /// </summary>
        bool ICodesEditAspect.TryGetCurrent( out ICodeEditItem item )
        {
            item = null;
            if (TryGetCurrent( out TItem ithem ))
            {
                item = (ICodeEditItem)ithem;
                return true; 
            }
            return false;
        }

        bool ICodesEditAspect.TryFind(ICode code, out ICodeEditItem match)
        {
            match = null;
            if (TryFind(code, out TItem ithem))
            {
                match = (ICodeEditItem)ithem;
                return true;
            }
            return false;
        }

        bool ICodesEditAspect.TryFind(Guid id, out ICodeEditItem match)
        {
            match = null;
            if (TryFind(id, out TItem ithem))
            {
                match = (ICodeEditItem)ithem;
                return true;
            }
            return false;
        }

        bool ICodesEditAspect.TryFind(CodeReference reference, out ICodeEditItem match)
        {
            match = null;
            if (TryFind(reference, out TItem ithem))
            {
                match = (ICodeEditItem)ithem;
                return true;
            }
            return false;
        }

        bool ICodesEditAspect.TryFind(Uri uri, out ICodeEditItem match)
        {
            match = null;
            if (TryFind(uri, out TItem ithem))
            {
                match = (ICodeEditItem)ithem;
                return true;
            }
            return false;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// An empty id returns false without searching. Otherwise the first item whose code has
        /// this id supplies its editor.
        /// </summary>
        public bool TryFindEditor(Guid id, out ITextEditor context)
        {
            context = default;
            if (id == Guid.Empty) return false;
            var item = m_items.FirstOrDefault(i => i.Code.Id == id);
            if (item != default)
            {
                context = item.Editor;
                return true;
            }
            return false;
        }

        public bool TryFindEditor(CodeReference reference, out ITextEditor context)
        {
            context = default;
            if (reference == null) return false;
            // The reference decides the match against each item's code Uri, and the first matching
            // item wins.
            var item = m_items.FirstOrDefault(i => reference.References(i.Code.Uri));
            if (item != default)
            {
                context = item.Editor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports true only while a preview context exists, that is, after OnPreviewChanged
        /// created one.
        /// </summary>
        public bool TryFindPreviewEditor(out IPreviewItem context)
        {
            context = m_previewCtx;
            return context != default;
        }

        #endregion

        #region Protected virtual methods

        /// <summary>
        /// Code with a custom editor kind is opened outside this list by TryEditExternally. No item
        /// is added, added is left default and false is returned. The same guard appears in AddCode
        /// and InsertCode.
        /// </summary>
        protected override bool AddCodeAfterCurrent(Code code, AddOptions options, out TItem added)
        {
            if (TryEditExternally(code))
            {
                added = default;
                return false;
            }
            return base.AddCodeAfterCurrent(code, options, out added);
        }

        protected override bool AddItemAfterCurrent(TItem item, out TItem added)
        {
            // PrepareEditContext starts only after the base list accepted the item. Its task is
            // not awaited, so the add returns before indentation and search are applied.
            var result = base.AddItemAfterCurrent(item, out added);
            if (result)
            {
                PrepareEditContext(item);
            }
            return result;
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
            var result = base.AddItem(item, out added);
            if (result)
            {
                PrepareEditContext(item);
            }
            return result;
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
            var result = base.InsertItem(index, item, out added);
            if (result)
            {
                PrepareEditContext(item);
            }
            return result;
        }

        /// <summary>
        /// Reapplies the active search to the editor that just became current. With active-only
        /// search, the new current editor would otherwise show no matches.
        /// </summary>
        protected override void OnCurrentChanged()
        {
            base.OnCurrentChanged();
            FindCriteria(Current?.Editor);
        }

        protected override Task OnPreviewChanged()
        {
            // A new preview context is created each time the preview changes and it can be shown.
            // Any old context is dropped in both branches before it is replaced or cleared.
            if (HasPreview && CanCreatePreviewContext(m_preview))
            {
                // The field is cleared before DropPreviewContext runs, so the override receives a
                // context that this aspect no longer refers to.
                var old = m_previewCtx;
                if (old != null)
                {
                    old.Clear();
                    m_previewCtx = null;
                    DropPreviewContext(old);
                }
                var preview = m_preview;
                m_previewCtx = CreatePreviewContext(preview);
                // Preparation is started but not awaited, so base.OnPreviewChanged can run while
                // options, theme and content are still being applied.
                PreparePreviewContext(preview, m_previewCtx);
            }
            else
            {
                var ctx = m_previewCtx;
                if (ctx != null)
                { 
                    m_previewCtx.Clear();
                    m_previewCtx = null;
                    DropPreviewContext(ctx);
                }
            }
            return base.OnPreviewChanged();
        }

        protected override void OnCurrentProjectChanged(IProject project)
        {
            base.OnCurrentProjectChanged(project);
            // Changing project can change inputs and libraries, so every editor is diagnosed
            // again. The task is not awaited.
            DiagnoseAll();
        }

        protected override void OnItemTextChanged(TItem item, Code.TextChangedArgs args)
        {
            base.OnItemTextChanged(item, args);
            // After a text edit, the search is run again so highlights match the new text.
            FindCriteria(item.Editor);
        }

        protected override void OnItemDebuggerPaused(TItem item, IDebugControls controls)
        {
            base.OnItemDebuggerPaused(item, controls);
            // The frame comes from the paused debugger's current thread, and its reference is
            // looked up among all items. It may therefore mark an editor other than the item that
            // raised the event.
            var frame = controls.Results.CurrentThread.CurrentFrame;
            if (TryFind(frame.Reference, out TItem match))
            {
                if (frame.Event == ExecEvent.Exception)
                { match.Editor.Error(frame.Reference.Position, frame.Exception.Message, true); }
                else
                {
                    // A non-exception frame places a break marker only when it is a real frame. An
                    // empty frame leaves the editor unchanged.
                    if (frame != ExecFrame.Empty)
                    { match.Editor.Break(frame.Reference.Position, true); }
                }
            }
        }

        protected override void OnItemLastRunResultChanged(TItem item)
        {
            base.OnItemLastRunResultChanged(item);
            // A failed run brings its item to the front so its error marker is visible. A
            // successful run leaves the selection as it is.
            if (item.LastResult.Failure)
            {
                if (!IsCurrent(item))
                { Current = item; }
            }
        }

        /// <summary>
        /// Hook for derived classes that need to release a preview context. It runs after the
        /// context was cleared and detached.
        /// </summary>
        protected virtual void DropPreviewContext(IPreviewItem context) { }

        /// <summary>
        /// A change to the options object refreshes both editor options and themes, using the same
        /// token for each.
        /// </summary>
        protected virtual Task OnOptionsChanged(IOptionsAspect options, CancellationToken token)
        {
            OnEditorOptionsChanged(token);
            OnEditorThemeChanged(token);
            return Task.CompletedTask;
        }
        
        protected virtual Task OnEditorOptionsChanged(CancellationToken token)
        {
            // The list is copied before looping. UpdateOptions also reruns diagnostics for each
            // item, and its tasks are not awaited.
            var items = GetCurrentFirstAndThenOthers().ToArray();
            foreach (var item in items)
            {
                UpdateOptions(item);
            }
            if (HasPreview)
            {
                var options = GetEditorOptions(m_preview.LanguageSpec);
                m_previewCtx?.SetOptions(options);
            }
            return Task.CompletedTask;
        }

        protected virtual Task OnEditorOptionsChanged(ILanguageOptionsAspect options, CancellationToken token)
        {
            // Only editors whose language matches the changed language options are refreshed.
            // Example: a change to Python options leaves C# editors and a C# preview untouched.
            var items = GetCurrentFirstAndThenOthers().Where(i => options.LanguageSpec.Matches(i.Code.Language.Id)).ToArray();
            foreach (var item in items)
            {
                UpdateOptions(item);
            }
            if (HasPreview && options.LanguageSpec.Matches(m_preview.LanguageSpec))
            {
                var theopts = GetEditorOptions(m_preview.LanguageSpec);
                m_previewCtx?.SetOptions(theopts);
            }
            return Task.CompletedTask;
        }

        protected virtual Task OnEditorThemeChanged(CancellationToken token)
        {
            var items = GetCurrentFirstAndThenOthers().ToArray();
            foreach (var item in items)
            {
                // Each editor gets the theme for its own language, so editors of different
                // languages can end up with different themes.
                EditorTheme theme = GetEditorTheme(item.Code.Language.Id);
                item.Editor.SetTheme(theme);
            }
            if (HasPreview)
            {
                var theme = GetEditorTheme(m_preview.LanguageSpec);
                m_previewCtx?.SetTheme(theme);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Example with items A (current), B and C and criteria set: with active-only on, A gets
        /// Find, find then turns false, and B, C and the preview are cleared. With active-only off,
        /// or with no current item, all three and the preview get Find. With no criteria, all are
        /// cleared.
        /// </summary>
        protected virtual Task OnSearchCriteriaChanged(CancellationToken token)
        {
            var find = HasSearchCriteria;
            var criteria = m_searchCriteria.ToSearchCriteria();
            var current = m_isActiveCodeOnly && Current != null;
            var items = GetCurrentFirstAndThenOthers().ToArray();
            foreach (var item in items)
            {
                if (find)
                { item.Editor.Find(criteria); }
                else { item.Editor.ClearFind(); }
                // The flag is turned off only after the first item. GetCurrentFirstAndThenOthers
                // puts the current item first, so only that item keeps its highlights.
                if (find && current)
                {
                    find = false;
                }
            }
            // The preview follows whatever value find ends with, so in active-only mode with a
            // current item its matches are cleared too.
            var ctx = m_previewCtx;
            if (ctx != null)
            {
                if (find)
                { ctx.Find(criteria); }
                else { ctx.ClearFind(); }
            }
            return Task.CompletedTask;
        }

        protected virtual void OnItemOpenCode(TItem item, TextEditorOpenCodeArgs e)
        {
            // Only open requests that carry a template add anything. The template is added as a
            // temporary item, and the result is ignored.
            if (e.Template is { } template)
            {
                _ = TryAdd(template, AddOptions.Temporary());
            }
        }

        protected virtual void OnItemOpenError(TItem item, TextEditorOpenCodeArgs e)
        {
            // Error text comes from the derived class, and the message is posted under this
            // aspect's message id.
            Messages.Push(new Message(m_msgId, GetItemOpenErrorMessage(item, e), MessageKind.Error));
        }

        protected virtual void OnItemErrorClicked(TItem item)
        {
            ErrorClicked?.Invoke(item);
        }

        protected virtual void OnItemErrorCleared(TItem item)
        {
            ErrorCleared?.Invoke(item);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Checked before each preview context is created. When it returns false, an existing
        /// preview context is dropped.
        /// </summary>
        protected abstract bool CanCreatePreviewContext(ICode code);

        protected abstract IPreviewItem CreatePreviewContext(ICode code);

        protected abstract string GetItemOpenErrorMessage(TItem item, TextEditorOpenCodeArgs e);

        /// <summary>
        /// Each item owns its editor from construction to disposal. Editor events are routed back
        /// to the outer aspect through GetModel, and this item's text, input and result changes
        /// update that editor.
        /// </summary>
        public abstract class CodeItemEx : CodeItem, ICodeEditItem
        {

            public CodeItemEx(CodesEditAspect<TItem, TItemOut, TCodesList> model, Code code, bool locked, bool readOnly, IDebugControls debugger, IProfiler profiler)
                : base(model, code, locked, readOnly, debugger, profiler)
            {
                // Options and theme are read from the owning aspect before the editor exists, so a
                // new editor starts with the current settings. CreateEditor is abstract and runs
                // inside this base constructor, before any derived constructor body.
                var options = model.GetEditorOptions(code.Language.Id);
                var theme = model.GetEditorTheme(code.Language.Id);
                Editor = CreateEditor(code, options, theme);
                Editor.OpenCode += OnOpenCode;
                Editor.ErrorClicked += OnErrorClicked;
                Editor.ErrorCleared += OnErrorCleared;
                // BeginEditing is started without awaiting, so the constructor returns while
                // read-only state and the first diagnosis are still pending.
                BeginEditing();
            }

            #region Data

            /// <summary>
            /// Gives each text-change diagnostic run its own token. RefreshDiagnostics checks it
            /// after its delay, and Dispose disposes it.
            /// </summary>
            protected readonly AutoTokenSource m_diagsTokens = new AutoTokenSource();

            #endregion

            #region Properties

            public ITextEditor Editor { get; }

            #endregion

            #region Public methods

            /// <summary>
            /// Exactly one kind of marker is left after each call. An exception frame replaces any
            /// break with an error, a normal frame replaces any error with a break, and an empty
            /// frame clears both.
            /// </summary>
            public async Task ShowFrame(ExecFrame frame)
            {
                if (frame.Event == ExecEvent.Exception)
                {
                    await Editor.ClearBreak();
                    await Editor.Error(frame.Reference.Position, frame.Exception.Message, false);
                }
                else
                {
                    if (frame != ExecFrame.Empty)
                    {
                        await Editor.ClearError();
                        await Editor.Break(frame.Reference.Position, false);
                    }
                    else
                    {
                        await Editor.ClearBreak();
                        await Editor.ClearError();
                    }
                }
            }

            /// <summary>
            /// TrySetProject returns false only when the code is neither in the project nor in one
            /// of its libraries. Only then is TryUnSetProject tried.
            /// </summary>
            public bool TryUpdateProject(IProject project)
            {
                return TrySetProject(project) || TryUnSetProject(project);
            }

            public bool TrySetProject(IProject project)
            {
                bool result = true;
                if (project.ContainsCode(Code))
                {
                    // The non-short-circuit | makes both helpers run, and because result starts
                    // true the branch always returns true.
                    return result
                        | TrySetCodeParams(project)
                        | TrySetCodeLibraries(project);
                }
                else if (project.Libraries.TryFindLibrary(Code, out var library))
                {
                    // Code that is not in the project but sits in one of its libraries gets the
                    // library's other codes as text references instead of inputs.
                    return TrySetCodeTextReferences(library);
                }
                return false;
            }

            public bool TryUnSetProject(IProject project)
            {
                bool result = true;
                if (project.ContainsCode(Code))
                {
                    return result
                        | TryUnSetCodeParams()
                        | TryUnSetCodeLibraries();
                }
                else if (project.Libraries.TryFindLibrary(Code, out var library))
                {
                    return TryUnSetCodeTextReferences();
                }
                return false;
            }

            #endregion

            #region Protected methods

            protected bool TrySetCodeParams(IProject project)
            {
                // The handler is detached while inputs are replaced, so any Changed event raised
                // by Set does not start a diagnosis from OnCodeParamsChanged. It is attached again
                // afterwards.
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
                // This code's own entry is mapped to null, and other codes are wrapped as
                // SourceCode when needed. OfType then drops the nulls, so the code never
                // references itself.
                Code.Text.References.Set(library.GetCodes().Select(c => c.Uri == Code.Uri ? default
                    : c is SourceCode s
                    ? s : new SourceCode(c)).OfType<SourceCode>());
                return true;
            }

            protected bool TryUnSetCodeParams()
            {
                Code.Inputs.Changed -= OnCodeParamsChanged;
                // Without a project, inputs fall back to the arguments that
                // RhinoCode.ProjectServers gives for this language, under the same detach and
                // reattach as TrySetCodeParams.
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

            /// <summary>
            /// Called from the CodeItemEx constructor, so overrides must not rely on fields set in
            /// a derived constructor body.
            /// </summary>
            protected abstract ITextEditor CreateEditor(Code code, EditorOptions options, EditorTheme theme);

            protected async Task BeginEditing()
            {
                try
                {
                    // Read-only state is applied before diagnosing, and diagnosis runs only for
                    // languages that report CanDiagnose.
                    await Editor.SetReadOnly(ReadOnly);
                    if (Editor.Code.Language.Support.Capabilities.CanDiagnose)
                    {
                        GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = true;
                        await Editor.Diagnose();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged rather than rethrown, because the constructor does not
                    // await this task.
                    RhinoCode.Logger.Error($"Error beginning editing on code {Code} | {ex}");
                }
                finally 
                {
                    // The shared flag is lowered even when no diagnosis ran, since finally runs on
                    // every path.
                    GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = false;
                }
            }

            protected override void OnReadyOnlyChanged()
            {
                base.OnReadyOnlyChanged();
                // Keeps the editor's read-only state in step with the item. The returned task is
                // not awaited.
                Editor.SetReadOnly(ReadOnly);
            }

            protected override void OnLastResultChanged()
            {
                base.OnLastResultChanged();
                // A new result either shows its error at the reported position or removes any
                // previous error marker.
                if (TryGetBreakError( out TextPosition position, out string message ))
                {
                    Editor.Error(position, message, true);
                }
                else
                {
                    Editor.ClearError();
                }
            }

            protected override void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
            {
                base.OnCodeTextChanged(code, args);
                // An edit makes the last error marker stale, so it is removed at once, and
                // diagnostics are scheduled with a new token.
                Editor.ClearError();
                RefreshDiagnostics(m_diagsTokens.NextToken());
            }

            /// <summary>
            /// async void so it can act as an event handler. Exceptions are caught here because
            /// none would reach the caller.
            /// </summary>
            protected override async void OnCodeParamsChanged(Code code)
            {
                base.OnCodeParamsChanged(code);
                try
                {
                    await Editor.ClearError();
                    if (Editor.Code.Language.Support.Capabilities.CanDiagnose)
                    {
                        GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = true;
                        await Editor.Diagnose();
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running diagnostics on code params change | {ex}");
                }
                finally
                {
                    GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = false;
                }
            }

            protected override void OnCodeDebuggerDetached(IExecTracer tracer)
            {
                base.OnCodeDebuggerDetached(tracer);
                // Clearing the break marker goes through InvokeEvent when the debugger detaches.
                InvokeEvent(() => Editor.ClearBreak());
            }

            protected virtual void OnOpenCode(TextEditorOpenCodeArgs e)
            {
                GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().OnItemOpenCode((TItem)this, e);
            }

            protected virtual void OnErrorClicked()
            {
                GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().OnItemErrorClicked((TItem)this);
            }

            protected virtual void OnErrorCleared()
            {
                // The item's run result is reset before listeners of ErrorCleared are told, so
                // they see the cleared state.
                ResetResult();
                GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().OnItemErrorCleared((TItem)this);
            }

            protected async Task RefreshDiagnostics(CancellationToken token)
            {
                try
                {
                    // Waits 200 ms and then checks the token, so a run whose token was cancelled
                    // during the wait skips its diagnosis.
                    await Task.Delay(200);
                    if (token.IsCancellationRequested) return;
                    if (Editor.Code.Language.Support.Capabilities.CanDiagnose)
                    {
                        GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = true;
                        await Editor.Diagnose();
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error running diagnostics on code text change | {ex}");
                }
                finally
                {
                    GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>().IsDiagnosing = false;
                }
            }

            protected bool TryGetBreakError(out TextPosition position, out string message)
            {
                position = default;
                message = default;
                var model = GetModel<CodesEditAspect<TItem, TItemOut, TCodesList>>();
                bool match = false;
                // A compile exception uses the first Error-severity diagnostic that has a real
                // position. If none has one, the execution branch is skipped and false is
                // returned.
                if (LastResult.TryGetCompileException( out var ce))
                {
                    var d = ce.Diagnosis.FirstOrDefault(x => DiagnosticSeverity.Error == x.Severity);
                    if (d != default && d.HasReference && d.Reference.Position != TextPosition.None)
                    {
                        position = d.Reference.Position;
                        message = d.Message;
                        // The compile branch returns straight away, so the context prefix below is
                        // only added to execution errors.
                        return true;
                    }

                }
                else if (LastResult.TryGetException( out ExecuteException ee ))
                {
                    TextPosition errpos = ee.Position;
                    // Both default and TextPosition.None count as having no position, and the
                    // method then returns false.
                    if (errpos != default && errpos != TextPosition.None)
                    {
                        match = true;
                        position = errpos;
                        message = ee.Message;
                    }
                }

                if (match && model.PrefixContextId && LastResult.ContextId != ContextIdentity.Empty)
                {
                    // Example: with PrefixContextId on and a context named Run1, the message
                    // "boom" becomes "Run1: boom".
                    message = $"{LastResult.ContextId.Name}: {message}";
                }
                return match;
            }

            #endregion

            #region IDisposable

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Editor handlers are detached before the editor is disposed, so a disposed
                    // editor cannot call back into this item.
                    m_diagsTokens.Dispose();
                    Editor.ErrorCleared -= OnErrorCleared;
                    Editor.ErrorClicked -= OnErrorClicked;
                    Editor.OpenCode -= OnOpenCode;
                    ((IDisposable)Editor).Dispose();
                }
                base.Dispose(disposing);
            }

            #endregion

        }



        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Options to null goes through the setter. That detaches the option
                // handlers and refreshes the editors with empty options before the token sources
                // are disposed.
                Options = null;
                m_optionsTokens.Dispose();
                m_findTokens.Dispose();
                // Only the preview context is disposed here; the items are left to base.Dispose.
                m_previewCtx?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        protected virtual void BeginOptions(IOptionsAspect options)
        {
            if (options != null)
            {
                // Collection changes report languages added or removed, and Changed reports edits
                // to the options as a whole.
                options.CollectionChanged += OnOptionsCollectionChanged;
                options.Changed += OnOptionsChanged;
            }
        }

        protected virtual void EndOptions(IOptionsAspect options)
        {
            if (options != null)
            {
                options.Changed -= OnOptionsChanged;
                options.CollectionChanged -= OnOptionsCollectionChanged;
            }
        }

        protected EditorOptions GetEditorOptions(LanguageSpec spec)
        {
            // Both a missing options object and a null answer fall back to EditorOptions.Empty, so
            // callers never get null.
            return m_options?.GetEditorOptions(spec) ?? EditorOptions.Empty;
        }

        protected EditorTheme GetEditorTheme(LanguageSpec spec)
        {
            return m_options?.GetEditorTheme(spec) ?? EditorTheme.Empty;
        }

        protected bool TryEditExternally(Code code)
        {
            // Only languages whose editor kind is Custom are handled here. They are opened with
            // their own options and theme, and true tells the Add and Insert overrides to add no
            // item.
            if (code.Language.Capabilities.EditorKind == EditorKind.Custom)
            {
                var options = GetEditorOptions(code.Language.Id);
                var theme = GetEditorTheme(code.Language.Id);
                code.Edit<object>(options, theme);
                return true;
            }
            return false;
        }

        #region Async

        protected async Task UpdateOptions(TItem item)
        {
            // New options are applied first, then the editor is diagnosed under them. IsDiagnosing
            // is not raised for this run.
            var options = GetEditorOptions(item.Code.Language.Id);
            await item.Editor.SetOptions(options);
            await item.Editor.Diagnose();
        }

        protected async Task PrepareEditContext(TItem item)
        {
            // Indentation is converted before the search, so highlights are placed on the
            // reformatted text.
            await ConvertIndentation(item.Editor, item.Code);
            await FindCriteria(item.Editor);
        }

        protected async Task ConvertIndentation(ITextEditor context, Code code)
        {
            if (context == null) return;
            if (code.Language.Capabilities.EditorKind == EditorKind.Code)
            {
                var options = GetEditorOptions(code.Language.Id);
                // A missing WhiteSpaceIndent setting counts as spaces. Only an explicit false
                // reformats the text to use tabs; when spaces are set, nothing is changed.
                var spaces = options.WhiteSpaceIndent ?? true;
                if (spaces == false)
                {
                    await context.Format(new FormatOptions() { IndentWithSpaces = false });
                }
            }
        }

        protected async Task FindCriteria(ITextEditor context)
        {
            // An absent editor or empty criteria leaves the editor as it is.
            if (context == null || !HasSearchCriteria) return;
            var criteria = m_searchCriteria.ToSearchCriteria();
            await context.Find(criteria);
        }

        /// <summary>
        /// Options and theme are applied before the content is shown. The criteria are then applied
        /// even when they are None, unlike FindCriteria.
        /// </summary>
        protected async Task PreparePreviewContext(ICode preview, IPreviewItem context)
        {
            var options = GetEditorOptions(preview.LanguageSpec);
            await context.SetOptions(options);
            var theme = GetEditorTheme(preview.LanguageSpec);
            await context.SetTheme(theme);
            await context.Preview(preview);
            var criteria = m_searchCriteria.ToSearchCriteria();
            await context.Find(criteria);
        }

        #endregion

        #region Event handlers

        protected void OnOptionsChanged(IOptionsAspect options, OptionsChangedArgs _1)
        {
            // Adapts the options Changed event to the token-taking overload, giving each change a
            // new token.
            OnOptionsChanged(options, m_optionsTokens.NextToken());
        }

        protected void OnOptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // One token is shared by every language aspect in a single collection
                        // change.
                        var token = m_optionsTokens.NextToken();
                        foreach (var add in (e.NewItems ?? Array.Empty<object>()).OfType<ILanguageOptionsAspect>())
                        {
                            OnEditorOptionsChanged(add, token);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        var token = m_optionsTokens.NextToken();
                        // Removed language options also trigger a refresh. Editors of that
                        // language are then given whatever GetEditorOptions returns without them.
                        foreach (var remove in (e.OldItems ?? Array.Empty<object>()).OfType<ILanguageOptionsAspect>())
                        {
                            OnEditorOptionsChanged(remove, token);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        var token = m_optionsTokens.NextToken();
                        var items = e.NewItems ?? Array.Empty<object>();
                        // Old entries are refreshed before new ones, so editors end with the
                        // settings that the replacement leaves in place.
                        foreach (var remove in (e.OldItems ?? Array.Empty<object>()).OfType<ILanguageOptionsAspect>())
                        {
                            OnEditorOptionsChanged(remove, token);
                        }
                        foreach (var add in items.OfType<ILanguageOptionsAspect>())
                        {
                            OnEditorOptionsChanged(add, token);
                        }
                        break;
                    }
                // Move and Reset actions, and any other action, are ignored and no editor is
                // refreshed.
                default: return;
            }
        }

        #endregion

        #endregion

    }

}
