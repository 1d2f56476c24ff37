/*
 * Maps the fixed identifier exposed as Grasshopper1Id to a new GuidParameter. Upgrade ignores the
 * wrapper, so none of the wrapped parameter's names, settings or data carry over.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard
{
    public sealed class GuidParameterUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id
        {
            get
            {
                return new Guid("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a");
            }
        }

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return (IDocumentObject)new GuidParameter();
        }
    }
}
