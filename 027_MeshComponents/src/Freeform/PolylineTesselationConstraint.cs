/*
 * Packs a polyline into an NTuple describing a tesselation constraint: a "Type" entry naming the
 * constraint kind, followed by one entry per vertex keyed by its index as text. The points are
 * validated before anything is output; boundary and hole loops are closed when needed and must
 * then hold at least four vertices, while edge sequences need two. Any failed check reports an
 * error and sets no output.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    /// <summary>Grasshopper2 component that padds tesselation constraints from disjointed coordinates.</summary>
    [GrasshopperIO.IoId("00000000-63c6-40f9-b3b2-f6ab9ebd62d6")]
    [Author("ObleDor")]
    public sealed class PolylineTesselationConstraint : Component
    {
        #region constructors

        /// <summary>Create a new instance of this component.</summary>
        public PolylineTesselationConstraint()
            : base(new Nomen("Polyline Constraint", "Create a tesselation constraint which connects point coordinates.",
                             "Mesh", "Freeform", 4, Rank.Obscure))
        { }

        /// <summary>Create an instance of this component from an IReader source.</summary>
        /// <param name="reader">
        /// Reader instance containing the storage which should be used to create the object.
        /// </param>
        public PolylineTesselationConstraint(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPolyline("Polyline", "Pl", "Points to connect.", Access.Item);
            inputs.AddEnum("Type", "Ty", "Constraint type.", LimitType.Edges);
        }

        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Constraint", "Cs", "Tesselation constraint connecting points.");
        }


        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Polyline pl);
            access.GetItem(1, out LimitType ty);

            // Type is added first so it precedes the numbered vertex entries; if a check below
            // fails the list is discarded.
            var res = new List<(string, IPear)>();
            switch (ty)
            {
                case LimitType.Edges:
                    res.Add(("Type", Pear("Edges")));
                    break;
                case LimitType.Outer:
                    res.Add(("Type", Pear("Outer")));
                    break;
                case LimitType.Inner:
                    res.Add(("Type", Pear("Inner")));
                    break;
            }

            // A single invalid vertex rejects the whole constraint.
            if (pl.Count(p => !p.IsValid) > 0)
            {
                access.AddError("Invalid Polyline", "Invalid points are not allowed in tesselation constraints.");
                return;
            }
            if (ty == LimitType.Outer || ty == LimitType.Inner)
            {
                if (!pl.IsClosed)
                {
                    // Duplicating first leaves the input polyline untouched when the start point
                    // is appended to close the loop.
                    pl = pl.Duplicate();
                    pl.Add(pl[0]);
                }
                // The count includes the repeated start point, so 4 means three other vertices
                // plus the closure; an open 3-point triangle becomes 4 points and passes.
                if (pl.Count < 4)
                {
                    access.AddError("Insufficient Points", "Hole and boundary constraints must form loops of at least three distinct points.");
                    return;
                }
            }
            else
            {
                if (ty == LimitType.Edges && pl.Count < 2)
                {   
                    access.AddError("Insufficient Points", "Edge constraints must form sequences of at least two distinct points.");
                    return;
                }
            }

            // Keys run "0", "1" and so on in vertex order, so for a closed loop the last entry
            // repeats the first point.
            for (int i = 0; i < pl.Count; i += 1)
            {
                res.Add((i.ToString(), Pear(pl[i])));
            }

            access.SetItem(0, new NTuple(res.ToArray()));
        }
    }
}
