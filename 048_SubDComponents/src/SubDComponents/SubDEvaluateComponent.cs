/*
 * A Grasshopper component that evaluates a SubD at a face given by identifier, corner index and
 * {uv} corner coordinate. It returns point, normal, tangent frame, and Gaussian and mean
 * curvature. Inputs are checked in order (null SubD, identifier sign, face lookup, corner range),
 * and each failure stops with an error. An out-of-range {uv} is instead clamped by
 * ClampCornerParameter with a warning. A SubDComponentParameter built from the checked inputs
 * drives three SubD evaluations, and outputs are filled as each succeeds, so a later failure
 * leaves earlier outputs set.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace SubDComponents
{
    /// <summary>Evaluates local surface properties at a corner parameter of a SubD face.</summary>
    public class SubDEvaluateComponent : GH_Component
    {
        /// <summary>Initializes a new instance of the <see cref="SubDEvaluateComponent"/> class.</summary>
        public SubDEvaluateComponent()
          : base("Evaluate SubD", "EvalSubD",
                "Evaluate local SubD surface properties at a face corner {uv} coordinate.",
                "Surface", "SubD")
        { }

        ///<inheritdoc/>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        ///<inheritdoc/>
        public override Guid ComponentGuid { get { return new Guid("{28736E2E-867A-420F-BB15-B25634A004D4}"); } }

        ///<inheritdoc/>
        protected override System.Drawing.Bitmap Icon { get { return null; } }

        ///<inheritdoc/>
        public override IEnumerable<string> Keywords
        {
            get
            {
                return new string[]{
                  "Evaluate",
                  "Curvature",
                  "Frame",
                };
            }
        }

        ///<inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "Base SubD", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Face", "F", "Identifier of the SubD face the point lies on", GH_ParamAccess.item);
            // Corner is the only input with a default value, 0. The other three inputs must be
            // supplied.
            pManager.AddIntegerParameter("Corner", "C", "Index of the face corner the {uv} coordinate is measured in", GH_ParamAccess.item, 0);
            pManager.AddPointParameter("Parameter", "uv", "{uv} coordinate inside the face corner, each running from 0 to 1/2. (0,0) is the corner vertex, (1/2,1/2) is the centre of the face.", GH_ParamAccess.item);

            // Index 3 is the {uv} input. Hiding it keeps the parameter pair from drawing as a
            // point in the viewport.
            pManager.HideParameter(3);
        }

        ///<inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "P", "Point at {uv}", GH_ParamAccess.item);
            pManager.AddVectorParameter("Normal", "N", "Normal at {uv}", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Frame", "F", "Tangent plane at {uv}", GH_ParamAccess.item);
            pManager.AddNumberParameter("Gaussian", "G", "Gaussian curvature at {uv}", GH_ParamAccess.item);
            pManager.AddNumberParameter("Mean", "M", "Mean curvature at {uv}", GH_ParamAccess.item);

            pManager.HideParameter(2);
        }

        ///<inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            SubD subD = null;
            int faceId = 0;
            int corner = 0;
            Point3d cornerParameter = Point3d.Unset;

            if (!access.GetData(0, ref subD)) return;
            if (!access.GetData(1, ref faceId)) return;
            if (!access.GetData(2, ref corner)) return;
            // Any missing input returns with no output and no message.
            if (!access.GetData(3, ref cornerParameter)) return;

            if (subD == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "SubD is null.");
                return;
            }
            // Zero and negative identifiers are rejected before the cast to uint below, which
            // would turn -1 into a very large identifier.
            if (faceId <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, faceId + " is not a valid SubD face identifier.");
                return;
            }
            SubDFace face = subD.Faces.Find((uint)faceId);
            if (face == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This SubD has no face with identifier " + faceId + ".");
                return;
            }
            // A face has as many corners as edges, so valid corners run from 0 to EdgeCount - 1.
            // On a quad, corner 4 is rejected.
            if (corner < 0 || corner >= face.EdgeCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Corner " + corner + " is out of range, face " + faceId + " has " + face.EdgeCount + " corners.");
                return;
            }

            bool uClamped;
            bool vClamped;
            // X and Y of the input point carry u and v, and Z is ignored.
            double u = ClampCornerParameter(cornerParameter.X, out uClamped);
            double v = ClampCornerParameter(cornerParameter.Y, out vClamped);
            // One warning covers both coordinates.
            if (uClamped || vClamped)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "{uv} coordinate was outside the face corner and has been clamped to [0,1/2].");

            // Face identifier, corner count and corner index together locate the corner region in
            // which u and v are measured.
            SubDComponentParameter parameter = SubDComponentParameter.CreateFaceParameter((uint)faceId, face.EdgeCount, corner, u, v);
            // If IsSet is false, the parameter could not be formed and nothing is evaluated.
            if (!parameter.IsSet)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not build a SubD surface parameter from these inputs.");
                return;
            }

            Point3d point;
            // The point-only evaluation comes first, so the point output is set even if the
            // derivative evaluation below fails.
            if (!subD.Evaluate(parameter, out point))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The SubD could not be evaluated at this parameter.");
                return;
            }
            access.SetData(0, point);

            Vector3d ss, st, normal;
            // This evaluation also returns the tangent vectors ss and st and the normal. The point
            // is overwritten with the value this call returns.
            if (!subD.Evaluate(parameter, out point, out ss, out st, out normal))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The tangent plane is not available at this parameter. Only the point was evaluated.");
                return;
            }
            if (normal.IsValid)
                access.SetData(1, normal);

            // The frame uses ss as its X axis and normal × ss as its Y axis, so its Z lies along
            // the normal. For example, ss = (1,0,0) and normal = (0,0,1) give Y = (0,1,0).
            var frame = new Plane(point, ss, Vector3d.CrossProduct(normal, ss));
            // An invalid plane, for example from a zero-length ss, leaves output 2 empty without a
            // message.
            if (frame.IsValid)
                access.SetData(2, frame);

            SurfaceCurvature curvature;
            if (subD.EvaluateCurvature(parameter, SubD.ExtraordinaryVertexCurvature.Limit, out curvature))
            {
                // The curvature object is disposed once both values have been copied to the
                // outputs.
                using (curvature)
                {
                    access.SetData(3, curvature.Gaussian);
                    access.SetData(4, curvature.Mean);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curvature could not be evaluated at this parameter.");
            }
        }

        /// <summary>Clamps a corner parameter to the valid [0, 1/2] range of each SubD face corner.</summary>
        /// <param name="t">Parameter value to clamp.</param>
        /// <param name="clamped">Value that indicates whether the parameter had to be clamped.</param>
        /// <returns>The clamped parameter value.</returns>
        private static double ClampCornerParameter(double t, out bool clamped)
        {
            // Values that RhinoMath.IsValidDouble rejects become 0, values below 0 become 0, and
            // values above 0.5 become 0.5. For example, 0.7 gives 0.5 with clamped true, while
            // 0.25 passes through with clamped false.
            clamped = false;
            if (!RhinoMath.IsValidDouble(t))
            {
                clamped = true;
                return 0.0;
            }
            if (t < 0.0)
            {
                clamped = true;
                return 0.0;
            }
            if (t > 0.5)
            {
                clamped = true;
                return 0.5;
            }
            return t;
        }
    }
}
