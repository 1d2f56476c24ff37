/*
 * Contract pairing a Guid key with an object-to-IDocumentObject conversion.
 */
#nullable enable
using System;

namespace Grasshopper.Doc
{
  public interface IGh1Upgrade
  {
    Guid Grasshopper1Id { get; }

    IDocumentObject UpgradeFromGrasshopper1(object grasshopper1ObjectInstance);
  }
}
