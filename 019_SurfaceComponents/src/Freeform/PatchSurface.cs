using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Component that constructs patch surfaces.
    /// </summary>
    [IoId("00000000-85ed-4a40-a698-ee89c3e42a68")]
    [Grasshopper2.AuthorAttribute("ObleDor")]

    public sealed class PatchSurface : Grasshopper2.Components.Component, Grasshopper2.Parameters.IPinCushion
    {
        /// <summary>
        /// Create a new isntance of the PatchSurface component providing its identity, description and
        /// and location on the component toolbar.
        /// </summary>
        public PatchSurface()
          : base(new Nomen("Patch Surface", "Create a patch surface out of a collection of curves and points."
                , "Surface", "Freeform", 2, Rank.Secondary))
        {
        }

        /// <summary>
        /// Deserialize this instance of the PatchSurface component.
        /// </summary>
        /// <param name="reader">Chunk of memory that contains a serialized version of this component.</param>
        public PatchSurface(IReader reader)
          : base(reader)
        {
        }


        /// <summary>
        /// Add all input parameters to the input parameter adder interface provided to you by this method.
        /// </summary>
        /// <param name="inputs">Input parameters adder interface.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            //A curves input that is a list of Rhino.Geometry.Curve is created using the 
            //inputs adder interface. The parameter name is Curve which is quite self-evident, but the
            //nick name is different from its complete name. This will be visible to the user.
            inputs.AddCurve("Curves", "Cr", "Boundary and interior curves to patch.", Access.Collection);
            inputs.AddPoint("Points", "Pt", "Optional points to coincide with the patch.", Access.Collection, Requirement.Optional);
            // The default is 20 spans, and the slider runs from 1 to 100.
            inputs.AddInteger("Spans", "Sp", "Number of spans of the patch surface.", new UiInteger(20, 1, 100));
            // Slider values run from 0 to 10 and are later mapped exponentially, with each unit
            // multiplying stiffness by ten.
            inputs.AddNumber("Flexibility", "Fx", "Flexibility of the surface in areas with few or distant constraints. Flexibility must be between zero (most stiff) and ten (most flexible).", new UiNumber(2, 5, 0, 10));
        }


        /// <summary>
        /// Add all output parameters to the output parameter adder interface provided to you by this method.
        /// </summary>
        /// <param name="outputs">Output parameters adder interface.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            //A single surface output named Patch Surface with
            //nickname Sf is added to the output parameters adder interface.
            outputs.AddSurface("Patch Surface", "Sf", "Surface constructed out of the curves and points.");
        }
        /// <summary>
        /// Rhino's slider is ten orders of magnitude more powerful than Grasshopper's.
        /// This means a 0.0-10.0 Grasshopper slider corresponds to a 0.00001-100000 Rhino slider.
        /// </summary>
        /// <param name="flex">Flexibility value in Grasshopper style. (Range: 0.0 - 10.0)</param>
        /// <returns>Flexibility value in Rhino style. (Range: 0.00001 - 100000.0)</returns>
        internal static double GrasshopperFlexibilityToRhinoFlexibility(double flex)
        {
            // Clipping again here keeps the result within 1e-5..1e5 even when called from
            // elsewhere; e.g. 2.5 gives 10^(2.5-5) ≈ 0.00316 and 7 gives 100.
            return Math.Pow(10, flex.Clip(0, 10) - 5);
        }

        /// <summary>
        /// Specify the pins supported at runtime. Pins must be Guids and singletons.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                // Declaring this pin is what lets the GetTolerance call in Process read the
                // document's absolute tolerance.
                yield return AbsoluteTolerancePin.Id;
            }
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="access">
        /// Provides methods with which input data can be accessed and output data can be returned.
        /// </param>
        protected override void Process(IDataAccess access)
        {
            //Declare required variables.
            ITwig crvs;
            // Points are optional, so this twig may stay null when nothing is connected; it is
            // checked before use.
            Twig<Point3d>? pnts;
            int spans;
            double flex;

            //Collect data from access.
            access.GetITwig(0, out crvs);
            access.GetTwig(1, out pnts);
            access.GetItem(2, out spans);
            access.GetItem(3, out flex);

            //Force the inputs into admissible ranges.
            access.RectifyDomain(ref spans, (1, 1000), "span count");
            // Flexibility must be clamped to 0..10 before the exponential mapping, otherwise a
            // value of 20 would become 1e15.
            access.RectifyDomain(ref flex, (0, 10), "flexibility");

            //Rhino's slider is ten orders of magnitude stronger than Grasshopper's.
            flex = GrasshopperFlexibilityToRhinoFlexibility(flex);

            //To accommodate point inputs we join the Grasshopper type converter system with Rhino's object system.
            List<GeometryBase?> patchInputs = new List<GeometryBase?>();

            //Convert the provided curve inputs to the Rhino.Geometry.Curve type
            //using Grasshopper 2's generic type converter system. Once converted,
            //add the valid ones to the list to use as input to Brep.CreatePatch.
            foreach (Rhino.Geometry.Curve? c in CurveBroker.ToRhinoCurves(crvs.NonNullItems))
            {
                // Curves that fail to convert come back as null and are dropped rather than passed
                // to CreatePatch.
                if (c != null) patchInputs.Add(c);
            }

            //If given points, we convert them to Rhino.Geometry.Point instances
            //and add the valid ones to our list as well.
            if (pnts != null)
            {
                foreach (Point3d p in pnts.NonNullItems)
                {
                    // Invalid points, such as ones with unset or non-finite coordinates, are
                    // skipped so they never reach CreatePatch as constraints.
                    if (p.IsValid) patchInputs.Add(new Rhino.Geometry.Point(p));
                }
            }

            //Read the global absolute tolerance pin using our access object.
            access.GetTolerance(out double tol);

            //Construct the patch using Rhino functionality.
            Brep? b = Brep.CreatePatch(patchInputs, null, spans, spans, true, true, 1, flex, 0, new[] { false, false, false, false }, tol);

            //When the construction fails, the Rhino SDK simply
            //returns null and leaves us to figure out as follows.
            if (b == null)
            {
                // Returning here leaves the output empty, because there is no Brep to set.
                access.AddError("Patch surface could not be created.", "Patch surface construction failed due to unknown reasons.");
                return;
            }
            else if(!b.IsSurface)
            {
                // Unlike the null case, execution continues, so a Brep that is not a single
                // surface is still output alongside the error.
                access.AddError("Patch surface constructed is invalid.", "PatchSurface.IsSurface returned false.");
            }
            //Finally we can pass the results to the access class to be returned as
            //a surface parameter with nickname Sf to Grasshopper's parameter 
            //collection.
            access.SetItem(0, b);
        }
    }
}
