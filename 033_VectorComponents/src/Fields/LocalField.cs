/*
 * Pairs points with values leaf by leaf and builds a field from the known values. The first
 * non-null value fixes the kind for the whole run: numbers (int or double) or vectors. Any mix of
 * kinds, or any other value type, sets an error and stops with no output. Pairs where both sides
 * are null are skipped silently, and pairs with only one null side are skipped with a warning. A
 * single surviving pair yields a constant field that ignores its point. Two or more pairs yield a
 * LocalField from the points and their values.
 */
using System.Collections.Generic;
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace VectorComponents.Fields
{
    [IoId("00000000-d393-42cb-b255-86d4910276e5")]
    [Author("ObleDor")]
    sealed public class LocalField : Component
    {
        public LocalField()
          : base(
            nomen: new Nomen(
              name: "Local Field",
              info: "Create a field seeded by a limited number of known values at given locations. " +
              "Samples are only affected by the nearest known value to them.",
              chapter: "Vector",
              section: "Field",
              slot: 1,
              rank: Rank.Normal
            )
          )
        {
        }

        public LocalField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddPoint("Value Points", "Pt", "Points with defined values.", Access.Twig)
              .Set(
                new Point3d(-1, 0, 0),
                new Point3d(1, 0, 0)
              );
            inputs
              .AddGeneric("Values", "Vs", "Defined values for each point. These must be either numbers or vectors.", Access.Twig)
              .Set(1, 2);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Local Field", "Fl", "Field with seeded values.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> points);
            access.GetITwig(1, out ITwig twig);

            // All three lists reserve the point twig's item count. Only l_point and one of the
            // value lists are filled.
            var l_point = new List<Point3d>(points.ItemCount);
            var l_lengths = new List<double>(l_point.Capacity);
            var l_vectors = new List<Vector3d>(l_point.Capacity);

            // The local functions below capture and update this shared state, so the first value
            // seen locks the kind for the rest of the loop.
            int type = 0; // 0=none, 1=scalar, 2=vector

            // Returns false after setting an error if vectors were already collected; the caller
            // then returns at once, so no field is output.
            bool AddScalar(double scalar)
            {
                if (type == 2)
                {
                    access.AddError("Mixed Values", "All values need to either by numbers, or all vectors.");
                    return false;
                }

                type = 1;
                l_lengths.Add(scalar);
                return true;
            }
            bool AddVector(Vector3d vector)
            {
                if (type == 1)
                {
                    access.AddError("Mixed Values", "All values need to either by numbers, or all vectors.");
                    return false;
                }

                type = 2;
                l_vectors.Add(vector);
                return true;
            }

            // Leaves are iterated by the point count; the value twig must have at least
            // as many leaves.
            if (twig.LeafCount < points.LeafCount)
            {
                access.AddError("Input mismatch.", "Each point requires a matching value.");
                return;
            }

            for (int i = 0; i < points.LeafCount; ++i)
            {
                bool null_point = points.NullAt(i);
                bool null_value = twig.NullAt(i);

                if (null_point && null_value)
                    continue;

                if (null_point || null_value)
                {
                    access.AddWarning("Input mismatch.", "Points/value pairs are only possible if neither is null.");
                    continue;
                }

                l_point.Add(points.ItemAt(i));

                var value = twig.ItemAt(i);
                // With the default points at x = -1 and x = 1 and the default values 1 and 2, both
                // values take the int branch, so a two-point scalar LocalField is built.
                if (value is double scalar)
                {
                    if (!AddScalar(scalar))
                        return;
                }
                else if (value is int integer)
                {
                    // The int is widened to double, so integer and real values count as the same
                    // scalar kind.
                    if (!AddScalar(integer))
                        return;
                }
                else if (value is Vector3d vector)
                {
                    if (!AddVector(vector))
                        return;
                }
                else
                {
                    // Any value that is neither a number nor a vector stops Process with no
                    // output.
                    access.AddError("Invalid Input", $"Values must be either all points or all vectors.");
                    return;
                }
            }

            switch (type)
            {
                case 0:
                    // With no valid pair, only a warning is raised and the output is left unset.
                    access.AddWarning("Empty Input", "At least one input point/value pair is required to create a field.");
                    break;
                case 1:
                    // A single value needs no location, so a constant field is built and the point
                    // is discarded.
                    if (l_lengths.Count == 1)
                        access.SetItem(0, new ConstantScalarField(l_lengths[0]));
                    else
                        access.SetItem(0, new Grasshopper2.Types.Fields.Standard.LocalField(l_point.ToArray(), l_lengths.ToArray()));
                    break;
                case 2:
                    if (l_vectors.Count == 1)
                        access.SetItem(0, new ConstantVectorField(l_vectors[0]));
                    else
                        access.SetItem(0, new Grasshopper2.Types.Fields.Standard.LocalField(l_point.ToArray(), l_vectors.ToArray()));
                    break;
            }
        }
    }
}
