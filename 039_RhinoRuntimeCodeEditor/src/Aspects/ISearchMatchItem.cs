/*
 * Declares a single search match entry that links back to its parent code entry and can replace
 * itself asynchronously.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

public interface ISearchMatchItem : ISearchItem,
                                    IExpandable
{
  SearchMatch Match { get; }

  ISearchCodesItem Parent { get; }
  
  Task<TextRange> ReplaceMatch(CancellationToken token);
}
