/*
 * Exposes one chosen measurement or classification of a tube. Process reads the tube and a
 * TubeProp value, and GetProperty maps that value to a tube member or a small derived test. The
 * result is returned boxed as object, so one generic output can carry booleans, numbers, planes or
 * lines.
 */
using System;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Standard;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component that unpacks information about a tube and returns requested properties.
    /// </summary>
    [IoId("00000000-ed93-4d0f-a18c-61856c70b744")]
    [Author("MarkT")]
    public sealed class TubeProperty : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeProperty"/> component.
        /// </summary>
        public TubeProperty() : base(new Nomen("Tube Property", "Compute a requested property of a tube, e.g. area, radii, or classification.", "Surface", "Analysis", 2)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeProperty"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeProperty(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTube("Tube", "Tb", "Tube to measure.").Set(new Tube(Plane.WorldXY, 5.0, 1.0, 2.0, double.PositiveInfinity));
            // Axis is the default, so an untouched component outputs the tube's axis.
            inputs.AddEnum<TubeProp>("Property", "Pr", "Property to measure.", TubeProp.Axis);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Property", "Pr", "Requested tube property. Could be a boolean, a number, a point, a line, or whatever the type of the requested property is.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Tube tube);
            access.GetItem(1, out TubeProp property);
            access.SetItem(0, GetProperty(tube, property));
        }

        /// <summary>
        /// Minimum and maximum compare only the outer radii Radius1 and Radius2. LineLike needs
        /// both radii exactly zero, and TruncLike needs both positive and unequal; both use exact
        /// comparisons. For the default tube with radii 1 and 2, the minimum is 1, the maximum is 2
        /// and TruncLike is true. An enum value with no arm reaches the discard arm and throws
        /// ArgumentException naming that value.
        /// </summary>
        private static object GetProperty(Tube t, TubeProp property) => property switch
        {
            TubeProp.Plane => t.Plane,
            TubeProp.Axis  => t.Axis,
            TubeProp.Profile => t.Profile,
            TubeProp.RadiusLowerInner => t.Radius1Inner,
            TubeProp.RadiusLowerOuter => t.Radius1,
            TubeProp.RadiusUpperInner => t.Radius2Inner,
            TubeProp.RadiusUpperOuter => t.Radius2,
            TubeProp.MinimumRadius => Math.Min(t.Radius1, t.Radius2),
            TubeProp.MaximumRadius => Math.Max(t.Radius1, t.Radius2),
            TubeProp.Height => t.Height,
            TubeProp.Slant  => t.SlantHeight,
            TubeProp.Wall => t.Wall,
            TubeProp.PerpWall => t.PerpendicularWall,
            TubeProp.Area => t.Area,
            TubeProp.Volume => t.Volume,
            TubeProp.LineLike => t.Radius1 == 0.0 && t.Radius2 == 0.0,
            TubeProp.ConeLike => t.IsConical,
            TubeProp.CylinderLike => t.IsCylindrical,
            TubeProp.TruncLike => t.Radius1 > 0.0 && t.Radius2 > 0.0 && t.Radius1 != t.Radius2, 
            TubeProp.Solid => t.IsSolid,
            TubeProp.Shell => t.IsShell,
            _ => throw new ArgumentException("Unknown tube property: " + property.ToString())
        };
    }
}
