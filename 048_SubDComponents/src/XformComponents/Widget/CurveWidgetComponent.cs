/*
 * Turns a curve input into a draggable viewport slider, and reads the grip position back as
 * outputs. Each solve iteration stores a domain, size factor, optional color and the curve under
 * that iteration's index. SetDragCurve runs on a new or changed curve and builds a GH_NumberSlider
 * and a CurvePointGrip bound to that index. The dragCurve dictionary uses the same index as the
 * base class's slider data and is read by the bounding box, grip setup and cleanup. After solving,
 * AfterSolveInstance trims curves at or beyond ValueCount, then pushes the stored intervals and
 * parameters to the sliders.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using System.Drawing;
using Grasshopper.Kernel.Parameters;

namespace XformComponents.Widget
{
    public class CurveWidgetComponent : ScalarWidgetComponent
    {
        #region Members
        /// <summary>
        /// Curve per widget index. Keys come from RunCount - 1 in SolveInstance, so each solved
        /// item has its own entry.
        /// </summary>
        private Dictionary<int, Curve> dragCurve = new Dictionary<int, Curve>();
        #endregion



        #region Constructors
        public CurveWidgetComponent()
            : base(
            "Curve Widget",
            "CWidget",
            "Create a slider widget along a curve",
            "Transform",
            "Widget")
        {
        }
        #endregion



        #region Methods
        /// <summary>
        /// With no valid stored curve the result stays BoundingBox.Empty, so
        /// DisplayConduitBoundingBox gains nothing from this component.
        /// </summary>
        public override BoundingBox GetBoundingBox(RhinoViewport vp, double dpiscale)
        {
            var bbox = BoundingBox.Empty;
            // Takes every stored drag curve, whatever its index, so gaps in the keys are fine.
            foreach (var c in dragCurve.Values)
            {
                if (c != null && c.IsValid)
                    bbox.Union(c.GetBoundingBox(false));
            }
            return bbox;
        }

        /// <summary>
        /// Returns null both when no grip exists and when the stored grip is not a CurvePointGrip.
        /// </summary>
        private CurvePointGrip GetGrip(int index)
        {
            return base.GetGrip(index) as CurvePointGrip;
        }

        /// <summary>
        /// /// <para>The slider already has all the values stored internally.</para>
        /// <para>All we need is this grip to handle setting the slider values.</para>
        /// </summary>
        /// <param name="index"></param>
        public void SetGrip(int index)
        {
            // Builds the slider and grip only once per index. Later calls for an index that
            // already has a grip do nothing.
            if (base.GetGrip(index) == null)
            {
                var slider = new GH_NumberSlider();
                slider.NickName = GetSliderName(index);
                slider.Name = GetSliderName(index);
                slider.Slider.DecimalPlaces = GetDigits(index);
                slider.Slider.Type = GetAccuracy(index);
                // Domain and value are read from data already stored for this index, so
                // SolveInstance calls SetInterval before SetDragCurve reaches here.
                slider.Slider.Minimum = (decimal)GetInterval(index).Min;
                slider.Slider.Maximum = (decimal)GetInterval(index).Max;

                slider.Slider.Value = (decimal)GetParameter(index);

                slider.Slider.Font = GH_FontServer.StandardAdjusted;

                slider.Slider.DrawControlBorder = false;
                slider.Slider.DrawControlShadows = false;
                slider.Slider.DrawControlBackground = false;

                slider.Slider.TickCount = 11;
                slider.Slider.TickFrequency = 5;
                slider.Slider.RailDarkColour = Color.FromArgb(30, Color.Black);

                slider.Slider.TickDisplay = GH_SliderTickDisplay.Simple;
                slider.Slider.RailDisplay = GH_SliderRailDisplay.Simple;
                slider.Slider.Padding = new System.Windows.Forms.Padding(6, 2, 6, 1);
                slider.Slider.GripDisplay = GH_SliderGripDisplay.ShapeAndText;

                // Update the slider bounds and value
                slider.Slider.FixDomain();
                slider.Slider.FixValue();

                SetSlider(index, slider, null);

                // The closures capture index, so dragging the grip reads and writes the same
                // stored parameter that the slider and the P output use.
                var grip = new CurvePointGrip(
                    this,
                    index,
                    () => GetParameter(index),
                    v => SetParameter(index, v, false),
                    GetOverrideColor(index));

                if (grip != null)
                {
                    grip.SetupGrip(slider.Slider.DecimalPlaces);
                    SetGrip(index, grip);
                }
            }
        }

        public Curve GetDragCurve(int index)
        {
            if (dragCurve.ContainsKey(index))
                return dragCurve[index];
            return null;
        }

        public int DragCurveCount => dragCurve.Count;

        /// <summary>
        /// Samples the curves rather than comparing them fully: validity, degree, domain, start,
        /// end and mid points, and length. Each check uses exact equality, so any tiny numeric
        /// difference counts as a change.
        /// </summary>
        private bool IsCurveEqual(Curve c1, Curve c2)
        {
            // shortcut for the nulls
            if (c1 == null && c2 == null) return true;
            if (c1 == null || c2 == null) return false;

            // most likely the faster comparision for early invalidation
            if (!c1.IsValid || !c2.IsValid) return false;
            if (c1.Degree != c2.Degree) return false;
            if (c1.Domain != c2.Domain) return false;

            if (c1.PointAtStart != c2.PointAtStart) return false;
            if (c1.PointAtEnd != c2.PointAtEnd) return false;
            if (c1.PointAtMid != c2.PointAtMid) return false;

            if (c1.GetLength() != c2.GetLength()) return false;

            return true;
        }

        public void SetDragCurve(int index, Curve curve)
        {
            if (curve == null)
                return;

            // Runs only for a new index or a changed curve. Re-solving with an identical curve
            // keeps the existing grip and its cached parts.
            if (!dragCurve.ContainsKey(index) || !IsCurveEqual(dragCurve[index], curve))
            {
                dragCurve[index] = curve;

                // The grip must exist before GetGrip below can find it and clear its parts cache.
                // The UI update runs with the new curve already stored.
                SetGrip(index);

                EnableDisableUserInterfaceObject();

                var g = GetGrip(index);
                if (g != null)
                    g.ClearPartsCache();
            }
        }

        public void ClearDragLines()
        {
            // Remove unused drag curve data
            for (var i = dragCurve.Count - 1; i >= ValueCount; i--)
            {
                // Removes keys from the top down to ValueCount, e.g. four stored curves with
                // ValueCount 2 removes keys 3 then 2.
                dragCurve.Remove(i);
            }

            // If there aren't any values this also removes all data
            ClearWidgetData();
        }

        protected override bool CanEnableUserInterfaceObject()
        {
            return dragCurve.Values.Any(x => x != null || !x.IsValid);
        }
        #endregion



        #region Attribute Callbacks
        protected override void RegisterInputParams(GH_InputParamManager inputParamManager)
        {
            inputParamManager.AddCurveParameter("Curve", "C", "The curve that represents the slider", GH_ParamAccess.item);
            inputParamManager.AddIntervalParameter("Domain", "D", "The numeric domain of the slider", GH_ParamAccess.item);
            // Domain, Size and Color are optional. When one is missing, SolveInstance falls back
            // to the value already stored for that index.
            inputParamManager[1].Optional = true;
            inputParamManager.AddNumberParameter("Size", "S", "A scale factor which effects the size of the widget elements in the viewport", GH_ParamAccess.item, 1.0);
            inputParamManager[2].Optional = true;
            inputParamManager.AddColourParameter("Color", "C", "The color override. If left empty, the default color will be used.", GH_ParamAccess.item);
            inputParamManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager outputParamManager)
        {
            outputParamManager.AddNumberParameter("Parameter", "P", "The scaled parameter of the curve at the grip location", GH_ParamAccess.item);
            outputParamManager.AddNumberParameter("Distance", "D", "The distance along the curve from the start point to the grip location", GH_ParamAccess.item);
            // Hidden, so the output point does not draw its own preview in the viewport.
            var p = new Param_Point { Hidden = true };
            outputParamManager.AddParameter(p, "Point", "Pt", "The point dragged to on the curve", GH_ParamAccess.item);
        }
        #endregion



        #region Solver callbacks
        protected override void AfterSolveInstance()
        {
            // Trimming runs first, so curves for items no longer supplied are dropped before the
            // sliders are refreshed.
            ClearDragLines();

            // Update the slider
            SetSliderValues(Intervals.Values, Parameters);

            BeforeSolveInstance();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // check that there's at least one input provided
            if (Params.Input[0].DataType == GH_ParamData.@void &&
                Params.Input[1].DataType == GH_ParamData.@void &&
                Params.Input[2].DataType == GH_ParamData.@void &&
                Params.Input[3].DataType == GH_ParamData.@void)
                return;


            Curve crv = null;
            // A missing or invalid curve ends this iteration with no outputs and no stored data
            // changed for this index.
            DA.GetData(0, ref crv);
            if (crv == null || !crv.IsValid)
                return;

            Interval? domain = null;
            DA.GetData(1, ref domain);

            double? uiAdjust = null;
            DA.GetData(2, ref uiAdjust);

            Color? color = null;
            DA.GetData(3, ref color);

            // RunCount - 1 is the zero-based index of the current item, so each item of a list
            // input gets its own widget slot.
            var intervalToApply = GetInterval(RunCount - 1);
            if (domain.HasValue)
                intervalToApply = domain.Value;
            if (!intervalToApply.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The slider domain is not valid.");
                return;
            }


            // The absolute length is checked, so reversed domains pass. For example, 10 to 0
            // (length -10) is accepted, while 5 to 5 is rejected.
            if (Math.Abs(intervalToApply.Length) <= RhinoMath.SqrtEpsilon)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The range of the slider domain must be non-zero");
                return;
            }

            SetInterval(RunCount - 1, intervalToApply);

            var uiAdjustToApply = GetUiAdjustFactor(RunCount - 1);
            if (uiAdjust.HasValue)
                uiAdjustToApply = uiAdjust.Value;
            SetUiAdjustFactor(RunCount - 1, uiAdjustToApply);

            // Update the curve
            SetDragCurve(RunCount - 1, crv);

            // Set the override Color
            if (color.HasValue)
                SetOverrideColor(RunCount - 1, color.Value);


            var g = GetGrip(RunCount - 1);
            if (g != null)
            {
                g.UpdateGripLocation();
                // Sizes scale with the Size input but have floors. Size 2 gives radius 10 and
                // stroke 6. Size 0.3 gives 1.5 and 0.9, which are raised to 2.5 and 1.5.
                g.GripRadius = (float)System.Math.Max(5 * uiAdjustToApply, 2.5);
                g.GripStrokeWidth = (float)System.Math.Max(3 * uiAdjustToApply, 1.5);

                // Round Parameter here
                // Find the number of digits for the value
                var digits = GetDigits(RunCount - 1);
                var param = GetParameter(RunCount - 1);

                // Rounds to the slider's decimal places, e.g. 0.12345 with 2 digits outputs 0.12.
                DA.SetData(0, Math.Round(param, digits));

                // Check distance along curve from start point
                var pt = g.GripLocation;

                DA.SetData(2, pt);

                double value;
                // Projects the grip position back onto the curve to get a curve parameter. If that
                // fails, P and Pt are already set but D stays empty.
                if (!crv.ClosestPoint(pt, out value))
                    return;

                // Measures the length from the start of the curve's domain to that parameter, e.g.
                // a grip halfway along a 10-unit line gives 5.
                var interval = new Interval(crv.Domain.Min, value);
                var distance = crv.GetLength(interval);

                if (RhinoMath.IsValidDouble(distance))
                    DA.SetData(1, distance);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Distance calculation failed from start to parameter");
            }
        }
        #endregion

        #region Icon and Guid
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Widget_Linear_24x24;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this fixed Guid when loading saved
            // definitions, so changing it breaks existing files.
            get { return new Guid("e37f54c7-ade6-452e-9d6c-8e244b7ed063"); }
        }
        #endregion
    }
}
