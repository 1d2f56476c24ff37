/*
 * Copies an incoming viewport and resets its near and far clipping distances from an optional
 * depth interval, an optional box, or both. When a box is given, its corners are measured from a
 * plane through the camera location that has the near plane's orientation. The resulting depth
 * span replaces the interval if none was supplied, or is merged with it. The final distances get
 * small positive floors before they are applied to the copy.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that modifies the viewport's near and far plane clipping planes.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-2212-4a4d-bc62-a239f7a1e989")]
    public sealed class CropView : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CropView"/> class.
        /// </summary>
        public CropView()
            : base(new Nomen("Crop View", "Adjust the near and far plane limits of a view.", "Display", "View", 10))
        {
        }

        /// <inheritdoc/>
        public CropView(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddView("View", "Vw", "View to crop.");
            // Range may be missing, so Process relies on the boolean returned by GetItem rather
            // than on the value it reads.
            _ = inputs.AddInterval("Range", "Rn", "Optional depth range measured from the view camera location.", Access.Item, Requirement.MayBeMissing).Set(new Rhino.Geometry.Interval(1, 10));
            _ = inputs.AddBox("Box", "Bx", "Optional content box to be contained.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "View with modified projection.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.DocObjects.ViewportInfo view);
            // Whether Range was supplied decides below whether the box depth span is merged with
            // it or replaces it.
            bool rangeProvided = access.GetItem(1, out Rhino.Geometry.Interval range);
            bool boxProvided = access.GetItem(2, out Rhino.Geometry.Box box);
            view = new Rhino.DocObjects.ViewportInfo(view);

            // The plane takes the near plane's orientation but is moved to the camera, so
            // distances to it measure depth from the camera along the view axis.
            Rhino.Geometry.Plane camPlane = view.FrustumNearPlane;
            camPlane.Origin = view.CameraLocation;

            if (boxProvided)
            {
                // The bounds start at opposite infinities so the first corner sets both of them.
                double min = double.PositiveInfinity;
                double max = double.NegativeInfinity;

                foreach (Rhino.Geometry.Point3d corner in box.GetCorners())
                {
                    double dist = camPlane.DistanceTo(corner);

                    min = Math.Min(min, dist);
                    max = Math.Max(max, dist);
                }

                // Corners behind the camera give negative distances, and these are clamped to zero
                // so the span never starts behind it.
                Rhino.Geometry.Interval boxRange = new(Math.Max(0, min), Math.Max(0, max));

                // The union keeps the wider span. For example, range 1 to 10 and a box spanning 4
                // to 25 give 1 to 25.
                range = rangeProvided ? Rhino.Geometry.Interval.FromUnion(range, boxRange) : boxRange;
            }

            // The floors keep near at 1e-6 or more and far at 2e-6 or more, so both distances stay
            // positive.
            view.SetFrustumNearFar(Math.Max(1.0e-6, range.Min), Math.Max(2.0e-6, range.Max));

            access.SetItem(0, view);
        }
    }
}
