/*
 * Evaluates a cage at normalised (u,v,w) parameters and returns the point found there. The three
 * numbers are read by index in input order and passed unchanged to Cage.PointAt.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-94e5-40b8-86e3-05ab1c2c2a1d")]
    public sealed class EvaluateCage : Component
    {
        public EvaluateCage()
          : base(new Nomen("Evaluate Cage", "Evaluate a cage at normalised (u,v,w) parameters.", "Transform", "Exotic", 20))
        { }

        public EvaluateCage(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddCage("Cage", "Cg", "Cage to evaluate.");
          // The 0 to 1 range set here belongs to the UI number setup only; Process does not clamp.
          inputs.AddNumber("U Parameter", "U", "Normalised parameter in the cage U direction.", new UiNumber(3, .5M, 0, 1));
          inputs.AddNumber("V Parameter", "V", "Normalised parameter in the cage V direction.", new UiNumber(3, .5M, 0, 1));
          inputs.AddNumber("W Parameter", "W", "Normalised parameter in the cage W direction.", new UiNumber(3, .5M, 0, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddPoint("Point", "Pt", "Point at (u,v,w) parameters.");
        }

        protected override void Process(IDataAccess access)
        {
          access.GetItem(0, out Cage cage);
          access.GetItem(1, out double u);
          access.GetItem(2, out double v);
          access.GetItem(3, out double w);

          // Values outside the slider range still reach PointAt unchanged, and no check is made on
          // the cage before the call.
          access.SetItem(0, cage.PointAt(u, v, w));
        }
    }
}
