/*
 * Computes the symmetric difference of two input twigs as a Grasshopper component. Process reads
 * both inputs and passes one through unchanged when the other could not be read. Otherwise it
 * builds a membership set for each side, keeps the pears of A absent from B followed by the pears
 * of B absent from A, and emits them as one twig.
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
    [IoId("00000000-4b2e-435b-8cac-1a3d7d0dd2d8")]
    [Author("ObleDor")]
    public sealed class SetExclusion : Component
    {
        public SetExclusion()
            : base(new Nomen("Set Exclusion", "Create the exclusion (or symmetric difference) of two sets. That is, a new set containing all the values which occur either in A or in B, but not both.", "Data", "Sets", 1)) {}

        public SetExclusion(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("First Set", "A", "First set for exclusion.", Access.Twig, Requirement.MustExist);
            inputs.AddGeneric("Second Set", "B", "Second set for exclusion.", Access.Twig, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddGeneric("Exclusion", "Ex", "Set containing the elements present in either A, or B, but not both.", Access.Twig);
        }

        protected override void Process(IDataAccess access) {

            ITwig a_twig;
            var a_ok = access.GetITwig(0, out a_twig);
            
            ITwig b_twig;
            var b_ok = access.GetITwig(1, out b_twig);
            // With neither input read, no output is set at all.
            if (!a_ok && !b_ok)
                return;

            // A lone input comes back as is, duplicates included, without passing through the sets
            // below.
            if (!b_ok) {
                access.SetTwig(0, a_twig);
                return;
            }

            if (!a_ok) {
                access.SetTwig(0, b_twig);
                return;
            }

            var set_a = new AgnosticHashSet(a_twig);
            var set_b = new AgnosticHashSet(b_twig);
            // The capacity is the largest possible result, which is reached when the two twigs
            // share nothing.
            var pears = new List<IPear>(a_twig.LeafCount + b_twig.LeafCount);
            // Duplicates inside one twig survive, since each pear is tested only against the other
            // set: A = {1, 1, 2} and B = {2, 3} give {1, 1, 3}, with A's survivors placed first.
            foreach (var pear in a_twig.Pears) {
                if (!set_b.Contains(pear))
                    pears.Add(pear);
            }

            foreach (var pear in b_twig.Pears) {
                if (!set_a.Contains(pear))
                    pears.Add(pear);
            }

            access.SetTwig(0, Garden.ITwigFromPears(pears));
        }
    }
}
