/*
 * Turns a Grasshopper 1 constant component into a Grasshopper 2 constant picker, adding a
 * multiplication when the old factor input needs one. Gh1ConstantMigrators pairs each Grasshopper
 * 1 id with a constant name. Migrate checks the input and output counts, looks the constant up by
 * name and builds a picker inside a MultiObjectWrapper. After that it picks one of three routes.
 * An unwired factor equal to 1 hands the old output straight to the picker. Any other unwired
 * factor is stored as a persistent multiplier. A wired factor is moved onto the multiplication's
 * second input.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Special;

using MigrationComponents.Core;
using MathsComponents.Operators;

namespace MathsComponents.Migration {
    /// <summary>Writes global constants into an editable constant picker.</summary>
    internal sealed class Gh1ConstantMigrator : IMigrateComponent {
        /// <summary>
        /// Name looked up in Constants when Migrate runs, so a name unknown to Grasshopper 2 only
        /// fails at migration time.
        /// </summary>
        private readonly string _constantName;

        internal Gh1ConstantMigrator(string gh1Id, string constantName) {
            Grasshopper1Id = new Guid(gh1Id);
            _constantName = constantName;
        }

        public Guid Grasshopper1Id { get; }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
            if (component.InputCount < 1)
                throw new MigrationException(string.Format("Grasshopper 1 component {0} does not have a factor input.", Grasshopper1Id));
            if (component.OutputCount < 1)
                throw new MigrationException(string.Format("Grasshopper 1 component {0} does not have an output.", Grasshopper1Id));

            // The constant that comes back must carry exactly the requested name, ignoring case; a
            // null or any other constant stops the migration.
            Constant constant = Constants.TryFind(_constantName);
            if (constant == null || !string.Equals(constant.Nomen.Name, _constantName, StringComparison.OrdinalIgnoreCase))
                throw new MigrationException("Grasshopper 2 has no constant named " + _constantName + ".");

            ConstantPickerObject picker = new ConstantPickerObject(((IGH_DocumentObject)component).UserName, constant);
            // Widens the picker to its attributes' minimum hosting width and keeps the current
            // height, but only when its attributes are both user-input and resizable.
            if (picker.Attributes is UserInputAttributes<ConstantPickerObject> attributes)
                if (attributes is Grasshopper2.Doc.Attributes.IResizableAttributes resizable)
                    resizable.Size = new Eto.Drawing.SizeF(attributes.MinimumHostingWidth, resizable.Size.Height);

            Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(((IGH_DocumentObject)component).Name, Array.Empty<IDocumentObject>());
            wrapper.Add("picker", picker);

            IGH_Param factorInput = component.Input(0);
            // An unwired factor can only hold a persistent value, so that value decides whether a
            // multiplication is needed at all.
            if (factorInput.SourceCount == 0) {
                double factor = Gh1Persistent.Read(factorInput, 1.0);
                // Read is given 1.0. A factor within 1e-12 of 1 adds nothing, so the picker alone
                // takes over the Grasshopper 1 output's connections.
                if (Math.Abs(factor - 1.0) < 1e-12) {
                    component.Output(0).Transfer(picker);
                    return wrapper;
                }

                // For example, a stored factor of 2 on Pi gives a picker feeding multiply input 0
                // and a persistent 2 on input 1. The multiplication's output then takes the old
                // output's wires.
                Multiplication productBecauseGh1FactorWasPersistent = new Multiplication();
                IGH_Param.SetPersistent(productBecauseGh1FactorWasPersistent.Parameters.Input(1), factor);
                wrapper.Add("multiply", productBecauseGh1FactorWasPersistent);
                wrapper.Connect("picker", "multiply[0]", 0, true);
                wrapper.Extract("multiply[0]", component.Output(0));
                return wrapper;
            }

            Multiplication product = new Multiplication();
            // Grasshopper 1 input 0, the factor, goes to multiplication input 1, which leaves
            // input 0 free for the picker wired just below.
            component.TransferInputs(product, (0, 1));
            wrapper.Add("multiply", product);
            wrapper.Connect("picker", "multiply[0]", 0, true);
            wrapper.Extract("multiply[0]", component.Output(0));
            return wrapper;
        }
    }

    /// <summary>Constant factor migrators.</summary>
    public sealed class Gh1ConstantMigrators : IMigrationTable {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators() {
            yield return new Gh1ConstantMigrator("0d2ccfb3-9d41-4759-9452-da6a522c3eaa", "Pi");
            yield return new Gh1ConstantMigrator("b6cac37c-21b9-46c6-bd0d-17ff67796578", "Euler");
            yield return new Gh1ConstantMigrator("cb22d3ed-93d8-4629-bdf2-c0c7c25afd2c", "Golden Ratio");
        }
    }
}
