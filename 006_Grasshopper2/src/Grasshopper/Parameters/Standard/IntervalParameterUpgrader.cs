/*
 * Maps the fixed identifier exposed as Grasshopper1Id to a new IntervalParameter. Upgrade ignores
 * the wrapper, so none of the wrapped parameter's names, settings or data carry over.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard
{
    public sealed class IntervalParameterUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id
        {
            get
            {
                return new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384");
            }
        }

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return (IDocumentObject)new IntervalParameter();
        }
    }
}
