/*
 * Outputs the transform that maps one coordinate system of a view into another. Source and target
 * are picked from the ViewSystem enum, and the view itself produces the matrix.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Components.Standard;
using Grasshopper2.UI;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
namespace DisplayComponents
{
    /// <summary>
    /// View Transform.
    /// </summary>
    [IoId("00000000-3ce4-4090-bf98-da0dcf53ff37")]
    [Author("ObleDor")]
    public sealed class ViewTransform : Component
    {
        /// <summary/>
        public ViewTransform() : base(new Nomen("View Transform", "Compute the transformation from one view coordinate system to another.", "Display", "View", 10, Rank.Obscure)) { }
        /// <summary/>
        public ViewTransform(IReader reader) : base(reader) { }
        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddView("View", "Vw", "View to process.");
            inputs.AddEnum<ViewSystem>("Source System", "Ss", "Initial coordinate system.", ViewSystem.World);
            inputs.AddEnum<ViewSystem>("Target System", "Ts", "Final coordinate system.", ViewSystem.Frustum);
        }
        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Transform", "Tr", "Requested transformation.");
        }
        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out ViewportInfo view);
            access.GetItem(1, out ViewSystem fromSystem);
            access.GetItem(2, out ViewSystem toSystem);
            // Mapping from Clip to any other system only warns; the transform is still computed
            // and output.
            if (fromSystem == ViewSystem.Clip)
            {
                if (toSystem != ViewSystem.Clip)
                    access.AddWarning("Invalid Mapping", "It is not possible to go from 2D frustum coordinates to a 3D coordinate system.");
            }
            // The casts assume that ViewSystem values share their numbers with Rhino's
            // CoordinateSystem members.
            access.SetItem(0, view.GetXform((CoordinateSystem)fromSystem, (CoordinateSystem)toSystem));
        }
    }
}
