using System.Threading.Tasks;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a tabbed pane that contains helpful libraries.
/// </summary>
public interface IHelpAspect : ISelectListAspect<IHelpItem>, IAspectWithPrefs, IDeferredAsync
{
    /// <summary>
    /// Gets the view model for <see cref="Languages"> options.
    /// </summary>
    ILanguagesAspect Languages { get; set; }

    /// <summary>
    /// Gets the title of the current tab.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets whether there is a current library selected.
    /// </summary>
    bool HasLibrary { get; }

    /// <summary>
    /// Gets whether there is a search term.
    /// </summary>
    bool CanSearch { get; }

    /// <summary>
    /// Gets whether a link in a library has a message to present.
    /// </summary>
    bool HasSearchCriteria { get; }

    /// <summary>
    /// Gets whether any libraries are available.
    /// </summary>
    bool HasLibraries { get; }

    /// <summary>
    /// Gets and/or sets whether to list libraries with the <see cref="EditorProject.LegacyHelpMarkup"/> flag.
    /// </summary>
    bool HasLegacyLibraries { get; set; }

    /// <summary>
    /// Gets and/or sets the fitlering strategy to use when displaying help entries that relate to
    /// user-authored source code or file resources.
    /// </summary>
    EditorLibraryKind SearchKind { get; set; }

    /// <summary>
    /// Gets and/or sets whether the help tree lists types only (no functions, methods or
    /// properties).
    /// </summary>
    bool IsTypesOnly { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="SearchCriteria"/> instance.
    /// </summary>
    SearchCriteria Criteria { get; }

    /// <summary>
    /// Gets the status of the <see cref="SearchTerm"/>.
    /// </summary>
    Result SearchTermStatus { get; }

    /// <summary>
    /// Gets or sets the search term.
    /// </summary>
    string SearchTerm { get; set; }

    /// <summary>
    /// Gets whether library files are currently being read.
    /// </summary>
    bool IsRefreshing { get; }

    /// <summary>
    /// Gets or sets whether search should match whole words.
    /// </summary>
    bool IsWholeWord { get; set; }

    /// <summary>
    /// Gets or sets whether search should be case sensitive.
    /// </summary>
    bool IsCaseSensitive { get; set; }

    /// <summary>
    /// Gets or sets whether search should should be a regex pattern.
    /// </summary>
    bool IsRegex { get; set; }

    /// <summary>
    /// Gets or sets the selected well-known language definition. This enhances search if set,
    /// otherwise it allows the the generated help item to choose.
    /// </summary>
    EditorLibraryEntry SelectedEntry { get; }

    /// <summary>
    /// Loads the libraries.
    /// </summary>
    Task LoadLibraries();

    /// <summary>
    /// Jumps to the previous search location, if any.
    /// </summary>
    /// <returns>Async task.</returns>
    Task PrevTerm();

    /// <summary>
    /// Jumps to the next search location, if any.
    /// </summary>
    /// <returns>Async task.</returns>
    Task NextTerm();

    /// <summary>
    /// The command bound to case-sensitive search.
    /// </summary>
    IToggleCommand ToggleMatchCaseCommand { get; set; }
    /// <summary>
    /// The command bound to whole-word search.
    /// </summary>
    IToggleCommand ToggleWholeWordCommand { get; set; }
    /// <summary>
    /// The command bound to regex search.
    /// </summary>
    IToggleCommand ToggleRegexCommand { get; set; }
    /// <summary>
    /// The command bound to going to the previous match.
    /// </summary>
    ICommand PrevTermCommand { get; set; }
    /// <summary>
    /// The command bound to going to the next match.
    /// </summary>
    ICommand NextTermCommand { get; set; }
    /// <summary>
    /// The command bound to clearing the search.
    /// </summary>
    ICommand ClearSearchCommand { get; set; }

    /// <summary>
    /// Gets the <see cref="MessageStack"/>. This is subordinate message 
    /// collection bound to this <see cref="IAspect"/> and cleared when the
    /// aspect is shutdown or a derived class decides to clear it at an interval. It
    /// holds messages that otherwise would have nowhere else to go.
    /// </summary>
    MessageStack Messages { get; set; }
}
