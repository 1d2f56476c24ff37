/*
 * Turns paired lists of easing radii and length markers into a text descriptor for variable easing
 * along one edge. Process drops nulls, requires the two lists to be non-empty and of equal length,
 * and clamps normalised markers into [0,1]. It then sorts the pairs by length and merges pairs
 * that share a length by averaging their radii. The surviving pairs become VariableRadius entries
 * inside a VariableRadii whose string form is the output. Any failed check reports an error and
 * sets no output.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using G = Grasshopper2;
using IO = GrasshopperIO;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [IO::IoId("00000000-c8a0-4f0c-88e2-487ad7ccfaca")]
    public sealed class EaseEdgeRadii : Component
    {
        public EaseEdgeRadii()
            : base(new G::UI.Nomen(
                "Easing Radii",
                "Create a description for variable edge easing using either normalised or physical lengths.",
                "Surface",
                "Modifier",
                20,
                (G::UI.Rank)10))
        {
        }

        public EaseEdgeRadii(IO::IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Edge Index", "Ex", "Index of edge these radii pertain to.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(0);
            inputs.AddNumber("Radii", "Rd", "List of easing radii. One for each length marker.",
                G::Parameters.Access.Twig,
                G::Parameters.Requirement.MayBeMissing).Set(0.5, 1.0);
            inputs.AddNumber("Lengths", "Ln", "List of length markers. One for each radius.",
                G::Parameters.Access.Twig,
                G::Parameters.Requirement.MayBeMissing).Set(0.0, 1.0);
            inputs.AddBoolean("Normalised", "Nr", "If true, the length markers are considered normalised; 0.0=start and 1.0=end. If false, the lengths are interpreted as physical lengths along the edge, with negative lengths indicating backwards motion from the end of the curve.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Easing Descriptor", "Ed", "Variable edge easing descriptor to be used in the 'Ease Edges' component.",
                G::Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Read inputs
            _ = access.GetItem(0, out int edge);
            _ = access.GetTwig(1, out Twig<double> radii);
            _ = access.GetTwig(2, out Twig<double> lengths);
            _ = access.GetItem(3, out bool normalised);

            // These emptiness checks count the raw twig items, nulls included. The equal-count
            // check further down compares only the non-null items.
            if (radii.ItemCount == 0)
            {
                access.AddError("Insufficient Radii", "At least one radius must be provided.");
                return;
            }

            if (lengths.ItemCount == 0)
            {
                access.AddError("Insufficient Lengths", "At least one length must be provided.");
                return;
            }

            double[] rs = radii.NonNullItems.ToArray();
            double[] ls = lengths.NonNullItems.ToArray();

            // Pairing is by position after nulls are removed. For example, radii {0.5, 1.0} with
            // lengths {0.0} stops here with an error.
            if (rs.Length != ls.Length)
            {
                access.AddError("Mismatched Inputs", "An equal number of radii and lengths must be provided.");
                return;
            }

            if (normalised)
            {
                for (int i = 0; i < ls.Length; i++)
                {
                    // For example, 1.3 becomes 1.0 and -0.2 becomes 0.0. A warning is added for
                    // each marker that is out of range.
                    if (ls[i] < 0.0 || ls[i] > 1.0)
                    {
                        access.AddWarning("Excessive Length", "Normalised lengths will be limited to within the $[0,1]$ range.");
                        ls[i] = ls[i].Clip(0.0, 1.0);
                    }
                }
            }

            // Sorts the lengths and applies the same reordering to the radii, so each pair stays
            // together. Lengths {1.0, 0.0} with radii {1.0, 0.5} become lengths {0.0, 1.0} with
            // radii {0.5, 1.0}.
            Array.Sort(ls, rs);

            // Walking backwards means removing index i never shifts the indices still to be
            // visited. Equal neighbours fold into the lower index, so three radii 2, 4, 6 at one
            // length become 5 first and then 0.5*2 + 0.5*5 = 3.5.
            for (int i = ls.Length - 1; i > 0; i--)
            {
                if (ls[i] == ls[i - 1])
                {
                    access.AddWarning("Coincident Lengths", "Coincident lengths will be merged.");
                    rs[i - 1] = 0.5 * rs[i - 1] + 0.5 * rs[i];
                    rs = rs.RemoveAt(i);
                    ls = ls.RemoveAt(i);
                }
            }

            // Each entry keeps the same normalised flag, so a descriptor never mixes normalised
            // and physical lengths.
            VariableRadius[] vrs = new VariableRadius[rs.Length];
            for (int i = 0; i < rs.Length; i++)
                vrs[i] = new VariableRadius(ls[i], rs[i], normalised);


            // The edge index is passed through as given, and only the text form of the descriptor
            // leaves the component.
            VariableRadii result = new VariableRadii(edge, vrs);
            access.SetItem(0, result.ToString());
        }
    }
}
