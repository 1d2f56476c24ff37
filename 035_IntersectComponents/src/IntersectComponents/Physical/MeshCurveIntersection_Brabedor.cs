/*
 * Declares an obsolete Mesh-Curve component with a mesh and curve input, an absolute tolerance
 * pin, and regular outputs. It also has extra outputs grouped under a Details section. Process
 * does no computation; it only reports an error that points the user to the new Mesh-Curve
 * component.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace IntersectComponents.Physical;

[IoId("00000000-9381-4a07-8c2e-1f3b6d40ae72")]
[Author("Brabedor")]
[Obsolete]
public sealed class MeshCurveIntersection_BRABEDOR : ModularComponent, IPinCushion
{
    public MeshCurveIntersection_BRABEDOR() : base(new Nomen("Mesh-Curve", "Find the intersection of a mesh with a curve.", "Intersect", "Intersection", 10, Rank.Normal)) { }
    public MeshCurveIntersection_BRABEDOR(IReader reader) : base(reader) { }

    /// <summary>
    /// Loads the icon resource named for MeshCurveIntersection from that type's assembly, so both
    /// components share one icon.
    /// </summary>
    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("MeshCurveIntersection", typeof(MeshCurveIntersection));

    protected override void AddInputs(ModularInputAdder inputs)
    {
        // The default box runs from (0,-1,0) to (4,3,2) with 2 by 2 by 1 divisions. The default
        // line runs along the Z axis at x = 0, y = 0 from z = -10 to 10, which lies within the
        // box's x = 0 face.
        var mesh = Rhino.Geometry.Mesh.CreateFromBox(new BoundingBox(0, -1, 0, 4, 3, 2), 2, 2, 1);
        inputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh to intersect.", Access.Item).Set(mesh);

        var line = new Rhino.Geometry.Line(0, 0, -10, 0, 0, 10);
        inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to intersect with the mesh.", Access.Item).Set(line);
    }
    protected override void AddOutputs(ModularOutputAdder outputs)
    {
        outputs.RegularAdder.AddPoint("Points", "Pt", "Intersection points.");
        outputs.RegularAdder.AddEnum<MeshIntersectionType>("Type", "Ty", "Facet intersection type for each point.");
        // Facets uses tree access and Overlaps uses twig access, both in the Details group.
        // Overlaps is added as a hidden curve output.
        outputs.AddInteger("Facets", "Fi", "Mesh facet indices associated with each intersection point.", "Details", OpenColor.Cyan4, Access.Tree);
        outputs.AddHiddenCurve("Overlaps", "Ov", "Segments of the curve where it overlaps with the mesh.", "Details", OpenColor.Yellow5, Access.Twig);
    }
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get
        {
            yield return AbsoluteTolerancePin.Id;
        }
    }
    protected override void Process(IDataAccess access)
    {
        // All inputs are ignored and every output stays empty.
        access.AddError("Unavailable", "Mesh-Curve intersection is temporarily unavailable. Place a new Mesh-Curve component instead.");
    }
}
