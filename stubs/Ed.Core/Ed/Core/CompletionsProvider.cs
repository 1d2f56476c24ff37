// Stand-in for the Ed (Monaco) editor control's completion provider (Ed.Core): completions at a
// 0-based offset in the text.
using System.Threading.Tasks;
using Ed.Core.Models;

namespace Ed.Core
{
  public delegate Task<CompletionItem[]> CompletionsProvider(int offset);
}
