/*
 * Upgrades a Grasshopper 1 parameter with a matching Guid into a document object.
 */
using Grasshopper.Interop;
using System;

namespace Grasshopper.Doc
{
    public interface IUpgradeGh1Parameter
    {
        Guid Grasshopper1Id { get; }
        IDocumentObject Upgrade(IGH_Param parameter);
    }
}
