/*
 * Finds the values present in at least two of three twig inputs. Process builds a membership set
 * for each input and then scans A followed by B. Each qualifying value is therefore added from the
 * first of those twigs that holds it, and the output keeps that order.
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
    /// <summary>
    /// Values in at least two of three lists.
    /// </summary>
    [IoId("00000000-30fc-4d23-985d-b7d60f5e0a1c")]
    [Author("ObleDor")]
    public sealed class SetMajority : Component
    {
        public SetMajority()
            : base(new Nomen("Set Majority", "Find all values which appear in at least two out of three sets.", "Data", "Sets", 2, Rank.Obscure)) {}

        public SetMajority(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("First Set", "A", "First set of values.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddGeneric("Second Set", "B", "Second set of values.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddGeneric("Third Set", "C", "Third set of values.", Access.Twig, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddGeneric("Majority", "Mj", "Set containing all values which appear in at least two of the inputs.", Access.Twig);
        }

        protected override void Process(IDataAccess access) {

            ITwig A;
            access.GetITwig(0, out A);

            ITwig B;
            access.GetITwig(1, out B);

            ITwig C;
            access.GetITwig(2, out C);

            var A_set = new AgnosticHashSet(A);
            var B_set = new AgnosticHashSet(B);
            var C_set = new AgnosticHashSet(C);

            // A is iterated first, then B supplies values shared by B and C but absent from A.
            var result = new List<IPear>(A.LeafCount);
            // A value of A qualifies if either other input has it, which covers both the A-and-B
            // and the A-and-C cases; every copy of it in A is kept.
            foreach (var item in A.Pears) {
                if (B_set.Contains(item) || C_set.Contains(item))
                    result.Add(item);
            }
            // Example: A = {1, 2}, B = {2, 3}, C = {3, 4}. The first loop keeps 2; this loop skips
            // 2 because A has it and keeps 3, giving {2, 3}. A value shared by C and one other
            // input is always reached through A or B, so C needs no scan.
            foreach (var item in B.Pears) {
                if (C_set.Contains(item) && !A_set.Contains(item))
                    result.Add(item);
            }
            access.SetTwig(0, Garden.ITwigFromPears(result));
        }
    }
}
