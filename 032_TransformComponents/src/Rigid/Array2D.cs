/*
 * Builds a rectangular grid of translations from a cell rectangle and two step ranges, and moves
 * copies of an optional shape by each translation. Step values for each direction come from
 * Array1D.StepAlongInterval, and every pair of X and Y steps gives one translation.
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
    [IoId("00000000-1568-4594-8a32-d4f52c61d5f7")]
    [Author("ObleDor")]
    public sealed class Array2D : Component
    {
        public Array2D() : base(new Nomen("Array Rectangular", "Create a rectangular array of translations. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 10, Rank.Normal, "Array AB"))
        {
        }

        public Array2D(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
            inputs.AddRectangle("Cell", "Rc", "Grid cell describing the spacing between adjacent array elements.", Access.Item)
              .Set(new Rectangle3d(Plane.WorldXY, 2, 1));

            inputs.AddInterval("Range X", "Rx", "Number of array elements in the cell X direction.", Access.Item)
              .Set(new Interval(0, 5));

            inputs.AddInterval("Range Y", "Ry", "Number of array elements in the cell Y direction.", Access.Item)
              .Set(new Interval(0, 5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
            outputs.AddTransform("Transformations", "Tr", "List of translations applied to each element in the array.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            bool isPear = access.GetIPear(0, out IPear shape);
            access.GetItem(1, out Rectangle3d rectangle);
            access.GetItem(2, out Interval rangeX);
            access.GetItem(3, out Interval rangeY);

            var ts0 = Array1D.StepAlongInterval(rangeX);
            var ts1 = Array1D.StepAlongInterval(rangeY);

            // One transform for every combination of an X step and a Y step.
            var xforms = new Transform[ts0.Length * ts1.Length];
            int iX = 0;
            // X varies fastest, so steps (j, i) sit at index i × ts0.Length + j. Each offset is
            // the step times the cell's plane axis times its side length. With the default 2 by 1
            // cell and both ranges 0 to 5, this gives 36 translations, and steps (3, 2) give
            // offset (6, 2, 0).
            for (int i = 0; i < ts1.Length; ++i)
                for (int j = 0; j < ts0.Length; ++j)
                    xforms[iX++] = Transform.Translation(ts0[j] * rectangle.Plane.XAxis * rectangle.X.Length + ts1[i] * rectangle.Plane.YAxis * rectangle.Y.Length);

            access.SetTwig(1, Garden.TwigFromList(xforms));
            if (isPear)
            {
                // The shape output mirrors the transform order, one moved copy per transform.
                var pears = new IPear[xforms.Length];
                for (int i = 0; i < xforms.Length; ++i)
                    pears[i] = access.TryTransform(shape, xforms[i]);

                access.SetTwig(0, Garden.ITwigFromPears(pears));
            }
        }
    }
}
