// Stand-in for the older node editor's SDK: replaces an obsolete object of a document with its new
// version (from the UpgradeFrom component to the UpgradeTo one).
using System;

namespace Grasshopper.Kernel
{
  public interface IGH_UpgradeObject
  {
    DateTime Version { get; }
    Guid UpgradeFrom { get; }
    Guid UpgradeTo { get; }
    IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
  }
}
