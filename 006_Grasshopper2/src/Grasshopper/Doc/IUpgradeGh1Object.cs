/*
 * Upgrades a Grasshopper 1 object with a matching Guid into a document object.
 */
using Grasshopper.Interop;
using System;

namespace Grasshopper.Doc
{
    public interface IUpgradeGh1Object
    {
        Guid Grasshopper1Id { get; }
        IDocumentObject Upgrade(IGH_DocumentObject docObject);
    }
}
