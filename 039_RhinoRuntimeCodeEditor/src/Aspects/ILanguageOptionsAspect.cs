#pragma warning disable CS1591

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	//
	// Group...Aspects
	//

	/// <summary>
	/// Represents an aspect over <see cref="EditorOptions"/> for a language.
	/// </summary>
	[GroupOrder(2)]
	public interface ILanguageOptionsAspect : IEditorOptionsAspect
	{
		/// <summary>
		/// The language these options belong to; IOptionsAspect looks up language groups by
		/// LanguageSpec in Adopt, TryFind, TryDrop and Adopts.
		/// </summary>
		LanguageSpec LanguageSpec { get; }
		/// <summary>
		/// The search-path list for this language; its own Bind accepts an ILanguageOptionsAspect,
		/// so this property and that Bind describe a two-way link.
		/// </summary>
		IModuleSearchPathsAspect SearchPathsAspect { get; }

		/// <summary>
		/// Takes the same IGeneralOptionsAspect type that IOptionsAspect exposes as
		/// GeneralOptionsAspect.
		/// </summary>
		void Bind(IGeneralOptionsAspect generals);

		/// <summary>
		/// These six commands share their names with the search-path operations on
		/// IModuleSearchPathsAspect, such as Add, RemoveSelected, MoveSelectedUp and
		/// MoveSelectedDown.
		/// </summary>
		ICommand AddSearchPathCommand { get; }
		ICommand RemoveSearchPathCommand { get; }
		ICommand MoveSearchPathUpCommand { get; }
		ICommand MoveSearchPathDownCommand { get; }
		ICommand RevealSearchPathCommand { get; }
		ICommand CopySearchPathCommand { get; }
	}

	//
	// General...Aspects
	//

	public interface ILanguagesAspect : IListAspect<ILanguage>, IAspectWithPrefs
	{
		bool HasErrors { get; }

		MessageStack Messages { get; set; }

		/// <summary>
		/// Maps each requested spec to a resolved identity, returned as a sequence rather than a
		/// single value.
		/// </summary>
		IEnumerable<LanguageIdentity> GetResolvedLanguageIds(IEnumerable<LanguageSpec> specs);

		IEnumerable<LanguageSpec> GetKnownLanguageSpecs();
		IEnumerable<ILanguage> GetKnownLanguages();

		/// <summary>
		/// Supplies the ordering used to sort LanguageSpec values.
		/// </summary>
		IComparer<LanguageSpec> GetLanguageComparer();

		bool IsWatchingLanguages { get; }
		IEnumerable<ILanguage> GetWatchingLanguages();

		/// <summary>
		/// Every Watch and Wait method below comes in a pair: one overload takes an extra
		/// ILanguageQueryResponderAsync and the other does not. Each returns a Task&lt;bool&gt;.
		/// </summary>
		Task<bool> WatchLanguageReadyAsync(IEnumerable<LanguageSpec> specs);
		Task<bool> WatchLanguageReadyAsync(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder);

		/// <summary>
		/// The Wait overloads accept the languages as a project, a single code, a list of specs or
		/// one spec.
		/// </summary>
		Task<bool> WaitLanguageReadyAsync(IProject project);
		Task<bool> WaitLanguageReadyAsync(IProject project, ILanguageQueryResponderAsync responder);

		Task<bool> WaitLanguageReadyAsync(ICode icode);
		Task<bool> WaitLanguageReadyAsync(ICode icode, ILanguageQueryResponderAsync responder);

		Task<bool> WaitLanguageReadyAsync(IEnumerable<LanguageSpec> specs);
		Task<bool> WaitLanguageReadyAsync(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder);

		Task<bool> WaitLanguageReadyAsync(LanguageSpec spec);
		Task<bool> WaitLanguageReadyAsync(LanguageSpec spec, ILanguageQueryResponderAsync responder);

		/// <summary>
		/// A responder can also be held on the aspect itself, besides being passed per call.
		/// </summary>
		ILanguageQueryResponderAsync LanguageQueryResponder { get; set; }
		WithResponder WithLanguageQueryResponder(ILanguageQueryResponderAsync responder);

		string GetLanguageIdentifier(LanguageIdentity id);
		string GetLanguageName(LanguageSpec spec);
	}

	/// <summary>
	/// The non-generic library contract: lookups follow the Try pattern, returning false and
	/// passing the item back through an out parameter.
	/// </summary>
	public interface ILibraryAspect : IAspectWithPrefs
	{
		string Title { get; }

		bool HasErrors { get; }

		MessageStack LibraryMessages { get; set; }

		bool HasLibrary { get; }
		bool IsLibraryChanging { get; }

		bool WatchLibrary { get; set; }

		/// <summary>
		/// TryGetFirstSelected yields one item, while TryGetSelected yields the whole selection as
		/// a sequence.
		/// </summary>
		bool TryGetFirstSelected(out ILibraryItem selected);
		bool TryGetSelected(out IEnumerable<ILibraryItem> selected);

		/// <summary>
		/// An item can be looked up by library path, by code or by Guid.
		/// </summary>
		bool TryFind(ILibraryPath path, out ILibraryItem item);
		bool TryFind(ICode code, out ILibraryItem item);
		bool TryFind(Guid id, out ILibraryItem item);

		bool HasSelected { get; }
		ILibraryPath SelectedPath { get; }
		ICode SelectedCode { get; }

		/// <summary>
		/// Preview is settable directly, or filled by TryPreviewSelected and TryPreview.
		/// </summary>
		ICode Preview { get; set; }

		bool TryPreviewSelected();
		bool TryPreview(ILibraryItem item);
		void UnSelect();

		Task<ILibraryShelf> GetBaseShelf();

		Task<ILibraryPath[]> GetPaths();
		Task<ICode[]> GetCodes();

		/// <summary>
		/// Walks the library with a visitor; the CancellationToken lets a caller stop a long walk.
		/// </summary>
		Task Visit(ILibraryVisitor visitor, CancellationToken token);
	}

	/// <summary>
	/// Narrows every lookup to TItem. Because TryFind(path, out ILibraryItem) and TryFind(path, out
	/// TItem) both exist, the type of the caller's out variable picks the overload.
	/// </summary>
	public interface ILibraryAspect<TItem> : ILibraryAspect
		where TItem : ILibraryItem
	{
		bool TryGetFirstSelected(out TItem selected);
		bool TryGetSelected(out IEnumerable<TItem> selected);

		bool TryFind(ILibraryPath path, out TItem item);
		bool TryFind(ICode code, out TItem item);
		bool TryFind(Guid id, out TItem item);

		/// <summary>
		/// The items as a read-only, observable list typed to TItem.
		/// </summary>
		IListAspect<TItem> Items { get; }

		Task<bool> Reload();
	}

	/// <summary>
	/// Holds the library filter state: a language filter, a search term, a flag for enumerating
	/// unknowns and a collection of extra filters. Each has a Has… or Can… query next to it.
	/// </summary>
	public interface ILibraryFiltersAspect : IAspect
	{
		bool IsFiltering { get; }

		bool HasLanguageFilter { get; }
		LanguageSpec LanguageFilter { get; set; }

		bool CanEnumerateUnknowns { get; }
		bool EnumerateUnknowns { get; set; }

		bool HasSearchTerm { get; }
		string SearchTerm { get; set; }

		ICollection<LibraryAspectFilter> Filters { get; }

		/// <summary>
		/// Visits and Passes both answer per path or per code, while Filter applies to whole
		/// sequences.
		/// </summary>
		bool Visits(ILibraryPath path);
		bool Visits(ICode code);

		/// <summary>
		/// Try-pattern access to the combined filter as an ILibraryFilter.
		/// </summary>
		bool TryGetFilter(out ILibraryFilter filter);

		IEnumerable<ILibraryPath> Filter(IEnumerable<ILibraryPath> paths);
		IEnumerable<ICode> Filter(IEnumerable<ICode> codes);

		bool Passes(ILibraryPath path);
		bool Passes(ICode code);

		void Reset();
	}

	//
	// List...Aspects
	//

	public interface ILibraryItem : IExpandable
	{
		/// <summary>
		/// A node in a library tree, linked upward through Parent and downward through Children.
		/// </summary>
		LanguageSpec LanguageSpec { get; }

		string Title { get; }
		Uri Uri { get; }

		bool IsSelected { get; set; }

		ILibraryItem Parent { get; }
		IEnumerable<ILibraryItem> Children { get; }

		/// <summary>
		/// An item exposes either a path or a code, and each TryGet overload reports whether that
		/// form is present.
		/// </summary>
		bool TryGet(out ILibraryPath path);
		bool TryGet(out ICode code);

		/// <summary>
		/// Expanding and reducing are asynchronous, so callers await them.
		/// </summary>
		Task TryToggleExpand();
		Task TryExpand();
		Task TryReduce();
	}

	/// <summary>
	/// A mutable list that raises collection and property change notifications; the extra members
	/// add batch, replace and move operations on top of IList&lt;T&gt;.
	/// </summary>
	public interface IListAspectList<T>: IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		/// <summary>
		/// Index checks that report out-of-range positions with a bool instead of going through the
		/// IList&lt;T&gt; indexer.
		/// </summary>
		bool ContainsIndex(int index);

		bool TryGetItemAt(int index, out T item);

		void ForEach(Action<T> action);
		void AddMany(IEnumerable<T> items);
		void Replace(T oldItem, T newItem);
		/// <summary>
		/// Replaces an item and places the new one at newIndex in one call.
		/// </summary>
		void ReplaceMove(T oldItem, T newItem, int newIndex);
		void ReplaceAny(T newItem);
		void ReplaceAny(IEnumerable<T> items);
		void Move(int oldIndex, int newIndex);
		void RemoveMany(IEnumerable<T> items);
		void RemoveAny();
		/// <summary>
		/// Reset comes in three forms: with no argument, with one new item or with a sequence of
		/// items.
		/// </summary>
		void Reset();
		void Reset(T newItem);
		void Reset(IEnumerable<T> items);
	}

	/// <summary>
	/// A read-only view. T is declared out because it only appears in return positions, so an
	/// IListAspect&lt;IProjectItem&gt; can be used where an IListAspect&lt;ILibraryItem&gt; is
	/// expected.
	/// </summary>
	public interface IListAspect<out T> : IAspect, INotifyCollectionChanged
	{
		bool HasItems { get; }
		int Count { get; }

		IEnumerable<T> GetItems();
		T GetItemAt(int index);

		/// <summary>
		/// Gives an untyped view of the items for callers that do not know T.
		/// </summary>
		IEnumerable<object> CastEnumerableOfObject();
		IEnumerable<T> CastEnumerable();
	}

	//
	// Menu...Aspects
	//

	public interface IMenu: IBinder
	{
		bool Visible { get; set; }
	}

	/// <summary>
	/// A list of menus that can also be added to or inserted into, with group menus found by string
	/// id.
	/// </summary>
	public interface IMenuBarAspect : IListAspect<IMenu>, IAspectWithPrefs
	{
		bool TryGetGroup(string id, out IGroupMenu menu);

		void Add(IMenu menu);
		void Insert(int index, IMenu menu);
	}

	//
	// Message...Aspects
	//

	public interface IMessageTipAspect : ITipAspect
	{
		bool IsShowingMessage { get; }

		MessageStack Messages { get; set; }
	}

	//
	// ModuleSearchPaths...Aspects
	//

	public interface IModuleSearchPathsAspect : IChoiceListAspect<Uri>
	{
		ITipAspect Tip { get; }

		bool Enabled { get; set; }

		bool Contains(Uri path);

		void Bind(ILanguageOptionsAspect options);

		/// <summary>
		/// Takes the whole path sequence in one call, while Add takes a single path.
		/// </summary>
		void Set(IEnumerable<Uri> paths);

		void Add(Uri path);
		void RemoveSelected();
		void MoveSelectedUp();
		void MoveSelectedDown();
		/// <summary>
		/// Pending edits are committed by ApplyChanges, skipped by Skip or reset by Reset.
		/// </summary>
		void ApplyChanges();
		void Skip();
		void Reset();
	}

	//
	// Options...Aspects
	//

	public interface IOptionsAspect : IChoiceListAspect<IOptionsGroupAspect>, IAspectWithPrefs
	{
		string Title { get; }

		bool? ShowWhiteSpaces { get; set; }
		bool? ShowLineNumbers { get; set; }
		bool? ShowMiniMap { get; set; }
		bool? ShowWordBasedCompletion { get; set; }
		bool? ShowNestedCompletion { get; set; }
		bool? ShowSnippetsCompletion { get; set; }

		IGeneralOptionsAspect GeneralOptionsAspect { get; }
		IKeyOptionsAspect KeyOptionsAspect { get; }

		/// <summary>
		/// Adopt returns the options group for a spec; TryFind only looks one up, TryDrop removes
		/// one and Adopts tests whether one exists.
		/// </summary>
		ILanguageOptionsAspect Adopt(LanguageSpec spec);

		bool TryFind(LanguageSpec spec, out ILanguageOptionsAspect options);

		bool TryDrop(LanguageSpec spec);

		bool Adopts(LanguageSpec spec);

		event AspectEventHandler<IOptionsAspect, OptionsChangedArgs> Changed;

		/// <summary>
		/// Editor options and theme are resolved per language spec.
		/// </summary>
		EditorOptions GetEditorOptions(LanguageSpec spec);
		EditorTheme GetEditorTheme(LanguageSpec spec);

		/// <summary>
		/// The same Apply/Reset/Skip trio that each IOptionsGroupAspect declares.
		/// </summary>
		void ApplyChanges();
		void ResetChanges();
		void SkipChanges();

		/// <summary>
		/// Read-only here, while IOptionsGroupAspect lets its MessageStack be replaced.
		/// </summary>
		MessageStack Messages { get; }
	}

	public interface IOptionsGroupAspect : IAspectWithPrefs
	{
		string Title { get; }

		event AspectEventHandler<IOptionsGroupAspect, OptionsChangedArgs> Changed;

		/// <summary>
		/// HasChanges tells whether the trio below has anything pending.
		/// </summary>
		bool HasChanges { get; }

		void ApplyChanges();
		void ResetChanges();
		void SkipChanges();

		MessageStack Messages { get; set; }
	}

	//
	// PackageAdd...Aspects
	//

	public interface IPackageAddAspect : IAspectWithPrefs
	{
		string Title { get; }
		ITipAspect Tip { get; }

		ILanguage Language { get; }

		IPackageSpecAspect PackageSpecAspect { get; }

		bool IsValid { get; }
		bool IsBusy { get; }
		bool IsInsertingReferences { get; }
		bool IsInsertingReferencesOptional { get; }

		/// <summary>
		/// Web-connection status is tracked between the BeginWatchingWebConnection and
		/// EndWatchingWebConnection calls.
		/// </summary>
		WebConnectionStatus WebConnectionStatus { get; }
		void BeginWatchingWebConnection();
		void EndWatchingWebConnection();

		AddActionKind AddActionKind { get; }

		Task AddPackages();
		/// <summary>
		/// This overload reports progress through an IProgress&lt;ProgressReport&gt;.
		/// </summary>
		Task AddPackages(IProgress<ProgressReport> progress);

		/// <summary>
		/// TParent has no constraint, so any parent object can be passed.
		/// </summary>
		void OpenLibraryFile<TParent>(TParent parent);

		MessageStack Messages { get; set; }
	}

	//
	// PackageSpec...Aspects
	//

	public interface IPackageSpecAspect : IAspectWithPrefs
	{
		ITipAspect Tip { get; }
		bool IsValid { get; }

		/// <summary>
		/// Environment choices, package candidates and query options used by the package search.
		/// </summary>
		IChoiceListAspect<EnvironsChoice> Environs { get; }

		bool TryGetCurrentEnvirons(out EnvironsChoice choice);
		/// <summary>
		/// This overload also returns the PackageSpecDirective array for the current environment.
		/// </summary>
		bool TryGetCurrentEnvirons(out EnvironsChoice choice, out PackageSpecDirective[] directives);

		Result SearchTermStatus { get; }
		string SearchTerm { get; }
		bool HasSearchTerm { get; }

		IChoiceListAspect<IPackageInfo> Candidates { get; }

		EnvironQueryOptions QueryOptions { get; }

		QueryState QueryStatus { get; }

		/// <summary>
		/// Runs the search asynchronously; QueryStatus holds its QueryState.
		/// </summary>
		Task Query();

		bool TryGetCurrentCandidate(out IPackageInfo candidate);

		bool TryGetCurrentConnection(out IEnvironConnection connection);
		/// <summary>
		/// Connections can be fetched for the current choice or a given one, and all of them
		/// released with DropConnections.
		/// </summary>
		bool TryGetConnection(EnvironsChoice choice, out IEnvironConnection connection);

		void DropConnections();

		MessageStack Messages { get; set; }
	}

	/// <summary>
	/// Internal, so only code in the same assembly can implement or call it.
	/// </summary>
	internal interface IParentOnly
	{
		IProject Project { get; set; }
		void Apply();
		void Reset();
	}

	//
	// Preview...Aspects
	//

	public interface IPreviewAspect : IAspect
	{
		/// <summary>
		/// Codes and Help are settable sources; each has a Has… query for its preview and an
		/// IsViewing… query for which one is shown.
		/// </summary>
		ICodesAspect Codes { get; set; }
		IHelpAspect Help { get; set; }

		bool HasCodePreview { get; }
		bool HasHelpPreview { get; }

		bool IsViewingCode { get; }
		bool IsViewingHelp { get; }

		PreviewSource PreviewSource { get; }

		bool IsViewing { get; set; }

		ICode Code { get; }

		EditorLibraryEntry HelpEntry { get; }
		EditorLibraryCard HelpCard { get; }

		void Clear();
	}

	//
	// PreviewItem...Aspects
	//

	public interface IPreviewItem : IDisposable
	{
		/// <summary>
		/// Returns the underlying widget as TWidget; the class constraint limits TWidget to
		/// reference types.
		/// </summary>
		TWidget GetWidget<TWidget>()
			where TWidget: class;

		/// <summary>
		/// Every editor operation on a preview item is asynchronous, returning a Task.
		/// </summary>
		Task SetOptions(EditorOptions options);
		Task SetTheme(EditorTheme theme);

		Task Preview(ICode code);

		Task Goto(TextPosition position);
		Task<TextPosition> GetPosition();

		Task<string> GetSelected();
		Task SelectAll();

		/// <summary>
		/// Find takes search criteria, GotoFind jumps to a position and ClearFind removes the
		/// search.
		/// </summary>
		Task Find(TextSearchCriteria criteria);
		Task GotoFind(TextPosition position);
		Task ClearFind();

		Task ZoomIn();
		Task ZoomOut();
		Task ZoomReset();

		Task FoldAll();
		Task UnfoldAll();

		/// <summary>
		/// Folds or unfolds at the given numeric level.
		/// </summary>
		Task FoldLevel(int level);
		Task UnfoldLevel(int level);

		Task FoldRegions();
		Task UnfoldRegions();

		Task Clear();
	}

	//
	// Problem...Aspects
	//

	public interface IProblemItem : IBinder
	{
		Diagnostic Diagnostic { get; }

		string Title { get; }
	}

	public interface IProblemsAspect : ISelectListAspect<IProblemItem>, IAspectWithPrefs
	{
		string Title { get; }

		/// <summary>
		/// The codes whose diagnostics this problem list draws from.
		/// </summary>
		ICodesList Codes { get; set; }

		bool IsDiagnosing { get; }

		bool HasErrors { get; }

		/// <summary>
		/// Toggle commands for warning and info entries.
		/// </summary>
		IToggleCommand ToggleWarningsCommand { get; set; }
		IToggleCommand ToggleInfosCommand { get; set; }
	}

	//
	// ProjectCode...Aspects
	//

	public interface IProjectCodeAspect : IAspectWithPrefs
	{
		string Title { get; }

		LanguageSpec LanguageSpec { get; }

		MessageStack Messages { get; }

		IProject Project { get; }

		bool IsModified { get; }

		/// <summary>
		/// CanApply reports whether Apply may run; Apply returns the resulting ProjectCode.
		/// </summary>
		bool CanApply { get; }
		ProjectCode Apply();

		/// <summary>
		/// Exposure, ImageSet, Name and Uri each have a matching IMessageTipAspect for their
		/// messages.
		/// </summary>
		ProjectCodeExposure Exposure { get; set; }
		IMessageTipAspect ExposureTip { get; }

		SvgSet ImageSet { get; set; }
		IMessageTipAspect ImageSetTip { get; }

		bool HasName { get; }
		string Name { get; set; }

		IMessageTipAspect NameTip { get; }

		bool IsRelinked { get; }
		Uri Uri { get; }
		IMessageTipAspect UriTip { get; }

		ICommand RelinkCommand { get; set; }
		/// <summary>
		/// Relinks the code to a given IStorage; IsRelinked reports whether that has happened.
		/// </summary>
		void RelinkTo(IStorage storage);
	}

	//
	// ProjectFilter...Aspects
	//

	public interface IProjectFilterAspect : ILibraryFiltersAspect
	{
		/// <summary>
		/// Adds a third Passes overload, for project resources, to the path and code overloads it
		/// inherits.
		/// </summary>
		bool Passes(ProjectResource resource);
	}

	//
	// ProjectItem...Aspects
	//

	public interface IProjectItem : ILibraryItem
	{
		/// <summary>
		/// Besides the inherited path and code lookups, a project item can expose a project path,
		/// project code, language library or resource.
		/// </summary>
		ProjectItemKind Kind { get; }

		bool IsLinked { get; }

		bool IsGroup { get; }

		bool TryGet(out ProjectPath path);
		bool TryGet(out ProjectCode code);
		bool TryGet(out ILanguageLibrary library);
		bool TryGet(out ProjectResource resource);
	}

	//
	// Projects...Aspects
	//

	public interface IProjectsAspect : ILibraryAspect<IProjectItem>, IAspectWithPrefs
	{
		/// <summary>
		/// Collaborating aspects that are attached by setting these properties.
		/// </summary>
		ILanguagesAspect Languages { get; set; }
		IPromptsAspect Prompts { get; set; }
		IRecentsAspect Recents { get; set; }
		ICodesList Codes { get; set; }

		bool PromptExpiredStorage { get; set; }

		StorageStatus StoredStatus { get; }

		ProjectStorageSyncPolicy SyncPolicy { get; set; }

		/// <summary>
		/// TryOpen and Open both take a Uri; Open also has an overload that takes an IProject.
		/// </summary>
		Task<bool> TryOpen(Uri uri);
		Task<bool> Open(Uri uri);
		Task<bool> Open(IProject project);

		Task<bool> Close();

		/// <summary>
		/// Removes the item's code, library or resource from the current project.
		/// </summary>
		Task<bool> TryRemove(IProjectItem item);

		IProjectFilterAspect FiltersAspect { get; }

		IProject Current { get; }

		/// <summary>
		/// Three separate language lists: for filtering, for adding code and for adding libraries.
		/// </summary>
		IEnumerable<LanguageRegistryEntry> GetFilterLanguages();
		IEnumerable<LanguageRegistryEntry> GetAddLanguages();
		IEnumerable<LanguageRegistryEntry> GetAddLibraryLanguages();

		ICommand OpenErrorsCommand { get; set; }
		ICommand EditCommand { get; set; }
		ICommand SaveCommand { get; set; }
		ICommand AddCodeCommand { get; set; }
		ICommand OpenSelectedCommand { get; set; }
		IToggleCommand FilterCommand { get; set; }

		ICommand ClearFilterCommand { get; set; }
		ICommand ClearSearchCommand { get; set; }

		bool Enabled { get; set; }

		MessageStack Messages { get; set; }
	}

	//
	// Prompts...Aspects
	//

	public interface IPromptsAspect : IAspectWithPrefs
	{
		ICommandsAspect Commands { get; set; }

		MessageStack Messages { get; set; }

		/// <summary>
		/// Returns a prompts aspect tied to the given parent view object.
		/// </summary>
		IPromptsAspect WithView(object parent);

		/// <summary>
		/// Both flags default to false.
		/// </summary>
		Task<QuestionResponse> PromptQuestionAsync(string message, string caption, bool defaultYes = false, bool showCancel = false);

		Task<TextPosition> GetTextPosition();

		/// <summary>
		/// Generic getter and selector entry points, used where no dedicated Select method exists.
		/// </summary>
		Task<V> Get<V>(IGetterAspect<V> getter);

		Task<ICommand> SelectCommandAsync();
		Task<ICommand> SelectCommandAsync(ICommandsPromptAspect cmdsAspect);

		/// <summary>
		/// Each Select family below has four shapes: with or without a candidate list, and with or
		/// without a prompt string.
		/// </summary>
		Task<IEnviron> SelectEnviron(ILanguage language);
		Task<IEnviron> SelectEnviron(ILanguage language, string prompt);
		Task<IEnviron> SelectEnviron(IEnumerable<IEnviron> environs);
		Task<IEnviron> SelectEnviron(IEnumerable<IEnviron> environs, string prompt);

		Task<IStorageSite> SelectStorageSite();
		Task<IStorageSite> SelectStorageSite(string prompt);
		Task<IStorageSite> SelectStorageSite(IEnumerable<IStorageSite> sites);
		Task<IStorageSite> SelectStorageSite(IEnumerable<IStorageSite> sites, string prompt);
		/// <summary>
		/// Selects a storage site for the given Uri.
		/// </summary>
		Task<IStorageSite> SelectStorageSiteOfUri(Uri uri);
		Task<IStorageSite> SelectStorageSiteOfUri(Uri uri, string prompt);

		Task<IPlatform> SelectPlatform();
		Task<IPlatform> SelectPlatform(string prompt);
		Task<IPlatform> SelectPlatform(IEnumerable<IPlatform> platforms);
		Task<IPlatform> SelectPlatform(IEnumerable<IPlatform> platforms, string prompt);

		Task<IProjectServer> SelectProjectServer();
		Task<IProjectServer> SelectProjectServer(string prompt);
		Task<IProjectServer> SelectProjectServer(IEnumerable<IProjectServer> servers);
		Task<IProjectServer> SelectProjectServer(IEnumerable<IProjectServer> servers, string prompt);

		Task<ICode> SelectCode(IEnumerable<ICode> codes);
		Task<ICode> SelectCode(IEnumerable<ICode> codes, string prompt);

		Task<V> Select<V>(ISelectorAspect<V> selector);
	}
}
