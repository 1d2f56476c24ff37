// Stand-in for the host scripting core (Rhino.Runtime.Code): what adding a package spec does.

namespace Rhino.Runtime.Code.Environments;

public enum AddActionKind
{
  None,
  AddPackage,
  UpgradePackage,
  AddReference,
}
