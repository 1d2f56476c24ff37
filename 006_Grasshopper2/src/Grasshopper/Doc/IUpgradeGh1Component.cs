/*
 * Upgrades a Grasshopper 1 component with a matching Guid into a document object.
 */
using Grasshopper.Interop;
using System;

namespace Grasshopper.Doc
{
    public interface IUpgradeGh1Component
    {
        Guid Grasshopper1Id { get; }
        IDocumentObject Upgrade(IGH_Component component);
    }
}
