/*
 * Measures the volume, centroid, mass and principal inertia of one shape or a twig of shapes.
 * Process collects the non-null pears and reads each one's density from metadata through
 * HarvestDensities. It computes volume mass properties for each mesh or surface and converts
 * volume times density into kilogrammes or pounds, depending on the document units. Compact then
 * drops the shapes that failed, keeping their densities alongside. The densities weight the
 * combined mass properties, whose centroid feeds AssignPrincipleMomentsOfInertia. The mass
 * output's description is rewritten whenever the chosen unit changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using UnitSystem = Grasshopper2.Parameters.Standard.UnitSystem;

namespace AnnotationComponents.Analysis
{
    [IoId("00000000-6a1e-41e2-8123-49f7a41e205c")]
    [Author("ObleDor")]
    public sealed class VolumeCentroid : ModularComponent
    {
        /// <summary>
        /// The {units} and {explain} placeholders are filled twice: AddOutputs fills them with
        /// provisional text, and Process fills them with pounds or kilogrammes and a reason.
        /// </summary>
        private const string MassInfo = "Total mass of shapes in {units}, when density meta data has been assigned. {explain}";

        public VolumeCentroid()
        : base(new Nomen("Volume Centroid", "Measure the volume properties of an object or a collection of objects.", "Data", "Metric", 0, Rank.Vital))
        {}

        public VolumeCentroid(IReader reader)
        : base(reader)
        {}

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // A box 4 units long and 0.5 by 0.5 in section, centred on the origin, serves as the
            // Shape input's preset value.
            var helpShape = new Box(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-0.25, 0.25), new Interval(-0.25, 0.25));

            var pShape = inputs.RegularAdder.AddGeneric("Shape", "Sh", "Meshes or surfaces for volume measurement.", Access.Item, Requirement.MustExist);
            pShape.Set(helpShape);
            // Allowing both items and twigs means the access mode can change, which is why Process
            // checks AccessIn(0) before reading.
            pShape.AccessVariability = AccessVariability.ItemsAndTwigs;
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddNumber("Volume", "Vo", "Volume of shapes.", Access.Item);
            outputs.RegularAdder.AddPoint("Centroid", "Ct", "Volume centroid point of shapes.", Access.Item);

            // No document units are known before the first solve, so the explanation is left
            // empty.
            string mass = MassInfo.Replace("{units}", ", as of yet, unknown units").Replace("{explain}", string.Empty);
            outputs.AddHiddenNumber("Mass", "Ms", mass, "Physical", OpenColor.Pink7, Access.Item);
            outputs.AddHiddenVector("Principal Axes", "Ax", "Principal axes of inertia (max=pink, mid=lime, min=blue).", "Physical", OpenColor.Orange7, Access.Twig);
            outputs.AddHiddenNumber("Principal Moments", "Mo", "Principal moments of inertia.", "Physical", OpenColor.Yellow8, Access.Twig);

            //Apply them an icon, because they otherwise lack anything
            outputs[2].CustomValues.Set("__icon", "VolumeCentroidMass");
            // The indices 2, 3 and 4 follow the order in which mass, axes and moments were added
            // above.
            outputs[3].CustomValues.Set("__icon", "VolumePrincipalAxes");
            outputs[4].CustomValues.Set("__icon", "VolumePrincipalMoments");
        }

        protected override void Process(IDataAccess access)
        {
            IPear[] shapes = null;
            // In item mode the single pear is wrapped in an array and may still be null. The null
            // removal below handles both modes.
            if (access.AccessIn(0) == Access.Item)
            {
                access.GetIPear(0, out var shape);
                shapes = new[] {shape};
            }
            else
            {
                access.GetITwig(0, out var twig);
                shapes = twig.NonNullPears.ToArray();
            }

            //Remove null shapes
            shapes = shapes.RemoveAll(p => p is null);

            // With no shapes left, the method returns before setting any output.
            if (shapes.Length == 0)
            {
                access.AddError("Insufficient Shapes", "At least one shape is required for a volume calculation.");
                return;
            }

            access.GetUnitSystem(out UnitSystem unit);
            // Densities line up with shapes by index and default to 1 when absent or ignored.
            double[] densities = HarvestDensities(access, shapes);

            double[] masses = new double[shapes.Length];
            var properties = new VolumeMassProperties[shapes.Length];
            // properties[i] stays null when a shape is unsupported or its computation fails. Later
            // steps skip such entries.
            for (int i = 0; i < shapes.Length; i++)
            {
                object item = shapes[i].Item;

                if (item is Mesh mesh)
                {
                    properties[i] = VolumeMassProperties.Compute(mesh, true, true, true, true);
                    if (properties[i] is null)
                        access.AddWarning("Invalid Volume", "One of the input shape volumes could not be computed.");
                    continue;
                }

                // Anything that isn't a mesh goes through a brep conversion, and a null result
                // means the shape is unsupported.
                var brep = SurfaceBroker.ToBrep(item);
                if (!(brep is null))
                {
                    properties[i] = VolumeMassProperties.Compute(brep, true, true, true, true);
                    if (properties[i] is null)
                        access.AddWarning("Invalid Volume", "One of the input shape volumes could not be computed.");
                    continue;
                }

                access.AddWarning("Unsupported Shape", "Only meshes and surfaces can be used for volume centroid computations.");
            }

            // This factor converts document lengths to metres; it is cubed below for volumes.
            double scale = UnitSystem.ResolveScalingFactor(unit.System, Rhino.UnitSystem.Meters);
            // Rhino volumes are in document units cubed. Cubing the length factor to metres gives
            // cubic metres, and 1000 turns that into litres. With density in kg per litre this
            // yields kilograms, e.g. 1000 cm³ at density 1 gives 1.
            scale = 1000.0 * Math.Pow(scale, 3.0);

            //Update the mass parameter information if we need to.
            bool imperial = unit.System.IsImperial();
            string mass = MassInfo;
            if (imperial)
            {
                // Multiplying by 2.204623, the number of pounds per kilogram, turns the mass into
                // pounds.
                scale *= 2.204623;
                mass = mass.Replace("{units}", "pounds").Replace("{explain}", "Pounds were chosen because your Rhino document uses imperial units.");
            }
            else
                mass = mass.Replace("{units}", "kilogrammes").Replace("{explain}", "Kilogrammes were chosen because your Rhino document uses metric units.");

            var pMass = Parameters.Output(2);
            // The texts are compared first, so the description is replaced only when the unit
            // choice differs from what is shown.
            if (pMass.Nomen.Info != mass)
                pMass.ModifyNameAndInfo(pMass.Nomen.Name, mass);

            // Each mass is scaled volume times its own density; failed shapes keep 0. For example,
            // 1000 cm³ at density 2 in a metric document gives 2.
            for (int i = 0; i < masses.Length; i++)
            {
                if (!(properties[i] is null))
                    masses[i] = scale * properties[i].Volume * densities[i];
            }

            // Compact keeps the surviving properties and their densities in the same order, so the
            // densities can serve as weights for the weighted sum.
            var valid = Compact(properties, densities, out double[] weights);
            if (valid.Length == 0)
            {
                access.AddWarning("Insufficient Volumes", "None of the input shapes yielded a measurable volume.");
                return;
            }
            //When all the weights are zero, the weighted averaging mass properties fail
            if (weights.Sum() == 0.0)
                weights = ArrayEx.Create(1.0, valid.Length);

            // The combined properties may be null, which the centroid step below turns into an
            // invalid point.
            var mp = VolumeMassProperties.WeightedSum(valid, weights);

            // Volume is summed unweighted in document units, unlike mass, together with the
            // reported errors.
            double volume = 0.0, error = 0.0;
            foreach (var vol in valid)
            {
                volume += vol.Volume;
                error += vol.VolumeError;
            }

            //Post process the outputs
            volume = Maths.RoundWithinError(volume, Math.Max(1.0E-10, 0.5 * error));
            // Mass is rounded within a fixed 1e-8, since its errors aren't tracked.
            double totalMass = Maths.RoundWithinError(masses.Sum(), 1.0E-8);

            access.SetItem(0, volume);
            access.SetItem(2, totalMass);

            //Consider only the valid shapes for centroid computation
            var point = mp is null ? Point3d.Unset : mp.Centroid;
            // Volume and mass are already set at this point, so an invalid centroid only leaves
            // the centroid and inertia outputs empty.
            if (!point.IsValid)
            {
                access.AddWarning("Invalid Centroid", "No valid volume centroid could be computed.");
                return;
            }

            access.SetItem(1, point);
            AssignPrincipleMomentsOfInertia(access, point, mp);
        }

        /// <summary>
        /// Two passes are made: one counts the non-null entries, the other copies them with their
        /// matching weights. The weights array must be at least as long as the properties. For
        /// example, [a, null, b] with weights [2, 5, 3] yields [a, b] and [2, 3].
        /// </summary>
        internal static T[] Compact<T>(T[] properties, double[] weights, out double[] compacted)
        where T : class
        {
            int count = 0;
            for (int i = 0; i < properties.Length; i++)
            {
                if (!(properties[i] is null))
                    count++;
            }

            var valid = new T[count];
            compacted = new double[count];

            int current = 0;
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i] is null)
                    continue;
                valid[current] = properties[i];
                compacted[current] = weights[i];
                current++;
            }

            return valid;
        }

        /// <summary>
        /// Every density starts at 1. Metadata that doesn't parse leaves the 1 silently in place.
        /// Negative, NaN or infinite values are counted as invalid and also keep 1. countAll counts
        /// every non-null pear, so missing and invalid densities both prevent countAll from
        /// matching countValid.
        /// </summary>
        internal static double[] HarvestDensities(IDataAccess access, IPear[] pears)
        {
            double[] densities = ArrayEx.Create(1.0, pears.Length);

            int countAll = 0, countValid = 0, countInvalid = 0;
            for (int i = 0; i < pears.Length; i++)
            {
                if (pears[i] is null)
                    continue;
                countAll++;
                if (!StandardNames.Physics.ParseDensity(pears[i].Meta, out double density))
                    continue;
                if (density < 0.0 || double.IsNaN(density) || double.IsInfinity(density))
                {
                    countInvalid++;
                    continue;
                }
                countValid++;
                densities[i] = density;
            }

            //Report obvious errors with the input
            if (countInvalid > 0)
                access.AddWarning("Invalid Densities", "Densities must be finite and cannot be negative. Those which are not have been ignored.");
            // If only some shapes have valid densities, all of them are reset to 1. For example,
            // three shapes with two valid densities all get 1. If none are valid, the defaults
            // stay without this warning.
            if (countValid > 0 && countAll != countValid)
            {
                access.AddWarning("Insufficient Densities", "Not all shapes were associated with a density metadata value. All densities will be ignored.");
                densities.SetAll(1.0);
            }

            return densities;
        }

        private void AssignPrincipleMomentsOfInertia(
            IDataAccess access,
            Point3d centroid,
            VolumeMassProperties total)
        {
            //Now for the centroid moments and principle axes assignment
            double Iu, Iv, Iw;
            Vector3d Pu, Pv, Pw;
            // The moments and axes are sorted before rc is checked, whether or not the computation
            // succeeded.
            bool rc = total.CentroidCoordinatesPrincipalMomentsOfInertia(out Iu, out Pu, out Iv, out Pv, out Iw, out Pw);

            double[] moments = {Iu, Iv, Iw};
            var axes = new[] {Pu, Pv, Pw};
            // The moments are sorted ascending, and the axes array is reordered in step so each
            // axis stays paired with its moment.
            Array.Sort(moments, axes);

            // A failure is reported as an error only when one of the two hidden outputs is shown;
            // otherwise the method just returns.
            if (!rc)
            {
                //Check whether these outputs have been exposed
                if (ModularOutputs.IsVisible(3) || ModularOutputs.IsVisible(4))
                    access.AddError("Invalid Moments", "The principal moments of inertia could not be computed.");
                return;
            }

            //Build the outputs
            var common = MetaData.Empty.Add(StandardNames.Display.Anchor, centroid);
            var u = Garden.Pear(axes[0], common.Add(StandardNames.Display.Colour, OpenColor.Pink8));
            var v = Garden.Pear(axes[1], common.Add(StandardNames.Display.Colour, OpenColor.Lime7));
            var w = Garden.Pear(axes[2], common.Add(StandardNames.Display.Colour, OpenColor.Blue6));
            access.SetTwig(3, Garden.TwigFromPears(new[] {u, v, w}));
            // The moments list keeps the same sorted order as the axes twig, so items at equal
            // positions correspond.
            access.SetTwig(4, Garden.TwigFromList(moments));
        }
    }
}
