/*
 * Builds a parallel-projection viewport from camera and target points plus a frame width and a
 * width-to-height aspect ratio. The same class also holds a list of aspect-ratio presets, which
 * the perspective component reuses. Process passes size and ratio through RectifyDomain with
 * positive bounds, derives the frame height from them, and centres the frustum on the view axis.
 * Inputs are read back by the same indices in which AddInputs added them.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that creates a simple parallel view.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-b882-4670-91f4-9e7ed9ce348d")]
    public sealed class CreateSimpleParallelView : Component
    {
        /// <summary>
        /// Adds common aspect ratio presets to a parameter.
        /// </summary>
        /// <param name="ratio">Parameter to receive the presets.</param>
        public static void AddAspectRatioPresets(Grasshopper2.Parameters.Parameter<double> ratio)
        {
            // Each preset value is width divided by height, matching how Process divides the size
            // by the ratio. Portrait entries are therefore below 1 and landscape entries above 1.
            ratio.Presets.Add("1:1 Square", "Square frame.", 1.0);
            // 1 / sqrt(2) is about 0.7071 for portrait, and its reciprocal sqrt(2), about 1.4142,
            // is used for landscape.
            ratio.Presets.Add("A# Portrait", "ISO-216 A-series paper in portrait orientation.", 1.0 / Math.Sqrt(2));
            ratio.Presets.Add("A# Landscape", "ISO-216 A-series paper in landscape orientation.", 1.0 * Math.Sqrt(2));
            ratio.Presets.Add("6:13 Smartphone (2020)", "Smartphone portrait screen in the 2020's.", 6 / 13.0);
            ratio.Presets.Add("9:16 Smartphone (2015)", "Smartphone portrait screen in the late 2010's.", 9 / 16.0);
            ratio.Presets.Add("3:5 Smartphone (2010)", "Smartphone portrait screen in the early 2010's.", 3 / 5.0);
            ratio.Presets.Add("2:3 Smartphone (2000)", "Smartphone portrait screen in the mid 2000's.", 2 / 3.0);
            ratio.Presets.Add("5:4 Television", "Early television screens.", 5 / 4.0);
            ratio.Presets.Add("4:3 Fullscreen", "Early computer screens.", 4 / 3.0);
            ratio.Presets.Add("11:8 Academy", "Academy ratio.", 11 / 8.0);
            // Some presets are written as decimals rather than fractions. The values 1.43, 1.85
            // and 2.2 equal the 143/100, 37/20 and 11/5 in their labels.
            ratio.Presets.Add("143:100 IMAX", "IMAX film ratio.", 1.43);
            ratio.Presets.Add("3:2 35mm Film", "35 millimetre film negatives.", 3 / 2.0);
            ratio.Presets.Add("5:3 EU wide", "European widescreen format.", 5 / 3.0);
            ratio.Presets.Add("16:9 HD Video", "High definition video format.", 16 / 9.0);
            ratio.Presets.Add("37:20 US wide", "American widescreen format.", 1.85);
            ratio.Presets.Add("19:10 Digital IMAX", "Digital IMAX film ratio.", 19 / 10.0);
            ratio.Presets.Add("11:5 Panavision", "Super Panavision 70 format.", 2.2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateSimpleParallelView"/> class.
        /// </summary>
        public CreateSimpleParallelView()
            : base(new Nomen("Parallel View", "Create a parallel view projection from basic properties.", "Display", "View", 0, Rank.Normal))
        {
        }

        /// <inheritdoc cref="CreateSimpleParallelView()"/>
        public CreateSimpleParallelView(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddPoint("Camera", "Pc", "Location of view point.", Access.Item).Set(new Rhino.Geometry.Point3d(50, 50, 20));
            _ = inputs.AddPoint("Target", "Pt", "Location of target point.", Access.Item).Set(Rhino.Geometry.Point3d.Origin);

            inputs[0].Display = ObjectDisplay.Visible;
            inputs[1].Display = ObjectDisplay.Visible;

            _ = inputs.AddNumber("Frame Size", "Sz", "Width of the parallel frustum box in model units.", Access.Item).Set(100);
            // The new number parameter is handed straight to AddAspectRatioPresets, so this input
            // gets the same preset list as the perspective component's ratio input.
            AddAspectRatioPresets(inputs.AddNumber("Aspect Ratio", "As", "Frustum width to height aspect ratio.", new UiNumber(2, 1.33333333333333m, 0.1m, 10m), Access.Item));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "Parallel view with basic properties.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.Geometry.Point3d camera);
            _ = access.GetItem(1, out Rhino.Geometry.Point3d target);
            _ = access.GetItem(2, out double size);
            _ = access.GetItem(3, out double aspectRatio);

            // Both values pass by reference through RectifyDomain with strictly positive lower
            // bounds before aspectRatio is used as a divisor below.
            access.RectifyDomain(ref size, (0.01, 1e12), "frame size");
            access.RectifyDomain(ref aspectRatio, (0.000001, 1e6), "aspect ratio");

            Rhino.DocObjects.ViewportInfo view = new()
            {
                IsParallelProjection = true
            };
            view.SetCameraLocation(camera);
            view.SetCameraDirection(target - camera);
            view.TargetPoint = target;
            // Height follows from width over ratio. For example, size 100 with ratio 4/3 gives
            // heightY 75.
            double heightY = size / aspectRatio;
            // The frustum is centred on the view axis. With size 100 and heightY 75 it runs from
            // -50 to 50 horizontally and from -37.5 to 37.5 vertically, and near 0.1 and far 1000
            // are fixed.
            view.SetFrustum(-0.5 * size, 0.5 * size, -0.5 * heightY, 0.5 * heightY, 0.1, 1000);
            // The tilt is fixed at zero here, unlike the complex parallel variant, which takes it
            // as an input.
            view.SetCameraUp(Rhino.DocObjects.ViewportInfo.CalculateCameraUpDirection(camera, target - camera, 0));

            access.SetItem(0, view);
        }
    }
}
