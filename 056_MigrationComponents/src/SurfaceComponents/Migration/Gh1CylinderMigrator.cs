/*
 * Migrates the Grasshopper 1 Cylinder in two stages. A generic rule onto the tube id drops
 * Grasshopper 1 input 1 and fixes tube input 4 at zero. Grasshopper 1 input 1 is then placed onto
 * tube inputs 2 and 3 by hand. An unwired value is written onto both inputs, while a wired one is
 * replaced by a number relay that feeds both inputs inside a wrapper.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;

namespace SurfaceComponents.Migration
{
    /// <summary>
    /// Maps Grasshopper 1's Cylinder onto the Grasshopper 2 tube, whose two
    /// radius inputs both take the Grasshopper 1 radius so that the tube keeps
    /// a constant size; its input 4 is fixed at zero.
    ///
    /// A constant radius is copied onto both inputs. A wired radius goes
    /// through a number relay which feeds both inputs.
    /// </summary>
    public sealed class Gh1CylinderMigrator : IMigrateComponent
    {
        /// <summary>
        /// Shared by Grasshopper1Id and the rule, so both always name the same component.
        /// </summary>
        private const string Gh1Id = "0373008a-80ee-45be-887d-ab5a244afc29";

        Guid IMigrateBase.Grasshopper1Id => new Guid(Gh1Id);

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 3 || component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Cylinder does not have a plane, a radius, a length and a result.");

            IDocumentObject migrated = ((IMigrateComponent)new Gh1MigrationRule(
                Gh1Id,
                "00000000-aef9-49ba-bace-8210d6b9c2e2",
                new[] { (0, 0), (2, 1) },
                new[] { (0, 0) })
                .Dropping(1)
                .WithValue(4, 0.0)
                .ViaOutput(0, () => new SurfaceParameter()))
                .Migrate(component);

            var wrapper = migrated as Grasshopper2.Doc.Migration.MultiObjectWrapper;
            // The rule may hand back either a bare component or a wrapper, so the tube is looked
            // up under "main" in the wrapper case.
            Component tubeComponent = migrated as Component ?? wrapper?.Find("main") as Component;
            if (tubeComponent is null)
                throw new MigrationException("Grasshopper 1 Cylinder did not migrate onto a single tube.");

            IGH_Param heightInput = component.Input(1);
            if (heightInput.SourceCount == 0)
            {
                // If no number can be read, the tube inputs keep their own defaults and the rule's
                // result is returned as is.
                if (Gh1Persistent.TryRead(heightInput, out double height))
                {
                    IGH_Param.SetPersistent(tubeComponent.Parameters.Input(2), height);
                    IGH_Param.SetPersistent(tubeComponent.Parameters.Input(3), height);
                }
                return migrated;
            }

            var relay = new NumberParameter();
            relay.CustomValues.Set("MigrationRelay", true);
            heightInput.TransferWiring(relay);
            heightInput.TransferExpression(relay);
            // Modifiers go to both tube inputs rather than to the relay, so each input keeps what
            // Grasshopper 1 input 1 applied.
            heightInput.TransferModifiers(tubeComponent.Parameters.Input(2));
            heightInput.TransferModifiers(tubeComponent.Parameters.Input(3));

            // A bare component needs a wrapper holding it as "main" so that the "main[2]" and
            // "main[3]" connections below resolve.
            if (wrapper is null)
            {
                wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
                wrapper.Add("main", tubeComponent);
            }
            wrapper.Add("radius", relay);
            wrapper.Connect("radius", "main[2]", 0, true);
            wrapper.Connect("radius", "main[3]", 0, false);
            return wrapper;
        }
    }
}
