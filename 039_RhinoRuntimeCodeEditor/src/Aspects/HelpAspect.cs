/*
 * Builds and searches a tree of help documentation. The libraries come from each language (through
 * an overridable hook) and from each registered platform, and are wrapped in library, path and
 * entry nodes that derived classes create through the abstract CreateItem overloads. Changing the
 * search term, the kind, the types-only flag or a match toggle updates the criteria and rebuilds
 * the visible tree, either after a short delay or at once. Each rebuild takes a token from the
 * shared AutoTaskLock, so the work runs one at a time and stops early once its token is cancelled.
 * Language and platform events rebuild the libraries once any exist. Stored state waits in a
 * deferred reader until LoadLibraries first builds the libraries, and until then Write passes that
 * deferred state back out unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Search = Rhino.Runtime.Code.Editor.Models.SearchCriteria;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents help documentation library aspect.
/// </summary>
/// <seealso cref="ISelectListAspect{TItem}" />
/// <seealso cref="IHelpAspect" />
public abstract class HelpAspect
	: SelectListAspect<HelpAspect.HelpItem, IHelpItem>
	, IHelpAspect
{
	#region Implementation and Interfaces

	/// <inheritdoc/>
	IHelpItem? ISelectListAspect<IHelpItem>.Selected
	{
		get => Selected;
		set
		{
			// A null value clears the selection and a HelpItem is selected as is. Any other
			// IHelpItem implementation is rejected with an exception, because the base list only
			// holds HelpItem values.
			if (value == null) { Selected = null; return; }
			if (value is HelpItem p) { Selected = p; return; }

			throw new ArgumentTypeException(nameof(Selected), typeof(HelpItem));
		}
	}

	#endregion

	/// <summary>
	/// Pushed with the refreshing progress message and then passed to Pop, which ties the removal
	/// to the same message.
	/// </summary>
	protected readonly Guid m_msgId = Guid.NewGuid();
	/// <summary>
	/// Supplies the tokens for the delayed pushes into m_history made by the Criteria setter. It is
	/// separate from Lock and is disposed together with the aspect.
	/// </summary>
	protected readonly AutoTokenSource m_historyTokens = new();
	protected readonly SearchCriteriaHistory m_history = new(20);

	/// <summary>
	/// Set by Read and consumed once by LoadLibraries after the libraries are built. While it is
	/// non-null, Write emits the deferred state instead of the live state.
	/// </summary>
	protected DeferredReaderAsync? m_deferred;
	protected ILanguagesAspect? m_languages;

	protected bool m_canSearch;
	protected bool m_isRefreshing;
	protected bool m_hasLibs;
	protected bool m_hasLegacyLibs;

	protected string m_title = string.Empty;
	protected Result m_termStatus = Result.Ok;
	/// <summary>
	/// The Criteria setter uses these two values: a refresh waits 250 ms, and the history push is
	/// given 500 ms.
	/// </summary>
	protected int m_searchDelayMilliSeconds = 250;
	protected int m_historyDelayMilliSeconds = 500;
	protected EditorLibraryKind m_filterKind = EditorLibraryKind.All;
	protected ICommand? m_prevTermCmd;
	protected ICommand? m_nextTermCmd;
	protected ICommand? m_clearSearchCmd;
	protected IToggleCommand? m_toggleMatchCmd;
	protected IToggleCommand? m_toggleWholeCmd;
	protected IToggleCommand? m_toggleRegexCmd;
	protected Search m_criteria = Search.None;
	protected MessageStack m_messages = new();

	public bool HasLibrary { get; } = true;

	/// <summary>
	/// Serializes resets, refreshes and node expansion. Its IsBusy state drives IsRefreshing
	/// through the binding in the constructor.
	/// </summary>
	protected readonly AutoTaskLock Lock = new();

	/// <summary>
	/// Subscribes to language and platform events. Dispose removes the same handlers.
	/// </summary>
	protected HelpAspect()
		: base(-1, EqualityComparer<HelpItem>.Default)
	{
		// indicate refresh
		this.Bind((bool v) => IsRefreshing = v, Lock, nameof(AutoTaskLock.IsBusy));

		// watch for loaded destinations
		RhinoCode.Languages.AwaitingLoaded += OnAwaitingLanguageLoaded;

		// watch for platform registration
		RhinoCode.Platforms.Registered += OnPlatformRegistered;
	}


	/// <inheritdoc/>
	public ILanguagesAspect? Languages
	{
		get => m_languages;
		set
		{
			// CreateLibraries reads this to get the language ordering. Changing it does not
			// rebuild the libraries by itself.
			if (m_languages == value) return;
			m_languages = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public string Title
	{
		get => m_title;
		protected set
		{
			var v = value ?? string.Empty;
			if (m_title != v)
			{
				m_title = v;
				OnPropertyChanged();
			}
		}
	}

	/// <inheritdoc/>
	public bool CanSearch
	{
		get => m_canSearch;
		protected set
		{
			if (m_canSearch != value)
			{
				m_canSearch = value;
				OnPropertyChanged();
				// The hook runs after the property notification, so the new value is already
				// visible.
				OnCanSearchChanged();
			}
		}
	}

	/// <inheritdoc/>
	public bool HasSearchCriteria => m_criteria != SearchCriteria.None;

	/// <inheritdoc/>
	public EditorLibraryKind SearchKind
	{
		get => m_filterKind;
		set
		{
			if (m_filterKind == value) return;
			m_filterKind = value;
			OnPropertyChanged();
			// A kind change only schedules a delayed refresh. The libraries themselves are not
			// recreated.
			RefreshLater(Lock.NextToken());
		}
	}

	protected bool m_typesOnly;

	/// <inheritdoc/>
	public bool IsTypesOnly
	{
		get => m_typesOnly;
		set
		{
			if (m_typesOnly == value) return;
			m_typesOnly = value;
			OnPropertyChanged();
			RefreshLater(Lock.NextToken());
		}
	}

	/// <summary>
	/// The kinds of entries searched: the search kind, without members while types only are
	/// listed.
	/// </summary>
	protected EditorLibraryKind GetFilterKind() => m_typesOnly
		? m_filterKind & ~(EditorLibraryKind.Function | EditorLibraryKind.Method | EditorLibraryKind.Property)
		: m_filterKind;

	/// <inheritdoc/>
	public SearchCriteria Criteria
	{
		get => m_criteria;
		protected set
		{
			if (m_criteria == value) return;

			// Null is stored as SearchCriteria.None. Each accepted change schedules a delayed
			// refresh with a fresh Lock token and queues a delayed history push with a fresh
			// history token.
			var c = value ?? SearchCriteria.None;
			SetCriteria(c);
			RefreshLater(Lock.NextToken());
			m_history.PushAsync(c, m_historyDelayMilliSeconds, m_historyTokens.NextToken());
		}
	}

	/// <inheritdoc/>
	public Result SearchTermStatus => m_termStatus;

	/// <inheritdoc/>
	public string? SearchTerm
	{
		get => m_criteria.SearchTerm;
		set
		{
			var t = value ?? string.Empty;
			// The setter skips only when the status is Ok and the text is unchanged. After a
			// failed term, the same text is checked again, so the status can recover.
			if (m_termStatus == Result.Ok && m_criteria.SearchTerm?.Equals(t) == true) return;

			// When TryWithSearch rejects the text, the criteria stay as they were and only the
			// status becomes a failure carrying the derived class's message.
			if (m_criteria.TryWithSearch(t, out var c))
			{
				m_termStatus = Result.Ok;
				// This goes through the Criteria setter, so typing gets the delayed refresh and a
				// history entry.
				Criteria = c;
				OnPropertyChanged();
			}
			else m_termStatus = Result.Fail(GetSearchTermErrorMessage());

			OnPropertyChanged(nameof(SearchTermStatus));
		}
	}

	/// <inheritdoc/>
	public bool HasLibraries
	{
		get => m_hasLibs;
		protected set
		{
			if (m_hasLibs != value)
			{
				m_hasLibs = value;
				OnPropertyChanged();
			}
		}
	}

	/// <inheritdoc/>
	public bool HasLegacyLibraries
	{
		get => m_hasLegacyLibs;
		set
		{
			if (m_hasLegacyLibs != value)
			{
				m_hasLegacyLibs = value;
				OnPropertyChanged();
				// Platform libraries are filtered on this flag when they are created, so a change
				// must recreate the libraries, not just refresh them.
				ResetLibraries(Lock.NextToken());
			}
		}
	}

	/// <inheritdoc/>
	public bool IsRefreshing
	{
		get => m_isRefreshing;
		protected set
		{
			if (m_isRefreshing == value) return;
			m_isRefreshing = value;
			// Shows a refreshing message while Lock is busy and removes it by m_msgId when Lock is
			// free again.
			if (m_isRefreshing) m_messages?.Push(new ProgressMessage(m_msgId, ProgressMessageKind.Refreshing));
			else m_messages?.Pop(m_msgId);
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public bool IsWholeWord
	{
		get => m_criteria.IsWholeWord;
		set
		{
			if (m_criteria.IsWholeWord == value) return;
			// Unlike SearchTerm, the toggles call SetCriteria and refresh at once. They add no
			// history entry and have no delay.
			if (m_criteria.TryWithWholeWord(value, out var c))
			{
				m_termStatus = Result.Ok;
				SetCriteria(c);
				OnPropertyChanged();
				Refresh(Lock.NextToken());
			}
			else m_termStatus = Result.Fail(GetIsWholeWordErrorMessage());
			OnPropertyChanged(nameof(SearchTermStatus));
		}
	}

	/// <inheritdoc/>
	public bool IsCaseSensitive
	{
		get => m_criteria.IsCaseSensitive;
		set
		{
			if (m_criteria.IsCaseSensitive == value) return;
			if (m_criteria.TryWithCaseSensitive(value, out var c))
			{
				m_termStatus = Result.Ok;
				SetCriteria(c);
				OnPropertyChanged();
				Refresh(Lock.NextToken());
			}
			else m_termStatus = Result.Fail(GetIsCaseSensitiveErrorMessage());
			OnPropertyChanged(nameof(SearchTermStatus));
		}
	}

	/// <inheritdoc/>
	public bool IsRegex
	{
		get => m_criteria.IsRegex;
		set
		{
			if (m_criteria.IsRegex == value) return;
			if (m_criteria.TryWithRegex(value, out var c))
			{
				m_termStatus = Result.Ok;
				SetCriteria(c);
				OnPropertyChanged();
				Refresh(Lock.NextToken());
			}
			else m_termStatus = Result.Fail(GetIsRegexErrorMessage());

			OnPropertyChanged(nameof(SearchTermStatus));
		}
	}

	/// <inheritdoc/>
	public EditorLibraryEntry? SelectedEntry => Selected is HelpEntry he ? he.Entry : default;

	/// <inheritdoc/>
	public IToggleCommand? ToggleMatchCaseCommand
	{
		get => m_toggleMatchCmd;
		set
		{
			if (m_toggleMatchCmd == value) return;
			m_toggleMatchCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public IToggleCommand? ToggleWholeWordCommand
	{
		get => m_toggleWholeCmd;
		set
		{
			if (m_toggleWholeCmd == value) return;
			m_toggleWholeCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public IToggleCommand? ToggleRegexCommand
	{
		get => m_toggleRegexCmd;
		set
		{
			if (m_toggleRegexCmd == value) return;
			m_toggleRegexCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public ICommand? PrevTermCommand
	{
		get => m_prevTermCmd;
		set
		{
			if (m_prevTermCmd == value) return;
			m_prevTermCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public ICommand? NextTermCommand
	{
		get => m_nextTermCmd;
		set
		{
			if (m_nextTermCmd == value) return;
			m_nextTermCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public ICommand? ClearSearchCommand
	{
		get => m_clearSearchCmd;
		set
		{
			if (m_clearSearchCmd == value) return;
			m_clearSearchCmd = value;
			OnPropertyChanged();
		}
	}

	/// <inheritdoc/>
	public MessageStack Messages
	{
		get => m_messages;
		set
		{
			if (m_messages == value) return;
			// A null value is replaced with an empty stack, so m_messages is never null after this
			// setter runs.
			m_messages = value ?? new();
			OnPropertyChanged();
		}
	}


	public async Task LoadLibraries()
	{
		// Once the libraries exist this returns at once, so the deferred state is replayed at most
		// once.
		if (HasLibraries) return;

		// Uses the current Lock token rather than a new one. The deferred field is cleared before
		// it is awaited, so Write stops echoing the old state and a repeated call cannot replay
		// it.
		if (await ResetLibraries(Lock.Token))
		{
			var deferred = m_deferred;
			if (deferred != null)
			{
				m_deferred = default;
				await deferred.ReadNowAsync();
			}
		}
	}

	public async Task PrevTerm()
	{
		// Moves through the history without pushing to it. SearchTerm is notified by hand because
		// SetCriteria only raises Criteria and HasSearchCriteria.
		if (m_history.TryGetPrev(out var t) &&
			m_criteria.TryWithSearch(t, out var c))
		{
			m_termStatus = Result.Ok;
			SetCriteria(c);
			OnPropertyChanged(nameof(SearchTerm));
			OnPropertyChanged(nameof(SearchTermStatus));
			await Refresh(Lock.NextToken());
		}
	}

	/// <summary>
	/// Mirrors PrevTerm in the forward direction. If the history has no next term, or the stored
	/// term is rejected, nothing changes.
	/// </summary>
	public async Task NextTerm()
	{
		if (m_history.TryGetNext(out var t) &&
			m_criteria.TryWithSearch(t, out var c))
		{
			m_termStatus = Result.Ok;
			SetCriteria(c);
			OnPropertyChanged(nameof(SearchTerm));
			OnPropertyChanged(nameof(SearchTermStatus));
			await Refresh(Lock.NextToken());
		}
	}


	public virtual void StorePrefs(IAspectPrefs prefs) { }

	public virtual void LoadPrefs(IAspectPrefs prefs) { }


	/// <summary>
	/// SelectedEntry is derived from Selected, so it must be re-announced whenever the selection
	/// changes.
	/// </summary>
	protected override void OnSelectedChanged()
	{
		base.OnSelectedChanged();
		OnPropertyChanged(nameof(SelectedEntry));
	}


	protected virtual void OnHelpLibrariesChanged() { }

	protected virtual void OnCanSearchChanged() { }


	protected async Task RefreshLater(CancellationToken token)
	{
		// If the token is cancelled during the wait, the refresh is skipped. Only a token that is
		// still live after the delay goes on to refresh.
		await Task.Delay(m_searchDelayMilliSeconds);
		if (token.IsCancellationRequested) return;
		await Refresh(token);
	}

	protected async Task Refresh(CancellationToken token)
	{
		// Waits until this token's turn on Lock. Errors from the refresh are logged rather than
		// thrown, and the token is released in finally.
		await Lock.AwaitToken(token);
		if (token.IsCancellationRequested) return;

		try
		{
			await RefreshLibraries(token);
			if (token.IsCancellationRequested) return;

			OnHelpLibrariesChanged();
		}
		catch (Exception e) { RhinoCode.Logger.Error($"Error running search | {e}"); }
		finally { Lock.Release(token); }
	}

	/// <summary>
	/// Rebuilds the top-level libraries and returns true only when the rebuild and the refresh both
	/// complete. It returns false on cancellation or on a logged error.
	/// </summary>
	protected async Task<bool> ResetLibraries(CancellationToken token)
	{
		await Lock.AwaitToken(token);
		if (token.IsCancellationRequested) return false;
		try
		{
			// While this is false, the language and platform handlers ignore their events.
			HasLibraries = false;

			// The expanded Uris are captured before m_items is reset, so they can be reapplied to
			// the new nodes after the refresh.
			var expandStates = new HelpExpanded(m_items);

			var libs = await CreateLibraries();
			if (token.IsCancellationRequested) return false;

			m_items.Reset(libs);
			HasLibraries = true;

			var res = await RefreshLibraries(token);
			if (token.IsCancellationRequested) return false;

			if (res)
			{
				// Applies the saved states to the new top-level paths and their descendants. Nodes
				// are matched by Uri.
				await SetExpandStatesAsync(expandStates, m_items.OfType<HelpLibraryPath>(), token);

				OnHelpLibrariesChanged();
			}

			return res;
		}
		catch (Exception e) { RhinoCode.Logger.Error($"Error creating help libraries | {e}"); }
		finally { Lock.Release(token); }

		return false;
	}

	protected async Task<bool> RefreshLibraries(CancellationToken token)
	{
		// With a search term, every top-level node expands its whole filtered subtree. Without
		// one, expanded nodes reload one level and collapsed nodes are reduced.
		bool hasFilter = Criteria.HasSearchTerm;
		foreach (var item in m_items.OfType<IParentOnly>())
		{
			if (hasFilter)
			{
				await item.ExpandDown(false, token);
			}
			else
			{
				if (item.Expanded) await item.ExpandOne(false, token);
				else await item.Reduce(token);
			}

			if (token.IsCancellationRequested) return false;
		}

		return true;
	}

	protected virtual async Task<HelpLibrary[]> CreateLibraries()
	{
		var libraries = Enumerable.Empty<HelpLibrary>();

		// Languages are ordered by Id, using the Languages aspect's comparer when one is set.
		// Language libraries come first and platform libraries are appended after them.
		var comparer = m_languages?.GetLanguageComparer() ?? Comparer<LanguageSpec>.Default;
		foreach (var language in RhinoCode.Languages
			.Query()
			.OrderBy(l => l.Id, comparer))
		{
			var libs = await CreateLanguageLibrariesAsync(language);
			libraries = libraries.Concat(libs);
		}

		var platformLibs = await CreatePlatformLibrariesAsync();
		libraries = libraries.Concat(platformLibs);

		return libraries.ToArray();
	}

	protected virtual async Task<HelpLibrary[]> CreatePlatformLibrariesAsync()
	{
		var libs = new List<HelpLibrary>();

		// Each platform's libraries are fetched on the thread pool. A platform that throws is
		// logged and skipped, and the remaining platforms still load.
		foreach (var platform in RhinoCode.Platforms)
		{
			try
			{
				var docs = await
					Task.Run(() => platform.GetEditorLibraries());

				foreach (var lib in docs)
				{
					// Legacy libraries are included only while HasLegacyLibraries is on.
					if (!lib.IsLegacy || m_hasLegacyLibs)
					{
						libs.Add(CreateItem(lib));
					}
				}
			}
			catch (Exception e)
			{ RhinoCode.Logger.Error($"Error creating platform {platform.Id} help | {e}"); }
		}

		return libs.ToArray();
	}

	/// <summary>
	/// The default contributes no language libraries. Derived classes override this to supply them.
	/// </summary>
	protected virtual Task<HelpLibrary[]> CreateLanguageLibrariesAsync(ILanguage language)
		=> Task.FromResult<HelpLibrary[]>(Array.Empty<HelpLibrary>());

	/// <summary>
	/// Used when replaying stored state. It pushes the criteria into the history at once and raises
	/// every search-related property, including HasLegacyLibraries, whose field ReadNow sets
	/// directly.
	/// </summary>
	protected async Task RefreshWithCriteria(
		SearchCriteria criteria,
		CancellationToken token)
	{
		SetCriteria(criteria);

		m_history.Push(criteria);

		OnPropertyChanged(nameof(SearchTerm));
		OnPropertyChanged(nameof(SearchTermStatus));
		OnPropertyChanged(nameof(HasLegacyLibraries));
		OnPropertyChanged(nameof(IsWholeWord));
		OnPropertyChanged(nameof(IsCaseSensitive));
		OnPropertyChanged(nameof(IsRegex));

		await Refresh(token);
	}

	protected async Task RefreshWithCriteria(
		SearchCriteria criteria,
		IHelpExpanded? states,
		CancellationToken token)
	{
		await RefreshWithCriteria(criteria, token);
		// Expand states are applied only after the refresh has built the nodes they refer to.
		await SetExpandStatesAsync(states, m_items, token);
	}

	/// <summary>
	/// Only stores the criteria and raises notifications. Callers choose when to refresh and
	/// whether to record history.
	/// </summary>
	protected void SetCriteria(SearchCriteria criteria)
	{
		m_criteria = criteria;
		OnPropertyChanged(nameof(Criteria));
		OnPropertyChanged(nameof(HasSearchCriteria));
	}

	protected EditorLibraryFilter GetEditorLibraryFilter()
	{
		// An empty or whitespace term matches everything. With types-only on, an empty-term filter
		// still carries the reduced kind; for example, All becomes All without Function, Method
		// and Property.
		if (string.IsNullOrWhiteSpace(m_criteria.SearchTerm))
			return m_typesOnly ? new EditorLibraryFilter(string.Empty, GetFilterKind(), IsCaseSensitive) : EditorLibraryFilter.Any;

		// normalize
		var criteria = m_criteria.ToSearchCriteria();

		// A regex filter is used only when IsRegex is set and the term parses. Otherwise the
		// normalized term is matched as plain text.
		return criteria.IsRegex && criteria.SearchTerm.TryToRegex(out var regex)
			? new EditorLibraryFilter(regex!, GetFilterKind(), IsCaseSensitive)
			: new EditorLibraryFilter(criteria.SearchTerm, GetFilterKind(), IsCaseSensitive);
	}

	protected async Task SetExpandStatesAsync(
		IHelpExpanded? states,
		IEnumerable<IHelpItem> items,
		CancellationToken token)
	{
		// Walks the tree depth-first. A node whose Uri is recorded is expanded with
		// ExpandDown(true) before its child paths are visited, so those children exist when the
		// walk recurses. With null states, nothing is expanded.
		foreach (var path in items.OfType<IHelpItem>())
		{
			if (states?.TryGetExpanded(path, out var expanded) == true && expanded)
			{
				await ((IParentOnly)path).ExpandDown(true, token);
				if (token.IsCancellationRequested) return;
			}

			await SetExpandStatesAsync(
				states,
				path.Children.OfType<HelpLibraryPath>(),
				token);
		}
	}

	protected void OnAwaitingLanguageLoaded(ILanguage awaiting)
	{
		// Before the first load there is nothing to rebuild. A language that is not ready yet is
		// watched until it becomes ready.
		if (!HasLibraries) return;

		if (awaiting.Status.IsReady)
		{
			// run on ui thread
			InvokeAsyncEvent(() => ResetLibraries(Lock.NextToken()));
		}
		else awaiting.Status.StatusChanged += OnLanguageStatusChanged;
	}

	protected void OnPlatformRegistered(IPlatform item)
	{
		// Newly registered platforms bring new libraries, so an existing tree is rebuilt on the UI
		// thread.
		if (HasLibraries)
		{
			// run on ui thread
			InvokeAsyncEvent(() => ResetLibraries(Lock.NextToken()));
		}
	}

	private void OnLanguageStatusChanged(
		ILanguage loading,
		ProgressChangedEventArgs args)
	{
		if (loading.Status.IsReady)
		{
			// The handler unsubscribes itself once the language is ready, so each waiting language
			// triggers at most one rebuild from this handler.
			loading.Status.StatusChanged -= OnLanguageStatusChanged;
			InvokeAsyncEvent(() => ResetLibraries(Lock.NextToken()));
		}
	}

	protected abstract HelpLibrary CreateItem(EditorLibrary library);

	protected abstract HelpLibrary CreateItem(
		EditorLibrary library,
		string title);

	protected abstract HelpLibraryPath CreateItem(
		EditorLibrary library,
		EditorLibraryPath path,
		HelpLibraryPath? parent);

	protected abstract HelpEntry CreateItem(
		EditorLibrary library,
		EditorLibraryEntry entry,
		HelpLibraryPath? parent);

	protected abstract string GetSearchTermErrorMessage();
	protected abstract string GetIsWholeWordErrorMessage();
	protected abstract string GetIsCaseSensitiveErrorMessage();
	protected abstract string GetIsRegexErrorMessage();

	protected abstract void InvokeEvent(Action action);

	protected abstract void InvokeAsyncEvent(Action action);

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Removes the handlers added in the constructor, then disposes both token sources.
			RhinoCode.Languages.AwaitingLoaded -= OnAwaitingLanguageLoaded;

			RhinoCode.Platforms.Registered -= OnPlatformRegistered;

			m_historyTokens.Dispose();
			Lock.Dispose();
		}

		base.Dispose(disposing);
	}


	public override void Read(IReader reader)
	{
		base.Read(reader);
		// The base data is read at once, while the rest is held until LoadLibraries can apply it
		// to real nodes.
		m_deferred = new DeferredReaderAsync(this, reader);
	}

	public virtual async Task<bool> ReadNow(IReader reader)
	{
		// set defaults
		var criteria = SearchCriteria.None;

		// basic
		if (reader.TryReadBoolean("hasLegacyLibs", out var hasLegacyLibs)) m_hasLegacyLibs = hasLegacyLibs;
		// A missing key leaves the criteria at None. The legacy flag is written to the field, so
		// no library reset is triggered here.
		if (reader.TryRead<SearchCriteria>("criteria", out var storedCriteria)) criteria = storedCriteria;
		if (reader.TryRead<HelpExpanded>("tree", out var expanded))
		{
			await RefreshWithCriteria(
				criteria,
				expanded,
				Lock.NextToken());
		}
		else
		{
			await RefreshWithCriteria(
				criteria,
				Lock.NextToken());
		}

		return true;
	}

	public override void Write(IWriter writer)
	{
		// can only serialize deferred state
		if (m_deferred is DeferredBase<IDeferredAsync> deferred)
		{
			deferred.Write(writer);
			return;
		}

		base.Write(writer);

		// Only non-default values are written. The tree record holds the Uris of expanded items
		// taken from m_items itself.
		if (HasLegacyLibraries)
			writer.WriteBoolean("hasLegacyLibs", HasLegacyLibraries);

		if (HasSearchCriteria)
			writer.Write<SearchCriteria>("criteria", Criteria);

		var states = new HelpExpanded(m_items);
		if (states.Count > 0) writer.Write<HelpExpanded>("tree", states);
	}


	// can be passed as object

	public abstract class HelpItem
		: Expandable
		, IHelpItem
	{
		public EditorLibrary Library { get; }

		public string Title
		{
			get => m_title;
			protected set
			{
				var v = value ?? string.Empty;
				if (m_title != v)
				{
					m_title = v;
					OnPropertyChanged();
				}
			}
		}

		public string Description
		{
			get => m_descr;
			protected set
			{
				var v = value ?? string.Empty;
				if (m_descr != v)
				{
					m_descr = v;
					OnPropertyChanged();
				}
			}
		}

		public Uri Uri { get; }

		/// <summary>
		/// Null for top-level libraries.
		/// </summary>
		IHelpItem IHelpItem.Parent => m_parent;
		public HelpItem Parent => m_parent;


		IEnumerable<IHelpItem> IHelpItem.Children => m_childs;
		public IEnumerable<HelpItem> Children => m_childs;

		protected readonly HelpAspect m_model;
		protected readonly List<HelpItem> m_childs = new();
		protected string m_title = string.Empty;
		protected string m_descr = string.Empty;
		protected HelpItem? m_parent;

		public HelpItem(HelpAspect model, EditorLibrary library, Uri uri)
		{
			m_model = model;
			Library = library;
			Uri = uri;
		}

		/// <summary>
		/// Each child is disposed before the list is cleared. Because a child's Dispose drops its
		/// own children, the whole subtree is released.
		/// </summary>
		protected void DropChildren()
		{
			m_childs.ForEach(c => c.Dispose());
			m_childs.Clear();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_parent = null;
				DropChildren();
			}

			base.Dispose(disposing);
		}
	}

	public abstract class HelpLibraryPath
		: HelpItem
		, IHelpLibraryPath
		, IParentOnly
	{
		public EditorLibraryPath Path { get; }
		public bool PassedFilter
		{
			get => m_passedFilter;
			protected set
			{
				if (m_passedFilter != value)
				{
					m_passedFilter = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// A node counts as passing the filter until an expansion finds that it has no children.
		/// </summary>
		protected const bool DEFAULT_USE_FILTER = true;
		protected bool m_passedFilter = DEFAULT_USE_FILTER;
		/// <summary>
		/// Set when ExpandDown built a filtered subtree, so TryExpand can reveal that subtree
		/// without asking the library again.
		/// </summary>
		protected bool m_hasExpandedTree;

		protected HelpLibraryPath(HelpAspect model, EditorLibrary library)
			: base(model, library, library.Base)
		{
			m_isExpandable = true;

			// The root node takes its path and title from the library root, and its Uri from the
			// library base.
			Path = library.GetRootPath();
			Title = Path.Title;
		}

		protected HelpLibraryPath(
			HelpAspect model,
			EditorLibrary library,
			EditorLibraryPath path)
			: base(model, library, path.Uri)
		{
			m_isExpandable = true;

			Path = path;
			Title = Path.Title;
		}

		protected HelpLibraryPath(
			HelpAspect model,
			EditorLibrary library,
			EditorLibraryPath path,
			HelpLibraryPath? parent) : this(model, library, path)
		{
			m_parent = parent;
		}


		bool IParentOnly.Expanded => Expanded;

		// called by the owner column only to expand the entire tree
		// the visualizer should only call this to expand when filtering;
		// otherwise, it is responsible for calling the other methods
		// that expand the next level and reduce the tree
		async Task IParentOnly.ExpandDown(bool setExpanded, CancellationToken token)
		{
			// With a search term, the library is expanded with the current filter and the child
			// paths are built recursively. Afterwards PassedFilter, IsExpandable and Expanded all
			// follow whether any children remain; for example, a library with no matches ends up
			// neither passing nor expandable.
			var hasFilter = m_model.Criteria.HasSearchTerm;

			bool hasChilds;
			if (hasFilter)
			{
				var filter = m_model.GetEditorLibraryFilter();
				hasChilds = await ExpandPath(Library, Path, filter, token);
			}
			else
			{
				hasChilds = await ExpandPath(Library, Path, token);
			}

			if (token.IsCancellationRequested) return;

			if (hasChilds)
			{
				await AdoptDown(hasFilter, false, token);
				if (token.IsCancellationRequested) return;
			}
			else DropChildren();

			// get the has children state
			var hasChildItems = m_childs.Count > 0;

			// set states
			m_hasExpandedTree = hasChildItems && hasFilter;
			PassedFilter = hasChildItems;
			if (setExpanded || Expanded) SetExpanded(hasChildItems);
			IsExpandable = hasChildItems;
		}

		// should be called anytime the visualizer opens a node
		async Task IParentOnly.ExpandOne(bool setExpanded, CancellationToken token)
		{
			// Loads one unfiltered level and clears m_hasExpandedTree, because no filtered subtree
			// remains.
			var hasChilds = await ExpandPath(Library, Path, token);
			if (token.IsCancellationRequested) return;

			if (hasChilds)
			{
				await AdoptDown(false, false, token);
				if (token.IsCancellationRequested) return;
			}
			else DropChildren();

			// get the has children state
			var hasChildItems = m_childs.Count > 0;

			// set states
			m_hasExpandedTree = false;
			PassedFilter = hasChildItems;
			if (setExpanded || Expanded) SetExpanded(hasChildItems);
			IsExpandable = hasChildItems;
		}

		// used when there's a search query - for the visualizer only
		async Task IParentOnly.Reduce(CancellationToken token)
		{
			// Children are dropped only when the library reduce succeeds. The node is always left
			// collapsed, passing and expandable, so it can be opened again.
			var canReduce = await ReducePath(Library, Path, token);
			if (token.IsCancellationRequested) return;

			if (canReduce) DropChildren();

			// set states
			m_hasExpandedTree = false;
			Expanded = false;
			PassedFilter = true;
			IsExpandable = true;
		}

		// may be called by api and or visualizer to expand if there are children
		// but has no effect if there's a filter
		public Task TryToggleExpand()
		{
			// Does nothing for a node that is not expandable.
			if (IsExpandable)
			{
				if (Expanded) return TryReduce();
				else return TryExpand();
			}

			return Task.CompletedTask;
		}

		// may be called by api and the visualizer when parent is in scope
		public async Task TryExpand()
		{
			// Takes a new token and waits for its turn on Lock. When ExpandDown has already built
			// the filtered subtree, it only marks the children and this node expanded.
			var token = await m_model.Lock.AwaitNewToken();
			try
			{
				if (m_hasExpandedTree && !Expanded)
				{
					m_hasExpandedTree = false;
					SetExpanded(Children);
					SetExpanded(true);
					return;
				}

				bool hasChilds;
				// Otherwise it loads one level, filtered while a search term is set, and adopts
				// the direct children without recursing.
				if (m_model.Criteria.HasSearchTerm)
				{
					var filter = m_model.GetEditorLibraryFilter();
					hasChilds = await ExpandPath(Library, Path, filter, token);
				}
				else
				{
					hasChilds = await ExpandPath(Library, Path, token);
				}

				if (token.IsCancellationRequested) return;

				if (hasChilds) AdoptChildren();
				else DropChildren();

				// set children expanded
				SetExpanded(m_childs.Count > 0);
			}
			finally { m_model.Lock.Release(token); }
		}

		// may be called by api and the visualizer when parent is in scope
		public async Task TryReduce()
		{
			var token = await m_model.Lock.AwaitNewToken();
			try
			{
				// Uses the same lock discipline as TryExpand. If ReducePath fails, the children
				// are kept, but the node still collapses.
				var canReduce = await ReducePath(Library, Path, token);
				if (token.IsCancellationRequested) return;

				if (canReduce) DropChildren();

				// set states
				m_hasExpandedTree = false;
				Expanded = false;
			}
			finally { m_model.Lock.Release(token); }
		}

		// always works; ignores children when filter is set
		protected async Task AdoptDown(
			bool isFiltered,
			bool setExpanded,
			CancellationToken token)
		{
			// The replacement children are built before the old ones are disposed, so a
			// cancellation part-way through returns with the old children still in place. Child
			// paths come first, then entries.
			var childs = new List<HelpItem>();
			foreach (var path in Path.Paths)
			{
				var item = m_model.CreateItem(Library, path, this);
				childs.Add(item);

				if (isFiltered)
				{
					// In a filtered build, each child path adopts its own children from the Paths
					// and Entries already loaded, and marks itself expanded if it has any.
					await item.AdoptDown(isFiltered, true, token);
					if (token.IsCancellationRequested) return;
				}
			}

			foreach (var entry in Path.Entries)
			{
				var item = m_model.CreateItem(Library, entry, this);
				childs.Add(item);
			}

			DropChildren();

			if (childs.Any()) m_childs.AddRange(childs);

			if (setExpanded)
			{
				// Expanded follows whether any children were adopted.
				var expanded = m_childs.Count > 0;
				Expanded = expanded;
			}
		}

		// respect if there's children
		protected void AdoptChildren()
		{
			// Builds only the direct children: paths first, then entries.
			var childs = new List<HelpItem>();
			foreach (var path in Path.Paths)
			{
				var item = m_model.CreateItem(Library, path, this);
				childs.Add(item);
			}

			foreach (var entry in Path.Entries)
			{
				var item = m_model.CreateItem(Library, entry, this);
				childs.Add(item);
			}

			DropChildren();

			if (childs.Any()) m_childs.AddRange(childs);
		}

		protected async Task<bool> ExpandPath(
			 EditorLibrary library,
			 EditorLibraryPath path,
			 CancellationToken token)
		{
			// Returns true only when Expand completes and the token is still live. A thrown error
			// is logged and returns false, which makes callers drop the node's children.
			try
			{
				await library.Expand(path, token);
				return !token.IsCancellationRequested;
			}
			catch (Exception e) { RhinoCode.Logger.Error($"Error expanding library path | {e}"); }

			return false;
		}

		protected async Task<bool> ExpandPath(
			EditorLibrary library,
			EditorLibraryPath path,
			EditorLibraryFilter filter,
			CancellationToken token)
		{
			try
			{
				await library.Expand(path, filter, token);
				return !token.IsCancellationRequested;
			}
			catch (Exception e) { RhinoCode.Logger.Error($"Error expanding library path with filter | {e}"); }

			return false;
		}

		protected async Task<bool> ReducePath(
			EditorLibrary library,
			EditorLibraryPath path,
			CancellationToken token)
		{
			try
			{
				// Reduce takes no token, so cancellation is checked only after the reduce has
				// finished.
				await library.Reduce(path);
				return !token.IsCancellationRequested;
			}
			catch (Exception e) { RhinoCode.Logger.Error($"Error reducing library path | {e}"); }

			return false;
		}
	}

	public abstract class HelpLibrary
		: HelpLibraryPath
		, IHelpLibrary
	{
		protected HelpLibrary(HelpAspect model, EditorLibrary library) : base(model, library)
		{
			m_isExpandable = true;

			// Replaces the root path's title, which the base constructor set, with the library
			// name.
			Title = library.Name;
		}

		protected HelpLibrary(
			HelpAspect model,
			EditorLibrary library,
			string title) : base(model, library)
		{
			m_isExpandable = true;
			// Uses a title chosen by the derived class instead of the library name.
			Title = title;
		}
	}

	public abstract class HelpEntry
		: HelpItem
		, IHelpEntry
	{
		public EditorLibraryEntry Entry { get; }

		protected HelpEntry(
			HelpAspect model,
			EditorLibrary library,
			EditorLibraryEntry entry,
			HelpLibraryPath? parent)
			: base(model, library, entry.Uri)
		{
			m_parent = parent;
			// Entries are leaves. They never expand and only come from a parent path's Entries.
			m_isExpandable = false;

			Entry = entry;
			// The entry's Uri, passed to the base constructor, is what HelpExpanded would match
			// on.
			Title = Entry.Title;
		}
	}



	// cannot be passed as object
	protected class HelpExpanded
		: IHelpExpanded
	{
		public int Count => m_paths.Count;

		/// <summary>
		/// Uris of the items that were expanded when this record was built or read.
		/// </summary>
		protected readonly List<Uri> m_paths = new();

		// for serialization
		[DataConstructor]
		public HelpExpanded() { }

		/// <summary>
		/// Records only the items passed in. Children of those items are not visited.
		/// </summary>
		public HelpExpanded(IEnumerable<IHelpItem> items)
		{
			// gather expanded states by path
			foreach (var e in items.Where(i => i.Expanded))
				m_paths.Add(e.Uri);
		}

		public bool TryGetExpanded(IHelpItem item, out bool expanded)
		{
			// Returns the same value it outputs: true when the item's Uri equals a recorded Uri,
			// found by a linear scan.
			return expanded = m_paths.Any(s => s.Equals(item.Uri));
		}

		public void Read(IReader reader)
		{
			// Keeps the current paths when the stored array is absent.
			if (reader.TryReadUriArray("paths", out var v))
			{
				m_paths.Clear();
				m_paths.AddRange(v);
			}
		}

		public void Write(IWriter writer)
		{
			// Writes nothing when no path is recorded.
			if (m_paths.Count > 0)
				writer.WriteUriArray("paths", m_paths);
		}
	}
	
	/// <summary>
	/// Lets HelpAspect drive expansion and reduction through explicit implementations that stay out
	/// of HelpLibraryPath's public members.
	/// </summary>
	protected interface IParentOnly
	{
		bool Expanded { get; }
		Task ExpandDown(bool setExpanded, CancellationToken token);
		Task ExpandOne(bool setExpanded, CancellationToken token);
		Task Reduce(CancellationToken token);
	}
}
