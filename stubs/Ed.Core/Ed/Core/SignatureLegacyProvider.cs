// Stand-in for the Ed (Monaco) editor control's older signature-help provider (Ed.Core): given the
// whole text and the caret's 0-based offset, the active parameter, the active signature and the
// signatures (index, label, description, parameters as (documentation, label)).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ed.Core
{
  public delegate Task<(int activeParameter, int activeSignature, IList<(int, string, string, IList<(string, string)>)> signatures)> SignatureLegacyProvider(string code, int offset);
}
