/*
 * Declares one code's entry in search results, holding its matches and finding the next, previous
 * or next-to-replace match relative to a text position. It can also replace all its matches
 * asynchronously under a cancellation token.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

public interface ISearchCodesItem : ISearchItem,
                                    IExpandable
{
  ICode Code { get; }
  
  bool TryGetReplaceNextMatch(TextPosition position, out ISearchMatchItem match);
  
  bool TryGetNextMatch(TextPosition position, out ISearchMatchItem match);

  bool TryGetPrevMatch(TextPosition position, out ISearchMatchItem match);
  
  IEnumerable<ISearchMatchItem> Matches { get; }
  
  Task<TextRange> ReplaceMatches(CancellationToken token);
}
