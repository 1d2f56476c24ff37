// Stand-in for the Ed (Monaco) editor control's older completion provider (Ed.Core): given the whole
// text, the 0-based line and column of the caret, the length of the trigger and the trigger key.
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core
{
  public delegate Task<List<CompletionItem>> CompletionsLegacyProvider(string code, int line, int column, int triggerLength, char trigger);
}
