/*
 * Maps the fixed identifier exposed as Grasshopper1Id to a new IntegerParameter. Upgrade ignores
 * the wrapper, so none of the wrapped parameter's names, settings or data carry over.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard
{
    public sealed class IntegerParameterUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id
        {
            get
            {
                return new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
            }
        }

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return (IDocumentObject)new IntegerParameter();
        }
    }
}
