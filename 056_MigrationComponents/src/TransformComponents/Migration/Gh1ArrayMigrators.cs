using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using Rhino.Geometry;

namespace TransformComponents.Migration
{
    /// <summary>Small shared helpers for the three array migrators.</summary>
    internal static class Gh1ArrayCount
    {
        /// <summary>
        /// An integer parameter that takes over a wired count and subtracts one from it,
        /// so the count can feed a domain starting at zero.
        /// </summary>
        internal static IntegerParameter CreateRangeStep(IGH_Param countInput)
        {
            // The old count input, with its wires, moves onto the stepper, which then feeds the
            // new domain input.
            var stepper = new IntegerParameter();
            countInput.Transfer(stepper);
            // A count of 10 becomes 9, the upper end of the domain 0 to 9 that covers ten cells.
            Gh1Expression.Wrap(stepper, "x-1");
            return stepper;
        }
    }

    /// <summary>
    /// Swaps a row or a block for the Grasshopper 2 component, and feeds its domains a range.
    /// </summary>
    internal sealed class Gh1TranslationArrayMigrator : IMigrateComponent
    {
        readonly Func<Component> _factory;
        readonly int[] _defaults;

        internal Gh1TranslationArrayMigrator(string gh1Id, Func<Component> factory, params int[] defaults)
        {
            Grasshopper1Id = new Guid(gh1Id);
            _factory = factory;
            _defaults = defaults;
        }

        public Guid Grasshopper1Id { get; }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Old inputs are 0 geometry, 1 transform and then one count per entry in the defaults.
            int n = _defaults.Length;
            if (component.InputCount < 2 + n)
            {
                throw new MigrationException(
                  $"Grasshopper 1 component {Grasshopper1Id} does not have a cell and {n} counts.");
            }

            if (component.OutputCount < 2)
            {
                throw new MigrationException(
                  $"Grasshopper 1 component {Grasshopper1Id} does not have a geometry and a transform output.");
            }

            var array = _factory();
            component.TransferInputs(array, (0, 0), (1, 1));
            component.TransferOutputs(array, (0, 0), (1, 1));

            // The counts became domains: wired counts get a stepper that subtracts one, the others
            // become an interval from zero to one less than the stored or default count.
            var wired = new List<int>();
            for (int i = 0; i < n; i++)
            {
                IGH_Param count = component.Input(2 + i);
                if (count.SourceCount > 0)
                {
                    wired.Add(i);
                    continue;
                }

                // A count with no stored value falls back to its default; a stored 3 becomes the
                // interval 0 to 2.
                int steps = Gh1Persistent.TryRead(count, out int value) ? value : _defaults[i];
                IGH_Param.SetPersistent(array.Parameters.Input(2 + i), new Interval(0, steps - 1));
            }

            if (wired.Count == 0)
            {
                return array;
            }

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("main", array);

            for (int i = 0; i < wired.Count; i++)
            {
                int input = wired[i];
                IntegerParameter stepper = Gh1ArrayCount.CreateRangeStep(component.Input(2 + input));

                string name = $"count{input}";
                wrapper.Add(name, stepper);
                // Only the first connection passes true; the others pass false.
                wrapper.Connect(name, $"main[{2 + input}]", 0, i == 0);

                if (i > 0)
                {
                    // Later steppers are moved 45 units down in turn so they do not sit on top of
                    // each other.
                    stepper.Attributes.Move(0, 45 * i);
                }
            }

            return wrapper;
        }
    }

    /// <summary>The array components share a layout, so one line each is all they need.</summary>
    public sealed class Gh1ArrayMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            // The numbers after each factory are default counts, one per axis, and also fix how
            // many count inputs the old component must have.
            yield return new Gh1TranslationArrayMigrator(
              "e87db220-a0a0-4d67-a405-f97fd14b2d7a", () => new Rigid.Array1D(), 10);

            yield return new Gh1TranslationArrayMigrator(
              "e521f7c8-92f4-481c-888b-eea109e3d6e9", () => new Rigid.Array2D(), 6, 3);

            yield return new Gh1TranslationArrayMigrator(
              "9f6f954c-ba7b-4428-bf1e-1768cdff666c", () => new Rigid.Array3D(), 4, 3, 2);
        }
    }
}
