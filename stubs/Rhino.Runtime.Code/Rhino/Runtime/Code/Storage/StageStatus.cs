// Stand-in for the host scripting core (Rhino.Runtime.Code): how a code stands against its stage (its unsaved copy).

namespace Rhino.Runtime.Code.Storage;

public enum StageStatus
{
  None,
  Outdated,
  UpToDate,
}
