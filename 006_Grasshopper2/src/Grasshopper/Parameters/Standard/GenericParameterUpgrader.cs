/*
 * Maps the fixed identifier exposed as Grasshopper1Id to a new GenericParameter. Upgrade ignores
 * the wrapper, so none of the wrapped parameter's names, settings or data carry over.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard
{
    public sealed class GenericParameterUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id
        {
            get
            {
                return new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
            }
        }

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return (IDocumentObject)new GenericParameter();
        }
    }
}
