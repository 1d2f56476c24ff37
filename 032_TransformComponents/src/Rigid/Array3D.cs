/*
 * Builds a box-shaped grid of translations from a cell box and three step ranges, and moves copies
 * of an optional shape by each translation. Each direction is stepped with
 * Array1D.StepAlongInterval, and every combination of X, Y and Z steps gives one translation.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-e1e6-4b29-8112-0118b69ced6a")]
    [Author("ObleDor")]
    public sealed class Array3D : Component
    {
        public Array3D() : base(new Nomen("Array Boxular", "Create a volumetric, orthogonal array of translations. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 10, Rank.Normal, "Array AC"))
        {
        }

        public Array3D(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
            inputs.AddBox("Cell", "Rc", "Grid cell describing the spacing between adjacent array elements.", Access.Item)
              .Set(new Box(new BoundingBox(0, 0, 0, 1, 1, 1)));

            inputs.AddInterval("Range X", "Rx", "Number of array elements in the cell X direction.", Access.Item)
              .Set(new Interval(0, 4));

            inputs.AddInterval("Range Y", "Ry", "Number of array elements in the cell Y direction.", Access.Item)
              .Set(new Interval(0, 3));

            inputs.AddInterval("Range Z", "Rz", "Number of array elements in the cell Z direction.", Access.Item)
              .Set(new Interval(0, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
            outputs.AddTransform("Transformations", "Tr", "List of translations applied to each element in the array.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            bool isPear = access.GetIPear(0, out IPear shape);
            access.GetItem(1, out Box box);
            access.GetItem(2, out Interval rangeX);
            access.GetItem(3, out Interval rangeY);
            access.GetItem(4, out Interval rangeZ);

            var ts0 = Array1D.StepAlongInterval(rangeX);
            var ts1 = Array1D.StepAlongInterval(rangeY);
            var ts2 = Array1D.StepAlongInterval(rangeZ);

            // With the default ranges 0 to 4, 0 to 3 and 0 to 2, this holds 5 × 4 × 3 = 60
            // transforms.
            var xforms = new Transform[ts0.Length * ts1.Length * ts2.Length];
            int iX = 0;
            // X varies fastest, then Y, then Z, so steps (j, i, k) sit at index k × ts1.Length ×
            // ts0.Length + i × ts0.Length + j. Each offset is the step times the box's plane axis
            // times its side length; with the default unit box, steps (2, 1, 1) give offset (2, 1,
            // 1).
            for (int k = 0; k < ts2.Length; ++k)
                for (int i = 0; i < ts1.Length; ++i)
                    for (int j = 0; j < ts0.Length; ++j)
                        xforms[iX++] = Transform.Translation(ts0[j] * box.Plane.XAxis * box.X.Length + ts1[i] * box.Plane.YAxis * box.Y.Length + ts2[k] * box.Plane.ZAxis * box.Z.Length);

            access.SetTwig(1, Garden.TwigFromList(xforms));

            if (isPear)
            {
                // One moved copy per transform, in the same order as the transform output.
                var pears = new IPear[xforms.Length];
                for (int i = 0; i < xforms.Length; ++i)
                    pears[i] = access.TryTransform(shape, xforms[i]);

                access.SetTwig(0, Garden.ITwigFromPears(pears));
            }
        }
    }
}
