using System;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;

using SurfaceComponents.SubDs;

using MigrationComponents.Core;

namespace SurfaceComponents.Migration
{
    /// <summary>
    /// Maps Grasshopper 1's SubD From Mesh crease and corner options onto the
    /// boolean and angle inputs of the Grasshopper 2 component. Wired options
    /// are refused.
    /// </summary>
    internal sealed class Gh1SubDFromMeshMigrator : IMigrateComponent
    {
        /// <summary>Corner angle set when the Grasshopper 1 corner option is on.</summary>
        private const double DefaultCornerDegrees = 120.0;

        public Guid Grasshopper1Id => new Guid("855a2c73-31c0-41d2-b061-57d54229d11b");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Inputs 1 to 3 are read below, so four inputs are the least this can work with.
            if (component.InputCount < 4)
                throw new MigrationException("Grasshopper 1 SubD From Mesh does not have a mesh, crease and corner options and an interpolate flag.");

            IGH_Param creaseInput = component.Input(1);
            IGH_Param cornerInput = component.Input(2);
            // A wired option has no single value that could become a fixed boolean or angle, so
            // only unwired options are carried across.
            if (creaseInput.SourceCount > 0 || cornerInput.SourceCount > 0)
                throw new MigrationException("The crease or corner option of Grasshopper 1 SubD From Mesh is wired, which the Grasshopper 2 boolean and angle inputs cannot take.");

            var g2SubD = new SubDFromMesh();

            // Grasshopper 1 input 3 lands on Grasshopper 2 input 4, while inputs 1 and 2 are set
            // from the stored options below.
            component.TransferInputs(g2SubD, (0, 0), (3, 4));
            component.TransferOutputs(g2SubD, (0, 0));

            // Only a stored value of 2 turns the option on; any other value or a missing one
            // leaves the Grasshopper 2 default in place.
            if (Gh1Persistent.Read<int>(creaseInput, 1) == 2)
                IGH_Param.SetPersistent(g2SubD.Parameters.Input(1), true);
            if (Gh1Persistent.Read<int>(cornerInput, 1) == 2)
                IGH_Param.SetPersistent(g2SubD.Parameters.Input(2), Angle.FromDegrees(DefaultCornerDegrees));

            return g2SubD;
        }
    }
}
