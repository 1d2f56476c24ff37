/*
 * Joins the non-null surfaces of one twig into connected pieces within the absolute tolerance.
 * Each resulting piece receives the metadata shared by the inputs it was built from. Process first
 * packs the non-null items and their metadata into aligned arrays, then calls Joining.JoinSurfaces
 * and forwards its messages. It then uses the returned source map to group input metadata per
 * output piece.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.Surface;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-68e7-5aa0-5664-7bbfd7b168d4")]
    [Author("ZalriTix")]
    public sealed class JoinSurfaces : Component, IPinCushion
    {
        public JoinSurfaces()
          : base(new Nomen("Join Surfaces", "Join surfaces into connected pieces.", "Surface", "Modifier", 2, Rank.Important)) { }

        public JoinSurfaces(IReader reader)
          : base(reader) { }

        /// <summary>
        /// The absolute-tolerance pin is the only pin offered here.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        #region io

        protected override void AddInputs(InputAdder inputs)
        {
            // Default input data: a 5×5 square on world XY and a 5×3 rectangle on world YZ. Both
            // run along Y from 0 to 5 and share the edge where x and z are zero, so the defaults
            // join into one piece.
            var rs = new Rhino.Geometry.PlaneSurface(Rhino.Geometry.Plane.WorldXY,
                new Rhino.Geometry.Interval(0, 5),
                new Rhino.Geometry.Interval(0, 5));

            var rs1 = new Rhino.Geometry.PlaneSurface(Rhino.Geometry.Plane.WorldYZ,
                new Rhino.Geometry.Interval(0, 5),
                new Rhino.Geometry.Interval(0, 3));
            
            inputs.AddSurface("Surfaces", "Sf", "Surfaces to join.", Access.Twig)
  .Set(new object[] {rs, rs1});
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surfaces", "Sf", "The joined surfaces' connected pieces.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var twig);
            access.GetTolerance(out double tolerance);

            // Only the first count slots get filled. surfaces and metas share indices, so
            // sourceMap[i] refers to the same input in both arrays.
            var surfaces = new object[twig.ItemCount];
            var metas = new MetaData[twig.ItemCount];
            var count = 0;

            for (var i = 0; i < twig.LeafCount; i++)
            {
                if (twig.NullAt(i))
                    continue;

                surfaces[count] = twig.ItemAt(i);
                metas[count] = twig.MetaAt(i);
                count++;
            }

            var messages = new List<Message>();
            // From its use below, sourceMap[i] is the index of the joined piece that input i ended
            // up in.
            var joined = Grasshopper2.Geometry.Surface.Joining.JoinSurfaces(surfaces, false, true, tolerance, out var sourceMap, messages);

            foreach (var message in messages)
                access.AddMessage(message);

            var joinedMetas = new MetaData[joined.Length];
            // For each piece j, collects the non-null metadata of inputs mapped to j. For example,
            // if inputs 0 and 2 both map to piece 0, FindCommonData combines metas[0] and
            // metas[2].
            for (var j = 0; j < joined.Length; j++)
            {
                var group = new List<MetaData>();
                for (var i = 0; i < sourceMap.Length; i++)
                {
                    if (sourceMap[i] != j || metas[i] == null)
                        continue;

                    group.Add(metas[i]);
                }

                joinedMetas[j] = MetaData.FindCommonData(group);
            }

            access.SetTwig(0, Garden.ITwigFromList(joined, joinedMetas));
        }
        #endregion
    }
}
