/*
 * Builds a mesh approximating where a field equals a chosen value inside a box. The box's side
 * lengths and the requested density give a per-axis sample count, clamped to between 2 and
 * MaxResolution. Mesh.CreateFromIsosurface then seeks the zero level of the field minus the value
 * in the box's local frame. Each sample point is mapped into world space before the field is
 * evaluated, and the finished mesh is mapped the same way so it lands inside the box.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Dimension = Rhino.Geometry.Dimension;
using Box = Rhino.Geometry.Box;
using Mesh = Rhino.Geometry.Mesh;
using Plane = Rhino.Geometry.Plane;

namespace VectorComponents.Fields
{
    [IoId("00000000-54AC-4448-B627-FFCCCBE682F1")]
    [Author("AlexM")]
    public sealed class FieldIsoMesh : Component
    {
        /// <summary>
        /// This caps the sample count passed to isosurface extraction.
        /// </summary>
        public const int MaxResolution = 200;
        
        public FieldIsoMesh() : base(new Nomen("Field Isosurface", "Create the isosurface of a field at a given value.", "Vector", "Field", 20, Rank.Important) ) { }

        public FieldIsoMesh(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField(  "Field" , "Fl", "Scalar field to sample."  , Access.Item, Requirement.MustExist).Set(new Field[] { new SimplexScalarField(-1.0, 1.0, 5.0) });
            ((DocumentObject)inputs.AddBox  ( "Box"    , "Bx", "Boundary box of the isosurface." , Access.Item, Requirement.MustExist).Set(new Box  [] { new Box(Plane.WorldXY, new Rhino.Geometry.Interval(-3.0, 3.0), new Rhino.Geometry.Interval(-3.0, 3.0), new Rhino.Geometry.Interval(0.0, 2.0)) })).Display = ObjectDisplay.Visible;
            inputs.AddNumber("Value"  , "Vl", "Field scalar value at isosurface.", Access.Item, Requirement.MustExist).Set(0.0);

            inputs.AddInteger("Density", "Dn", "Number of initial volumetric samples.", new Grasshopper2.UI.UiInteger(1000, 1, 10000));
            inputs.AddInteger("Max Steps", "Mx", "Maximum number of root-finding iterations when improving the isosurface accuracy.", new Grasshopper2.UI.UiInteger(1, 1, 64));
        }


        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh approximating the true isosurface.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Box   region);
            access.GetItem(2, out double value);
            access.GetItem(3, out int    density);
            access.GetItem(4, out int    maxSteps);

            // The lengths are taken as absolute values because a box interval may run from high to
            // low.
            double x = Math.Abs(region.X.Length);
            double y = Math.Abs(region.Y.Length);
            double z = Math.Abs(region.Z.Length);
            // The three lengths are sorted before they are handed to SamplingDensity.
            Maths.Sort(ref x, ref y, ref z);

            int result = FieldVectorDisplay.SamplingDensity(x,y,z,density);

            if (result > MaxResolution)
            {
                result = MaxResolution;
                access.AddWarning("Excessive Samples", "The sampling density was reduced to avoid ridiculous densities.");
            }
            else if (result < 2) result = 2;

            // The bounding box lives in the region's own plane coordinates, not in world space.
            var box = new Rhino.Geometry.BoundingBox(region.X.Min, region.Y.Min, region.Z.Min, region.X.Max, region.Y.Max, region.Z.Max);
            var map = Transform.PlaneToPlane(Plane.WorldXY, region.Plane);
            

            // The flag starts from the token's current state, and the registered callback sets it
            // if cancellation comes later.
            bool cancel = access.Solution.Token.IsCancellationRequested;
            access.Solution.Token.Register(() => { cancel = true; });
            
            // Subtracting value puts the isosurface at zero. A field of 0.8 with value 0.5 yields
            // 0.3. Once cancelled, NaN is returned instead of sampling the field.
            var mesh = Mesh.CreateFromIsosurface(p => cancel ? double.NaN : field.ScalarAt(map * p) - value, box, result, maxSteps);
            // A null mesh is passed to the output as is.
            mesh?.Transform(map);
            access.SetItem(0, mesh);
        }


    }
}
