/*
 * Declares find-and-replace across a set of codes: the search term, replace term and option flags
 * form the criteria, Search fills Items with per-code results, and the replace methods rewrite
 * matches asynchronously. Selection of a code or match result, stepping between terms and
 * previewing a code sit alongside, with commands bound to each action.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Threading.Tasks;
using System.Threading;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

public interface ISearchAspect : IAspectWithPrefs,
                                 ISerializable
{
  string Title { get; }

  bool HasPreview { get; }

  bool Previewing { get; set; }

  ICodesList Codes { get; set; }

  ICode Preview { get; set; }

  bool HasSearchCriteria { get; }

  SearchCriteria Criteria { get; }

  Result SearchTermStatus { get; }

  string SearchTerm { get; set; }

  string ReplaceTerm { get; set; }

  bool IsActiveCodeOnly { get; set; }

  bool IsWholeWord { get; set; }

  bool IsCaseSensitive { get; set; }

  bool IsRegex { get; set; }

  Task PrevTerm();

  Task NextTerm();

  bool CanSearch { get; }

  bool CanReplace { get; }

  IListAspect<ISearchCodesItem> Items { get; }

  bool IsSearching { get; }

  Task<Result> Search();

  /// <summary>
  /// Both replace methods take the code and matches explicitly plus a token, so a long replacement
  /// can be cancelled; each returns a text range.
  /// </summary>
  Task<TextRange> ReplaceMatches(Code code, SearchMatch[] matches, CancellationToken token);

  Task<TextRange> ReplaceMatch(Code code, SearchMatch match, CancellationToken token);

  Task SetTextAndSearch(Code code, string text);

  Task Clear();

  bool HasSelected { get; }

  ISearchCodesItem SelectedCode { get; }

  ISearchMatchItem SelectedMatch { get; }

  /// <summary>
  /// Follows the try pattern: the bool reports whether an item with the given Guid was found.
  /// </summary>
  bool TryGetItem(System.Guid id, out ISearchCodesItem item);

  void UnSelect();

  // Commands
  IToggleCommand ToggleMatchCaseCommand { get; set; }

  IToggleCommand ToggleWholeWordCommand { get; set; }

  IToggleCommand ToggleRegexCommand { get; set; }

  IToggleCommand ToggleActiveOnlyCommand { get; set; }

  ICommand<ISearchMatchItem> ReplaceNextCommand { get; set; }

  ICommand<ISearchCodesItem> ReplaceAllCommand { get; set; }

  ICommand FindPrevMatchCommand { get; set; }

  ICommand FindNextMatchCommand { get; set; }

  ICommand PrevTermCommand { get; set; }
  ICommand NextTermCommand { get; set; }

  ICommand ClearSearchCommand { get; set; }

  // messages
  MessageStack Messages { get; set; }
}
