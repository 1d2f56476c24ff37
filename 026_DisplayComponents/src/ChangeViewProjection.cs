/*
 * Copies an incoming viewport and converts the copy to parallel, two-point perspective or ordinary
 * perspective, but only when it is not already in the requested mode. AddInputs registers View and
 * then Projection, and Process reads them back by the indices 0 and 1, so the two methods must
 * keep that order in step. The converted copy goes to the single output, and the upstream viewport
 * object is not touched.
 */
namespace DisplayComponents
{
    /// <summary>
    /// Represents a Grasshopper component that modifies the given view's projection type.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-5735-4466-87f2-40b6d1d32168")]
    public sealed class ChangeViewProjection : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeViewProjection"/> class.
        /// </summary>
        public ChangeViewProjection()
            : base(new Nomen("Change Projection", "Change the projection of a view to either parallel or perspective.", "Display", "View", 10, (Rank)21))
        {
        }

        /// <inheritdoc/>
        public ChangeViewProjection(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddView("View", "Vw", "View to modify.");
            // Perspective3 is passed as the initial value of the Projection input.
            _ = inputs.AddEnum("Projection", "Pr", "New projection type.", ViewProjection.Perspective3);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddView("View", "Vw", "View with modified projection.");
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Rhino.DocObjects.ViewportInfo view);
            _ = access.GetItem(1, out ViewProjection proj);
            // Work on a copy so the viewport received from upstream is not altered for other
            // consumers of the same data.
            view = new Rhino.DocObjects.ViewportInfo(view);

            // Any enum value not matched by a case leaves the switch without changes, so the copy
            // is output as received.
            switch (proj)
            {
                case ViewProjection.Parallel:

                    if (!view.IsParallelProjection)
                    {
                        // Passes false for the symmetric-frustum flag of the conversion.
                        _ = view.ChangeToParallelProjection(false);
                    }
                    break;

                case ViewProjection.Perspective2:

                    if (!view.IsTwoPointPerspectiveProjection)
                    {
                        if (view.IsParallelProjection)
                        {
                            // A parallel view has no lens to carry over, so the target distance is
                            // left unset and a 50 mm lens length is supplied. The current up
                            // vector is kept as the vertical that two-point perspective holds
                            // upright.
                            _ = view.ChangeToTwoPointPerspectiveProjection(Rhino.RhinoMath.UnsetValue, view.CameraUp, 50);
                        }
                        else
                        {
                            // Coming from a non-parallel view, this keeps the current target
                            // distance and 35 mm lens length so the framing stays close to what it
                            // was.
                            _ = view.ChangeToTwoPointPerspectiveProjection(view.TargetDistance(true), view.CameraUp, view.Camera35mmLensLength);
                        }
                    }
                    break;

                case ViewProjection.Perspective3:

                    if (!view.IsPerspectiveProjection)
                    {
                        if (view.IsParallelProjection)
                        {
                            // This uses the same fallback as the two-point branch: the target
                            // distance is unset and the lens length is 50 mm.
                            _ = view.ChangeToPerspectiveProjection(Rhino.RhinoMath.UnsetValue, false, 50);
                        }
                        else
                        {
                            // Otherwise the current target distance is kept, and 0 is passed as
                            // the lens length.
                            _ = view.ChangeToPerspectiveProjection(view.TargetDistance(true), false, 0);
                        }
                    }
                    break;
            }

            // The copy is output whether or not a conversion took place.
            access.SetItem(0, view);
        }
    }
}
