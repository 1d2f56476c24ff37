// Stand-in for the Ed (Monaco) editor control's hover provider (Ed.Core): the texts shown for a
// 0-based offset in the text.
using System.Threading.Tasks;

namespace Ed.Core
{
  public delegate Task<string[]> HoverInfoProvider(int offset);
}
