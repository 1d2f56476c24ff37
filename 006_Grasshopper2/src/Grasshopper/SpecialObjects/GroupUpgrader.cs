/*
 * Converts a Grasshopper 1 group, recognised by its GH1 type id, into a new Group that keeps the
 * object name and the original content ids.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.SpecialObjects
{
    public sealed class GroupUpgrader : IUpgradeGh1Object
    {
        Guid IUpgradeGh1Object.Grasshopper1Id => new Guid("C552A431-AF5B-46a9-A8A4-0FCBC27EF596");

        IDocumentObject IUpgradeGh1Object.Upgrade(IGH_DocumentObject docObject)
        {
            var proxy  = new Group();
            docObject.TransferObjectName(proxy);

            // ObjectIDs is read through dynamic binding. Any id that AddContent refuses, such as a
            // duplicate, is dropped.
            dynamic dynObject = docObject.UnderlyingObject;
            foreach (Guid id in dynObject.ObjectIDs)
                proxy.AddContent(id);

            return proxy;
        }
    }
}
