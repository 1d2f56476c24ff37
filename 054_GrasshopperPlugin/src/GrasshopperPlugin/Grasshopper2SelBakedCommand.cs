/*
 * Adds the SelBaked selection command, whose filter lets an object be selected only when
 * harvesting its Grasshopper 2 bake data gives Valid; any other state leaves it out.
 */
using Grasshopper2.Bake;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("1242c561-672c-40e0-8ba7-e764515aceac")]
    public class Grasshopper2SelBakedCommand : SelCommand
    {
        #region Properties

        public override string EnglishName => "SelBaked";

        #endregion

        #region Select pick filter

        protected override bool SelFilter(RhinoObject rhObj)
        {
            return BakeKey.HarvestFromObject(rhObj, out _) == BakeDataState.Valid;
        }

        #endregion
    }
}
