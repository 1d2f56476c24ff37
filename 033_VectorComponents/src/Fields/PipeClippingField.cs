/*
 * Clips an incoming field to a boundary made of pipes around centre curves. Process converts the
 * curve twig to Rhino curves and drops nulls. It stops with an error when no curves remain;
 * otherwise it hands the field, curves, radius field and invert flag to the library clipping
 * field.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using System.Linq;

namespace VectorComponents.Fields
{
    [IoId("00000000-1501-4136-914E-41508BA5E8A3")]
    [Author("ObleDor")]
    public sealed class PipeClippingField : Component
    {
        public PipeClippingField() : base(new Nomen("Pipe Clipping Field", "Clip a field to the boundary implied by a collection of pipes.", "Vector", "Field", 5, Rank.Normal, null))
        {
        }
        
        public PipeClippingField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("Field", "Fl", "Field to clip.", Access.Item, Requirement.MustExist).Set(1.0);
            // The default centre curves are a radius-4 circle on world XY and a line from the
            // origin to (7,7,0), so the component produces output with nothing connected.
            inputs.AddCurve("Curves", "Cs", "Centre curves for pipes.", Access.Twig, Requirement.MustExist).Set(new Circle(Plane.WorldXY, 4.0), new Line(0.0, 0.0, 0.0, 7.0, 7.0, 0.0));
            // The radius is itself a field rather than a number, and it is passed unchanged to the
            // clipping field.
            inputs.AddField("Radius", "Rd", "Radius of pipes.", new UiNumber(2, 1m, 0.1m, 100m), Access.Item, Requirement.MustExist);
            inputs.AddBoolean("Invert", "In", "If true, the field is clipped inside the pipe boundary.", Access.Item, Requirement.MustExist).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Clipped Field", "Fl", "Field clipped to new boundary.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetITwig(1, out ITwig curveT);

            access.GetItem(2, out Field radiusField);

            access.GetItem(3, out bool invert);

            // Only non-null twig items are converted. The next line also discards any entry the
            // conversion left null, so the array holds usable curves only.
            Curve[] curvesRaw = CurveBroker.ToRhinoCurves(curveT.NonNullItems).ToArray();
            Curve[] curves = curvesRaw.RemoveAll(c => c is null);

            // An empty result, for example from a twig whose items are all null, ends Process with
            // an error and no output.
            if (curves.Length == 0)
            {
                access.AddError("Insufficient Curves", "At least a single curve is required for a pipe clipping field.");
                return;
            }

            Grasshopper2.Types.Fields.Standard.PipeClippingField pipeField = new Grasshopper2.Types.Fields.Standard.PipeClippingField(field, curves, radiusField, invert);

            access.SetItem(0, pipeField);
        }
    }
}
