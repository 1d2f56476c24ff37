/*
 * Joins two deformations into one CombinedDeform and outputs it, doing no geometry work itself.
 * Process reads D1 and D2 by index and passes them to the constructor in that order.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-3ac3-4c18-83f0-459912a86788")]
    public sealed class CombineDeform : Component
    {
        public CombineDeform()
          : base(new Nomen("Combine Deform", "Combine two non-linear spatial deformations.", "Transform", "Exotic", 9))
        { }

        public CombineDeform(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddDeform("First", "D1", "First deformation.");
          inputs.AddDeform("Second", "D2", "Second deformation.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddDeform("Deformation", "Df", "Combined deformation.");
        }

        protected override void Process(IDataAccess access)
        {
          access.GetItem(0, out Deform e1);
          access.GetItem(1, out Deform e2);
          
          // Argument order follows input order, so swapping the First and Second inputs may change
          // how the two deformations are chained.
          var combined = new CombinedDeform(e1, e2);

          access.SetItem(0, combined);
        }
    }
}
