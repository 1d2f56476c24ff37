/*
 * Rebuilds a plane from its own origin and axes, negated or swapped according to the chosen
 * PlaneFlipMethod, and outputs it. Each case passes new x and y directions to the Plane
 * constructor, which derives the z-axis from them. The normal direction therefore follows from the
 * chosen case rather than being set directly.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-39e3-4711-b254-055f5565111b")]
    public sealed class FlipPlane : Component
    {
        public FlipPlane() :
    base(
    new Nomen("Flip Plane"
    , "Flip or reverse the axes of a plane in one of several standard ways."
    , "Vector"
    , "Plane"
    , 5
    , Rank.Obscure
    , null))
        {
        }
        public FlipPlane(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane to flip.").Set(Plane.WorldXY);
            inputs.AddEnum("Method", "Mt", "Flipping method", PlaneFlipMethod.SwapXAndY);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane with flipped or swapped axes.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out PlaneFlipMethod method);

            // The z-axis is x cross y, so FlipX, FlipY and SwapXAndY reverse the normal, while
            // FlipXAndY keeps it and turns the plane half a turn about it. Values outside the five
            // cases leave the plane unchanged.
            switch (method) {
                case PlaneFlipMethod.FlipX:
                    // From WorldXY this yields x (-1,0,0), y (0,1,0) and z (0,0,-1).
                    plane = new Plane(plane.Origin, -plane.XAxis, plane.YAxis);
                    break;

                case PlaneFlipMethod.FlipY:
                    plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
                    break;

                case PlaneFlipMethod.FlipXAndY:
                    plane = new Plane(plane.Origin, -plane.XAxis, -plane.YAxis);
                    break;

                case PlaneFlipMethod.SwapXAndY:
                    plane = new Plane(plane.Origin, plane.YAxis, plane.XAxis);
                    break;

                case PlaneFlipMethod.None:
                    // Do nothing.
                    break;
            }

            access.SetItem(0, plane);
        }
    }

    /// <summary>
    /// Choices offered by the Method input, where SwapXAndY is the default.
    /// </summary>
    public enum PlaneFlipMethod
    {
        None = 0,
        FlipX = 1,
        FlipY = 2,
        FlipXAndY = 3,
        SwapXAndY = 4
    }
}
