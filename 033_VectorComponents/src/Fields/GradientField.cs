/*
 * Turns a field into a gradient field through the library GradientField type, using an optional
 * sampling radius. A vector field input only raises a warning, and the field is still built. After
 * construction the radius the library type reports is compared with the one requested, and a
 * warning names the limit when they differ. The gradient field is output either way.
 */
using System;
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;

namespace VectorComponents.Fields
{
    [IoId("00000000-d1cc-4249-b8d4-6c2bb2a362bb")]
    [Author("ObleDor")]
    sealed public class GradientField : Component
    {
        public GradientField()
          : base(
            nomen: new Nomen(
              name: "Gradient Field",
              info: "Create a vector gradient field out of a scalar field by approximating its partial derivatives.",
              chapter: "Vector",
              section: "Field",
              slot: 5,
              rank: Rank.Normal
            )
          )
        {
        }

        public GradientField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a distance field around the world origin with a decay falloff,
            // which gives the component a usable field without any wiring.
            var distance = new Grasshopper2.Types.Fields.Standard.DistanceField(
                falloff: new DecayFunction(0.0, 10.0, 1.0),
                nearestOnly: true,
                shapes: new IPear[] { Garden.Pear(Point3d.Origin) }
            );
            inputs
              .AddField("Field", "Fl", "Scalar field to operate on.")
              .Set(distance);
            inputs
              .AddNumber("Radius", "Rd", "Optional sampling radius override for the approximation.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Vector Field", "Fl", "Vector gradient field.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            // When no radius is supplied, the library's default radius is used in its place.
            if (!access.GetItem(1, out double radius))
                radius = Grasshopper2.Types.Fields.Standard.GradientField.DefaultRadius;

            if (field.Type == FieldType.Vector)
                access.AddWarning("Vector Field Input", "The Gradient Field type is designed to operate on scalar fields, not vector fields.");

            var gradient = new Grasshopper2.Types.Fields.Standard.GradientField(field, radius);
            // A result radius differing from the request means the library type adjusted it. For
            // example, a request of 5 that comes back as 1 reports "Radius Too Big" and gives 1 as
            // the limit.
            if (gradient.Radius < radius)
                access.AddWarning("Radius Too Big", $"The radius may not be bigger than {gradient.Radius}.");
            else if (gradient.Radius > radius)
                access.AddWarning("Radius Too Small", $"The radius may not be smaller than {gradient.Radius}.");

            access.SetItem(0, gradient);
        }
    }
}
