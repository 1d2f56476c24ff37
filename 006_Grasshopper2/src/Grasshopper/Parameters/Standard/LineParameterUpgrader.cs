/*
 * Maps the fixed identifier exposed as Grasshopper1Id to a new LineParameter. Upgrade ignores the
 * wrapper, so none of the wrapped parameter's names, settings or data carry over.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard
{
    public sealed class LineParameterUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id
        {
            get
            {
                return new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");
            }
        }

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return (IDocumentObject)new LineParameter();
        }
    }
}
