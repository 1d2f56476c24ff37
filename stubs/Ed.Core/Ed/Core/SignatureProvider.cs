// Stand-in for the Ed (Monaco) editor control's signature-help provider (Ed.Core): the signatures at
// a 0-based offset in the text.
using System.Threading.Tasks;
using Ed.Core.Models;

namespace Ed.Core
{
  public delegate Task<SignatureHelp> SignatureProvider(int offset);
}
