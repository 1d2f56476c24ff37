// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a signature help request.

namespace Rhino.Runtime.Code.Languages;

public sealed class CompleteSignatureOptions
{
}
