/*
 * Builds a perspective viewport from camera and target points, a lens length referred to a 36
 * mm-wide sensor, and an aspect ratio, and also reports the resulting view angle. The lens presets
 * are defined here, and the aspect presets come from CreateSimpleParallelView. Process scales the
 * near and far clipping distances with the camera-to-target distance. It then sizes the frustum at
 * the near plane by similar triangles, so the framed angle depends only on lens length and ratio,
 * not on how far away the target is.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that creates a simple perspective view.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-9e15-46ff-80a9-246aadbb20bb")]
    public sealed class CreateSimplePerspectiveView : Component
    {
        /// <summary>
        /// Adds presets for lens length parameters.
        /// </summary>
        /// <param name="lens">Parameter to receive the presets.</param>
        public static void AddLensLengthPresets(Grasshopper2.Parameters.Parameter<double> lens)
        {
            lens.Presets.Add("14mm Ultra-wide", "Extreme wide angle lens.", 14);
            lens.Presets.Add("24mm Wide", "Wide angle lens.", 24);
            lens.Presets.Add("35mm Moderate Wide", "Moderate wide angle lens.", 35);
            lens.Presets.Add("50mm Normal", "Normal lens, similar to human vision.", 50);
            lens.Presets.Add("85mm Portrait", "Short telephoto, flattering for portraits.", 85);
            lens.Presets.Add("100mm Macro", "Macro lens.", 100);
            lens.Presets.Add("135mm Telephoto", "Telephoto lens.", 135);
            lens.Presets.Add("200mm Long Telephoto", "Long telephoto lens.", 200);
            lens.Presets.Add("500mm Near Isometric", "Absurdly long length approaching isometric projection.", 500);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateSimplePerspectiveView"/> class.
        /// </summary>
        public CreateSimplePerspectiveView()
            : base(new Nomen("Perspective View", "Create a perspective view projection from basic properties.", "Display", "View", 0, Rank.Normal))
        {
        }

        /// <inheritdoc cref="CreateSimplePerspectiveView()"/>
        public CreateSimplePerspectiveView(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddPoint("Camera", "Pc", "Location of view point.", Access.Item).Set(new Rhino.Geometry.Point3d(50, 50, 20));
            _ = inputs.AddPoint("Target", "Pt", "Location of target point.", Access.Item).Set(Rhino.Geometry.Point3d.Origin);

            inputs[0].Display = ObjectDisplay.Visible;
            inputs[1].Display = ObjectDisplay.Visible;

            // Both number parameters are kept in locals so presets can be attached to them after
            // creation.
            Grasshopper2.Parameters.Standard.NumberParameter lens = inputs.AddNumber("Lens Length", "Ll", "Lens length (in millimetres) for a canonical 36mm sensor.", new UiNumber(0, 50m, 25m, 500m), Access.Item);
            Grasshopper2.Parameters.Standard.NumberParameter ratio = inputs.AddNumber("Aspect Ratio", "As", "Frustum width to height aspect ratio.", new UiNumber(2, 1.33333333333333m, 0.1m, 10m), Access.Item);

            AddLensLengthPresets(lens);
            CreateSimpleParallelView.AddAspectRatioPresets(ratio);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "Perspective view with basic properties.");
            _ = outputs.AddAngle("View Angle", "An", "Resulting minimum view angle.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.Geometry.Point3d camera);
            _ = access.GetItem(1, out Rhino.Geometry.Point3d target);
            _ = access.GetItem(2, out double length);
            _ = access.GetItem(3, out double aspectRatio);

            // Lens length gets a lower bound of 1 and aspect ratio a strictly positive one,
            // keeping the divisions below finite.
            access.RectifyDomain(ref length, (1.0, 1e6), "lens length");
            access.RectifyDomain(ref aspectRatio, (0.000001, 1e6), "aspect ratio");

            Rhino.DocObjects.ViewportInfo view = new()
            {
                IsPerspectiveProjection = true
            };
            view.SetCameraLocation(camera);
            view.SetCameraDirection(target - camera);
            view.TargetPoint = target;
            // This is the sensor width in millimetres, and the sensor height follows from the
            // ratio. For example, 36 / 1.5 = 24 for a 3:2 ratio.
            const double width = 36;
            double heightY = width / aspectRatio;

            // Near and far are 1% and 10 times the camera-to-target distance, so a target 50 units
            // away gives 0.5 and 500. If the camera sits on the target, both become zero.
            double nc = 0.01 * camera.DistanceTo(target);
            double fc = 10 * camera.DistanceTo(target);

            // The half-width at the near plane comes from similar triangles: half the sensor width
            // (18) is to the lens length as x is to nc. With nc 0.5 and a 50 mm lens, x = 18 * 0.5
            // / 50 = 0.18.
            double x = 18 * nc / length;
            // The half-height is found the same way. A 3:2 ratio gives heightY 24, so y = 12 * 0.5
            // / 50 = 0.12.
            double y = 0.5 * heightY * nc / length;

            view.SetFrustum(-x, x, -y, y, nc, fc);
            view.SetCameraUp(Rhino.DocObjects.ViewportInfo.CalculateCameraUpDirection(camera, target - camera, 0));

            access.SetItem(0, view);
            // CameraAngle is in radians. It is converted to degrees, rounded to one decimal and
            // wrapped back into an Angle.
            access.SetItem(1, Grasshopper2.Types.Numeric.Angle.FromDegrees(Math.Round((180 / Math.PI) * view.CameraAngle, 1)));
        }
    }
}
