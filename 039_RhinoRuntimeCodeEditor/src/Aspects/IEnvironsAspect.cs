using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that lists information about a language, enviornment, and packages.
/// </summary>
public interface IEnvironsAspect : ISelectListAspect<IEnvironsItem>
{
    /// <summary>
    /// Title to use in UI.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets or sets the <see cref="Languages.LanguageSpec"/> in focus.
    /// </summary>
    Languages.LanguageSpec LanguageSpec { get; set; }

    /// <summary>
    /// Gets whether a task such as search is running.
    /// </summary>
    bool IsBusy { get; }

    /// <summary>
    /// Gets whether there is a current search term.
    /// </summary>
    bool HasSearchTerm { get; }

    /// <summary>
    /// Setting this changes the search; HasSearchTerm reports whether one is set.
    /// </summary>
    string SearchTerm { get; set; }

    /// <summary>
    /// The command bound to clearing the search term.
    /// </summary>
    ICommand ClearSearchCommand { get; set; }
}
