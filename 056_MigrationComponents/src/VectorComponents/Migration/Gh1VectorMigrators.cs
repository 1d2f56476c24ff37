/*
 * Registers three Unitize-aware migrators and defines the Flip Plane migrator. Gh1UnitizeMigrator
 * reads the stored Unitize toggle, hands the component swap to its wrapped Gh1MigrationRule, and
 * only afterwards switches UnitiseVectors on at the listed indices of the result.
 * Gh1FlipPlaneMigrator reads three stored flags and turns them into one or two FlipPlane methods.
 * When it needs two, it returns a MultiObjectWrapper with the first feeding the second. Both throw
 * MigrationException when a toggle or flag is wired.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using VectorComponents.Planes;

namespace VectorComponents.Migration
{
    /// <summary>
    /// Hand-written migrators for the vector family.
    ///
    /// The Unitize toggle on vector factories and deconstructors moves onto
    /// VectorParameter.UnitiseVectors, and Flip Plane's flags become Grasshopper 2's FlipPlane
    /// method, with a second copy in series when a flip and a swap were both asked for.
    /// </summary>
    public sealed class Gh1VectorMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            // The toggle sits at input 2; inputs 0 and 1 get unitised and no output does.
            yield return new Gh1UnitizeMigrator(
              Gh1MigrationRule.Identity("43b9ea8f-f772-40f2-9880-011a9c3cbbb0", "00000000-6ae2-4f67-846b-dfbf91c030ef", 2, 1),
              2, new[] { 0, 1 }, Array.Empty<int>());

            // Same toggle position, but only output 0 is unitised; the next entry has the
            // identical shape.
            yield return new Gh1UnitizeMigrator(
              Gh1MigrationRule.Identity("2a5cfb31-028a-4b34-b4e1-9b20ae15312e", "00000000-fa4b-46c2-8576-19a9c7b5f361", 2, 1),
              2, Array.Empty<int>(), new[] { 0 });

            yield return new Gh1UnitizeMigrator(
              Gh1MigrationRule.Identity("934ede4a-924a-4973-bb05-0dc4b36fae75", "00000000-2ec6-43c7-9e84-ee09549d5111", 2, 1),
              2, Array.Empty<int>(), new[] { 0 });
        }
    }

    /// <summary>
    /// Migrates a component through a rule, then moves its Unitize toggle onto the vector parameters.
    /// </summary>
    internal sealed class Gh1UnitizeMigrator : IMigrateComponent
    {
        readonly Gh1MigrationRule _rule;
        /// <summary>
        /// Index of the Unitize input on the Grasshopper 1 component; a component with fewer inputs
        /// is treated as having it off.
        /// </summary>
        readonly int _unitize;
        /// <summary>
        /// Indices on the migrated component whose parameters get UnitiseVectors; an index holding
        /// something other than a VectorParameter is skipped without error.
        /// </summary>
        readonly int[] _inputs;
        readonly int[] _outputs;

        internal Gh1UnitizeMigrator(Gh1MigrationRule rule, int unitize, int[] inputs, int[] outputs)
        {
            _rule = rule;
            _unitize = unitize;
            _inputs = inputs;
            _outputs = outputs;
        }

        public Guid Grasshopper1Id => _rule.Grasshopper1Id;

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            bool unitize = false;
            if (_unitize < component.InputCount)
            {
                IGH_Param toggle = component.Input(_unitize);
                if (toggle.SourceCount > 0)
                {
                    throw new MigrationException(
                      $"The Unitize input of Grasshopper 1 component {Grasshopper1Id} is wired, which a Grasshopper 2 modifier cannot reproduce.");
                }

                unitize = Gh1Persistent.Read(toggle, false);
            }

            // The rule runs first, so an off toggle returns its result untouched, whether that is
            // one component or a wrapper.
            IDocumentObject migrated = ((IMigrateComponent) _rule).Migrate(component);
            if (!unitize)
            {
                return migrated;
            }

            // Only a single Component exposes parameters to change here, so any other result with
            // Unitize on throws.
            if (!(migrated is Component target))
            {
                throw new MigrationException(
                  $"Grasshopper 1 component {Grasshopper1Id} did not migrate onto a single component.");
            }

            foreach (int index in _inputs)
            {
                if (target.Parameters.Input(index) is VectorParameter vector)
                {
                    vector.UnitiseVectors = true;
                }
            }

            foreach (int index in _outputs)
            {
                if (target.Parameters.Output(index) is VectorParameter vector)
                {
                    vector.UnitiseVectors = true;
                }
            }

            return target;
        }
    }

    /// <summary>
    /// Migrates Grasshopper 1 Flip Plane onto one or two Grasshopper 2 FlipPlane components.
    /// </summary>
    public sealed class Gh1FlipPlaneMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("c73e1ed0-82a2-40b0-b4df-8f10e445d60b");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 4 || component.OutputCount < 1)
            {
                throw new MigrationException(
                  "Grasshopper 1 Flip Plane does not have a plane, three flags and a result.");
            }

            for (int i = 1; i < 4; i++)
            {
                if (component.Input(i).SourceCount > 0)
                {
                    throw new MigrationException(
                      "A flag of Grasshopper 1 Flip Plane is wired, but Grasshopper 2 takes a single fixed method.");
                }
            }

            bool flipEven = Gh1Persistent.Read(component.Input(1), false);
            bool flipOdd = Gh1Persistent.Read(component.Input(2), false);
            // Swap is read with true as the fallback, unlike the two flip flags.
            bool swapOdd = Gh1Persistent.Read(component.Input(3), true);

            var method = PlaneFlipMethod.None;
            // Flipping both even and odd axes maps onto FlipXAndY.
            if (flipEven && flipOdd) { method = PlaneFlipMethod.FlipXAndY; }
            else if (flipEven) { method = PlaneFlipMethod.FlipX; }
            else if (flipOdd) { method = PlaneFlipMethod.FlipY; }

            var flip = new FlipPlane();
            component.TransferInputs(flip, (0, 0));

            // If swap is on and there is no flip, SwapXAndY is stored and one component is
            // returned. If neither is on, None is stored. If FlipX is set with swap on, FlipX is
            // stored here and a second component is added below.
            IGH_Param.SetPersistent(flip.Parameters.Input(1), swapOdd && method == PlaneFlipMethod.None
              ? (int) PlaneFlipMethod.SwapXAndY : (int) method);

            if (!swapOdd || method == PlaneFlipMethod.None)
            {
                component.TransferOutputs(flip, (0, 0));
                return flip;
            }

            // A flip and a swap take a second FlipPlane in series.
            var swap = new FlipPlane();
            IGH_Param.SetPersistent(swap.Parameters.Input(1), (int) PlaneFlipMethod.SwapXAndY);
            // Only the second component takes the outputs, while the first took the input, so
            // downstream wires receive the plane flipped and then swapped.
            component.TransferOutputs(swap, (0, 0));

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("flip", flip);
            wrapper.Add("swap", swap);
            wrapper.Connect("flip[0]", "swap[0]", 0, true);
            return wrapper;
        }
    }
}
