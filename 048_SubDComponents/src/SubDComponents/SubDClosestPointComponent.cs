/*
 * A Grasshopper component that projects a sample point onto a SubD surface. It reports the hit
 * point, the distance to it, the surface normal there and the face-corner parameter of the hit.
 * The closest-point search yields a SubDComponentParameter, which is reused twice: to evaluate the
 * normal, and through SubDParameterUtil.TryGetOutputs to split into face identifier, corner and
 * {uv}. Point and distance are always written once the search succeeds. The other outputs stay
 * empty when their step fails.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;


namespace SubDComponents
{
    /// <summary>Finds the closest point on a SubD surface.</summary>
    public class SubDClosestPointComponent : GH_Component
    {
        /// <summary>Initializes a new instance of the <see cref="SubDClosestPointComponent"/> class.</summary>
        public SubDClosestPointComponent()
          : base("SubD Closest Point", "SubD CP",
                "Find the closest point on a SubD surface.",
                "Surface", "SubD")
        { }

        ///<inheritdoc/>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        ///<inheritdoc/>
        public override Guid ComponentGuid { get { return new Guid("{45972A96-C191-4702-A633-308914B04643}"); } }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon { get { return null; } }

        ///<inheritdoc/>
        public override IEnumerable<string> Keywords
        {
            // These extra search terms let the component be found by these words in the canvas
            // search.
            get
            {
                return new string[]{
                  "CP",
                  "Nearest",
                  "Pull",
                };
            }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "Base SubD", GH_ParamAccess.item);
            pManager.AddPointParameter("Point", "P", "Sample point", GH_ParamAccess.item);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "P", "Closest point on the SubD surface", GH_ParamAccess.item);
            pManager.AddVectorParameter("Normal", "N", "Surface normal at the closest point", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "D", "Distance between the sample point and the SubD", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Face", "F", "Identifier of the SubD face the point lies on", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Corner", "C", "Index of the face corner the {uv} coordinate is measured in", GH_ParamAccess.item);
            pManager.AddPointParameter("Parameter", "uv", "{uv} coordinate inside the face corner, each running from 0 to 1/2. (0,0) is the corner vertex, (1/2,1/2) is the centre of the face.", GH_ParamAccess.item);

            // Index 5 is the {uv} output. Hiding it keeps the parameter pair from being drawn as a
            // point in the viewport.
            pManager.HideParameter(5);
        }

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            SubD subD = null;
            // Unset marks the point as not yet read. GetData either overwrites it or the method
            // returns.
            Point3d point = Point3d.Unset;

            if (!access.GetData(0, ref subD)) return;
            if (!access.GetData(1, ref point)) return;
            // A null SubD is reported as an error, whereas a missing input returns silently.
            if (subD == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "SubD is null.");
                return;
            }

            Point3d closestPoint;
            SubDComponentParameter componentParameter;
            // On success, componentParameter identifies where on the surface the hit lies. It is
            // the only link between the search and the evaluations that follow.
            if (!subD.ClosestPoint(point, out closestPoint, out componentParameter))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not find the closest point.");
                return;
            }

            access.SetData(0, closestPoint);
            // Distance is measured from the original sample to the hit. For example, a sample 3
            // units straight above a flat face gives 3.
            access.SetData(2, point.DistanceTo(closestPoint));

            Vector3d normal;
            Point3d location;
            // This evaluation only supplies the normal. Its location is not used, because
            // closestPoint is already written. An invalid normal leaves output 1 empty without a
            // message.
            if (subD.Evaluate(componentParameter, out location, out normal)
              && normal.IsValid)
                access.SetData(1, normal);

            int faceId, corner;
            Point3d parameter;
            // Face, corner and {uv} are written together or not at all, depending on whether the
            // parameter splits into face outputs.
            if (SubDParameterUtil.TryGetOutputs(componentParameter, out faceId, out corner, out parameter))
            {
                access.SetData(3, faceId);
                access.SetData(4, corner);
                access.SetData(5, parameter);
            }
        }
    }
}
