/*
 * Makes the plug-in's features reachable by string name: OnLoad registers named callbacks for
 * constraint UI queries and for the Kangaroo goal and physical-system wrapper, then adds a
 * per-document panel, object properties and options pages. Each callback reads its inputs from a
 * NamedParametersEventArgs. If any input is missing, it returns without writing anything;
 * otherwise it writes results back into the same args under keys such as "svg", "setId", "ids",
 * "rc" and "value". Two helper types support interactive input: a point getter that resolves a
 * click to the nearest of a fixed set of points, and a borderless numeric dialog opened at the
 * mouse position.
 */
using ConstraintsUI.Commands;
using ConstraintsUI.ConstraintsManager;
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.KangarooWrapper;
using Eto.Drawing;
using KangarooSolver;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PlugInLoadTime = Rhino.PlugIns.PlugInLoadTime;

namespace ConstraintsUI
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
    /// "Show All Files" to see it in the "Solution Explorer" window).</para>
    ///</summary>
    public class ConstraintsUIPlugIn : PlugIn
    {
        /// <summary>
        /// Assigned once in OnLoad and only held here; nothing else in this class reads it.
        /// </summary>
        private ConstraintsDisplayConduit conduit;
        /// <summary>
        /// Rhino constructs the plug-in, and this assignment is what makes the static Instance
        /// property non-null afterwards.
        /// </summary>
        public ConstraintsUIPlugIn()
        {
            Instance = this;
        }

        /// <summary>
        /// The 16 by 16 size used for small tab and panel icons, built through GetConstraintsIcon.
        /// </summary>
        public static Icon ConstraintsIcon
        {
            get
            {
                return GetConstraintsIcon(16, 16);
            }
        }

        /// <summary>
        /// Looks up the constraints tab SVG among Rhino's Eto icon assets at the requested pixel
        /// size; the result comes from TryGet, so callers should allow for a missing icon.
        /// </summary>
        public static Icon GetConstraintsIcon(int width, int height)
        {
            return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(ResourceIds.Tabs_TabConstraintsSvg, new Size(width, height));
        }

        ///<summary>Gets the only instance of the ConstraintsUIPlugIn plug-in.</summary>
        public static ConstraintsUIPlugIn Instance
        {
            get; private set;
        }

        // You can override methods here to change the plug-in behavior on
        // loading and shut down, add options pages to the Rhino _Option command
        // and mantain plug-in wide options in a document.

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Callbacks are registered before the panel so that any name the panel's code calls is
            // already bound.
            SetKangarooFunctions();
            SetUiFunctions();

            // PanelType.PerDoc gives each document its own panel instance, which is why the
            // callbacks below look panels up by document serial number.
            Panels.RegisterPanel(this, typeof(ConstraintsPanel), LOC.STR("Constraints", this), null, ResourceIds.Tabs_TabConstraintsSvg, PanelType.PerDoc);




            conduit = new ConstraintsDisplayConduit();
            return LoadReturnCode.Success;
        }

        protected override void ObjectPropertiesPages(ObjectPropertiesPageCollection collection)
        {
            collection.Add(new ConstraintObjectProperties());
        }

        protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
        {
            pages.Add(new ConstraintsOptionsDialogPage());
        }
        /// <summary>
        /// Binds the "ConstraintsUI.*" names to handlers in this file and in RemoveConstraintsDlg;
        /// callers must use these exact strings.
        /// </summary>
        private void SetUiFunctions()
        {
            HostUtils.RegisterNamedCallback("ConstraintsUI.ShowRemoveConstraintsDlg", RemoveConstraintsDlg.ShowRemovedConstraintsDialog);
            HostUtils.RegisterNamedCallback("ConstraintsUI.GetSvgString", GetSvgString);
            HostUtils.RegisterNamedCallback("ConstraintsUI.GetViewportInput", GetViewportInput.ShowGetViewportInputDialog);
            HostUtils.RegisterNamedCallback("ConstraintsUI.GetConstraintsSet", GetConstraintsSet);
            HostUtils.RegisterNamedCallback("ConstraintsUI.GetSelectedConstraints", GetSelectedConstraints);
            HostUtils.RegisterNamedCallback("ConstraintsUI.SelectConstraintInManager", SelectConstraintInManager);
        }

        /// <summary>
        /// Returns SVG text for a resource id through the "svg" key; a missing "resourceId" returns
        /// with nothing set.
        /// </summary>
        public static void GetSvgString(object sender, NamedParametersEventArgs args)
        {
            if (!args.TryGetString("resourceId", out string resourceId))
                return;

            // In dark mode, every id that does not contain "view" is redirected to its dark-mode
            // variant.
            if (HostUtils.RunningInDarkMode && !resourceId.Contains("view"))
            {
                // Inserts before the last four characters, so an id such as "icon.svg" becomes
                // "icon_darkmode.svg".
                resourceId = resourceId.Insert(resourceId.Length - 4, "_darkmode");
            }

            // The SVG is loaded from the assembly that defines ImageResources, not from this
            // plug-in's assembly.
            string svg = ImageResources.SvgFromResourceId(resourceId, typeof(ImageResources).Assembly);
            args.Set("svg", svg);
        }
        /// <summary>
        /// Callers tell failure apart by whether "setId" is present: it is set only when the
        /// document exists and the lookup succeeds.
        /// </summary>
        public static void GetConstraintsSet(object sender, NamedParametersEventArgs args)
        {
            if (!args.TryGetUnsignedInt("docSerial", out uint docSerial))
                return;

            var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
            // The doc null check comes first, so GetConstraintsSet is never called for a serial
            // number with no live document.
            if (doc != null && ConstraintsCreationCmd.GetConstraintsSet(doc, out Guid setId, false))
            {
                args.Set("setId", setId);
            }
        }

        /// <summary>
        /// Reads the selection of the panel that belongs to the given document serial.
        /// </summary>
        public static void GetSelectedConstraints(object sender, NamedParametersEventArgs args)
        {
            if (!args.TryGetUnsignedInt("docSerial", out uint docSerial))
                return;

            var panel = Panels.GetPanel<ConstraintsPanel>(docSerial);
            // A hidden or never-created panel leaves "ids" unset rather than returning an empty
            // selection.
            if (panel != null && panel.Visible)
                args.Set("ids", panel.SelectedConstraints);
        }
        /// <summary>
        /// Both "docSerial" and "constraintId" are required; if either is missing, nothing happens.
        /// </summary>
        public static void SelectConstraintInManager(object sender, NamedParametersEventArgs args)
        {
            if (!args.TryGetUnsignedInt("docSerial", out uint docSerial) || !args.TryGetGuid("constraintId", out Guid id))
                return;

            var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
            if (doc != null)
            {
                var vm = doc.GetConstraintsViewModel();
                // The panel is opened before SelectItem so the selection lands in a panel the user
                // can see.
                if(!Panels.IsPanelVisible(typeof(ConstraintsPanel), true))
                {
                    Panels.OpenPanel(typeof(ConstraintsPanel), true);
                }
                // Selection goes through the document's view model rather than the panel, so the
                // same call works even while the panel is still opening.
                vm.SelectItem(id);
            }
        }

        /// <summary>
        /// Loading at startup runs OnLoad, and with it every callback registration, before any
        /// command or script can call these names.
        /// </summary>
        public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

        /// <summary>
        /// Maps every "Kangaroo.*" name one-to-one onto a NamedCallbacks handler; the name and the
        /// handler share the same suffix, so adding a goal type means adding one line here.
        /// </summary>
        private void SetKangarooFunctions()
        {
            HostUtils.RegisterNamedCallback("Kangaroo.CreatePhysicalSystem", NamedCallbacks.CreatePhysicalSystem);
            HostUtils.RegisterNamedCallback("Kangaroo.ReleasePhysicalSystem", NamedCallbacks.ReleasePhysicalSystem);
            HostUtils.RegisterNamedCallback("Kangaroo.ReleaseGoal", NamedCallbacks.ReleaseGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.AddGoalToPhysicalSystem", NamedCallbacks.AddGoalToPhysicalSystem);
            HostUtils.RegisterNamedCallback("Kangaroo.AddTemporaryGoal", NamedCallbacks.AddTemporaryGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.RemoveGoal", NamedCallbacks.RemoveGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemGetTolerance", NamedCallbacks.PhysicalSystemGetTolerance);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemSetTolerance", NamedCallbacks.PhysicalSystemSetTolerance);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemGetMaxIterations", NamedCallbacks.PhysicalSystemGetMaxIterations);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemSetMaxIterations", NamedCallbacks.PhysicalSystemSetMaxIterations);

            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemSetUseTemporaryGoals", NamedCallbacks.PhysicalSystemSetUseTemporaryGoals);
            HostUtils.RegisterNamedCallback("Kangaroo.SolvePhysicalSystem", NamedCallbacks.SolvePhysicalSystem);

            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemIsSolved", NamedCallbacks.PhysicalSystemIsSolved);

            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemAddParticle", NamedCallbacks.PhysicalSystemAddParticle);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemAddParticles", NamedCallbacks.PhysicalSystemAddParticles);
            HostUtils.RegisterNamedCallback("Kangaroo.PhysicalSystemGetParticles", NamedCallbacks.PhysicalSystemGetParticles);

            HostUtils.RegisterNamedCallback("Kangaroo.GoalGetPPos", NamedCallbacks.GoalGetPPos);
            HostUtils.RegisterNamedCallback("Kangaroo.GoalGetPIndex", NamedCallbacks.GoalGetPIndex);
            HostUtils.RegisterNamedCallback("Kangaroo.GoalSetPIndex", NamedCallbacks.GoalSetPIndex);
            HostUtils.RegisterNamedCallback("Kangaroo.GoalSetWeight", NamedCallbacks.GoalSetWeight);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateLengthGoal", NamedCallbacks.CreateLengthGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.SetLengthGoalTargetLength", NamedCallbacks.SetLengthGoalTargetLength);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateAngleGoal", NamedCallbacks.CreateAngleGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.SetAngleGoalTargetAngle", NamedCallbacks.SetAngleGoalTargetAngle);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateAnchorGoalPIndex", NamedCallbacks.CreateAnchorGoalPIndex);
            HostUtils.RegisterNamedCallback("Kangaroo.SetAnchorGoalTargetPoint", NamedCallbacks.SetAnchorGoalTargetPoint);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateEqualLengthGoal", NamedCallbacks.CreateEqualLengthGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateEqualAngleGoal", NamedCallbacks.CreateEqualAngleGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateCollinearGoal", NamedCallbacks.CreateCollinearGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateLengthRatioGoal", NamedCallbacks.CreateLengthRatioGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.SetLengthRatioGoalTargetLengthRatio", NamedCallbacks.SetLengthRatioGoalTargetLengthRatio);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateUnsignedAngleGoal", NamedCallbacks.CreateUnsignedAngleGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateParallelGoal", NamedCallbacks.CreateParallelGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateOnLineGoal", NamedCallbacks.CreateOnLineGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.SetOnLineGoalTargetLine", NamedCallbacks.SetOnLineGoalTargetLine);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateDirectionGoal", NamedCallbacks.CreateDirectionGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateOnPlaneGoal", NamedCallbacks.CreateOnPlaneGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateCoincidentGoal", NamedCallbacks.CreateCoincidentGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreatePointOnLineGoal", NamedCallbacks.CreatePointOnLineGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateArcGoal", NamedCallbacks.CreateArcGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.GetArcGoalOutput", NamedCallbacks.GetArcGoalOutput);
            HostUtils.RegisterNamedCallback("Kangaroo.SetArcGoalConstrainRadius", NamedCallbacks.SetArcGoalConstrainRadius);
            HostUtils.RegisterNamedCallback("Kangaroo.SetArcGoalTargetRadius", NamedCallbacks.SetArcGoalTargetRadius);
            HostUtils.RegisterNamedCallback("Kangaroo.SetArcGoalConstrainAngle", NamedCallbacks.SetArcGoalConstrainAngle);
            HostUtils.RegisterNamedCallback("Kangaroo.SetArcGoalTargetAngle", NamedCallbacks.SetArcGoalTargetAngle);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateAlignedLengthGoal", NamedCallbacks.CreateAlignedLengthGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateOffsetGoal", NamedCallbacks.CreateOffsetGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateArcOffsetGoal", NamedCallbacks.CreateArcOffsetGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateToLineGoal", NamedCallbacks.CreateToLineGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateSignedPerpendicularGoal", NamedCallbacks.CreateSignedPerpendicularGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreatePullToPointLimitedGoal", NamedCallbacks.CreatePullToPointLimitedGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.SetPullToPointLimitedTarget", NamedCallbacks.SetPullToPointLimitedTarget);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateClampLengthGoal", NamedCallbacks.CreateClampLengthGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateLengthLimitedGoal", NamedCallbacks.CreateLengthLimitedGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreateOnCurveGoal", NamedCallbacks.CreateOnCurveGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateOnArcGoal", NamedCallbacks.CreateOnArcGoal);
            HostUtils.RegisterNamedCallback("Kangaroo.CreateAlongArcGoal", NamedCallbacks.CreateAlongArcGoal);

            HostUtils.RegisterNamedCallback("Kangaroo.CreatePullToPointLimitedGoalPIndex", NamedCallbacks.CreatePullToPointLimitedGoalPIndex);

            // Passes eight ConstraintsEventWatcher procedures to native code: added, removed and
            // changed events for single constraints and for constraint sets, plus added and
            // removed events for constraint widgets.
            UnsafeNativeMethods.SetConstraintEventWatcherHooks(
                ConstraintsEventWatcher.ConstraintAddedProc,
                ConstraintsEventWatcher.ConstraintRemovedProc,
                ConstraintsEventWatcher.ConstraintChangedProc,
                ConstraintsEventWatcher.ConstraintsAddedProc,
                ConstraintsEventWatcher.ConstraintsRemovedProc,
                ConstraintsEventWatcher.ConstraintsChangedProc,
                ConstraintsEventWatcher.ConstraintWidgetAddedProc,
                ConstraintsEventWatcher.ConstraintWidgetRemovedProc
                );
        }
    }
    /// <summary>
    /// A GetPoint that previews, and then returns, the index of whichever point in a fixed array is
    /// nearest to the cursor.
    /// </summary>
    class GetPointFromSet : GetPoint
    {
        /// <summary>
        /// Candidate points, in the order whose indices TryGetIndex reports.
        /// </summary>
        private Point3d[] pts;
        /// <summary>
        /// Pure blue (RGB 0, 0, 255), used for both the point markers and the guide line.
        /// </summary>
        private System.Drawing.Color drawColor = System.Drawing.Color.FromArgb(0, 0, 255);
        public GetPointFromSet(Point3d[] pts)
        {
            this.pts = pts;
        }

        /// <summary>
        /// On every mouse move, draws each candidate as a 4-pixel circle and a line from the cursor
        /// to the nearest one, so the user sees which point a click would pick.
        /// </summary>
        protected override void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            // Starting at double.MaxValue means the first point always becomes the initial nearest
            // point.
            double dist = double.MaxValue;
            int index = -1;
            for(int i = 0; i < pts.Length; i++)
            {
                double newDist = e.CurrentPoint.DistanceTo(pts[i]);
                // The comparison is strict, so on equal distances the earlier index wins; for
                // example, two points both 5 units from the cursor resolve to the lower index.
                if (newDist < dist)
                {
                    index = i;
                    dist = newDist;
                }

                e.Display.DrawPoint(pts[i], PointStyle.Circle, 4, drawColor);
            }
            // Stays -1 only when the array is empty, in which case no guide line is drawn.
            if(index != -1)
            {
                e.Display.DrawLine(new Line(e.CurrentPoint, pts[index]), drawColor, 1);
            }
        }

        /// <summary>
        /// Runs the interactive Get and repeats the nearest-point search on the picked point, using
        /// the same tie rule as the preview so the result matches what was drawn.
        /// </summary>
        public bool TryGetIndex(out int index)
        {
            index = -1;
            GetResult rc = Get();

            // Cancel, an option or any other non-point result ends the call with index left at -1.
            if (rc != GetResult.Point)
                return false;

            var point = Point();
            double dist = double.MaxValue;
            for (int i = 0; i < pts.Length; i++)
            {
                double newDist = point.DistanceTo(pts[i]);
                if (newDist < dist)
                {
                    index = i;
                    dist = newDist;
                }
            }
            // False with an empty point array even when the user did click.
            return index != -1;
        }
    }

    /// <summary>
    /// A borderless numeric entry dialog whose bool result tells whether the user committed a
    /// value.
    /// </summary>
    class GetViewportInput : Eto.Forms.Dialog<bool>
    {
        /// <summary>
        /// The dialog's only content; Value reads straight from it.
        /// </summary>
        private ViewInputStepper stepper;
        /// <summary>
        /// Values are shown to 3 decimals within [minValue, maxValue]. With KeyDown update mode,
        /// ValueChanged can fire while the user is still typing rather than only after focus
        /// leaves.
        /// </summary>
        public GetViewportInput(Eto.Drawing.Point position, double initialValue, double minValue, double maxValue, string suffix)
        {
            stepper = new ViewInputStepper
            {
                ShowStepper = false,
                DecimalPlaces = 3,
                WantReturn = true,
                ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.KeyDown,
            };

            // No window frame, so the dialog appears as a bare input box at the given position.
            WindowStyle = Eto.Forms.WindowStyle.None;

            stepper.MinValue = minValue;
            stepper.MaxValue = maxValue;
            stepper.Value = initialValue;
            stepper.Suffix = suffix;
            Content = stepper;
            Location = position;

            stepper.KeyDown += Stepper_KeyDown;
            stepper.ValueChanged += Stepper_ValueChanged;
            LostFocus += GetViewportInput_LostFocus;
            // Setting a DefaultButton lets the default-button key close the dialog. This path
            // calls Close() without passing a result.
            var Defaultbutton = new Eto.Forms.Button();
            Defaultbutton.Click += (o, a) => Close();
            DefaultButton = Defaultbutton;
        }

        /// <summary>
        /// Any committed change ends the dialog with true; the caller then reads Value.
        /// </summary>
        private void Stepper_ValueChanged(object sender, EventArgs e)
        {
            // Unhooking first stops a LostFocus raised during closing from calling Close(false)
            // after Close(true).
            LostFocus -= GetViewportInput_LostFocus;
            Close(true);
        }

        private void GetViewportInput_LostFocus(object sender, EventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Escape cancels, and unhooks LostFocus for the same reason as above.
        /// </summary>
        private void Stepper_KeyDown(object sender, Eto.Forms.KeyEventArgs e)
        {
            if (e.Key == Eto.Forms.Keys.Escape)
            {
                LostFocus -= GetViewportInput_LostFocus;
                Close(false);
            }
        }

        /// <summary>
        /// Only meaningful to read after the dialog has closed with true.
        /// </summary>
        public double Value { get { return stepper.Value; } }


        /// <summary>
        /// Named-callback entry point. Every listed key is required, and if any is absent or the
        /// document is gone, it returns without setting "rc".
        /// </summary>
        public static void ShowGetViewportInputDialog(object sender, NamedParametersEventArgs args)
        {
            if (!args.TryGetDouble("initialValue", out double value))
                return;
            if (!args.TryGetDouble("minValue", out double minValue))
                return;
            if (!args.TryGetDouble("maxValue", out double maxValue))
                return;
            if (!args.TryGetString("suffix", out string suffix))
                return;
            if(!args.TryGetUnsignedInt("docSerial", out uint docSerial))
                return;

            var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
            if ( doc == null)
                return;

            // Opens at the current mouse position, so the box appears where the user clicked in
            // the viewport.
            var dialog = new GetViewportInput(new Eto.Drawing.Point(Eto.Forms.Mouse.Position), value, minValue, maxValue, suffix);
            // Semi-modal over Rhino's main window for the given document; the call blocks until
            // one of the Close calls above runs.
            bool rc = dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow);

            // "rc" is always set once the dialog has been shown, while "value" is added only when
            // rc is true.
            args.Set("rc", rc);
            if (rc)
                args.Set("value", dialog.Value);
        }

        /// <summary>
        /// Stepper used inside the dialog, with its own lost-focus behaviour overridden.
        /// </summary>
        class ViewInputStepper : NumericUpDownWithUnitParsing
        {
            public ViewInputStepper():base(true)
            {

            }
            /// <summary>
            /// Left empty and without a base call, so the base class does no lost-focus processing
            /// here; the dialog's own LostFocus handler decides the outcome instead.
            /// </summary>
            protected override void OnLostFocus(EventArgs e)
            {
            }
        }
    }
}
