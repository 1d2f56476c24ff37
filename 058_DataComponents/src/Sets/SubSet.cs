/*
 * Reports one boolean telling whether every value of twig B also occurs in twig A. A membership
 * set is built from A, and B is scanned in order, stopping at the first value that A lacks.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types;

namespace DataComponents.Sets
{
    [IoId("00000000-7e6a-4909-84b3-74b820cbfc93")]
    [Author("ObleDor")]
    public sealed class SubSet : Component
    {
        public SubSet()
            : base(new Nomen("Subset", "Test whether one set is a proper subset of another.", "Data", "Sets", 2, Rank.Obscure)) {}

        public SubSet(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("First Set", "A", "Primary set of values.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddGeneric("Second Set", "B", "Potential subset to validate.", Access.Twig, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs) {
          outputs.AddBoolean("Subset", "Ss", "Subset state. If true, all the values in B also appear in A.");
        }

        protected override void Process(IDataAccess access) {

            ITwig A_tree;
            access.GetITwig(0, out A_tree);

            ITwig B_tree;
            access.GetITwig(1, out B_tree);

            var set = new AgnosticHashSet(A_tree);
            // Repeats in B are each tested but cannot change the answer, and an empty B never
            // enters the loop.
            foreach (var b in B_tree.Pears) {
              if (!set.Contains(b)) {
                access.SetItem(0, false);
                return;
              }
            }

            // This is reached only when no value of B was missing, so B = {2, 2} against A = {1,
            // 2} yields true, and so does a B equal to A.
            access.SetItem(0, true);
        }
    }
}
