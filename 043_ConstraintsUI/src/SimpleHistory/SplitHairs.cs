/*
 * Rhino command that splits one polysurface with a set of curves, using a view's camera direction
 * for the split, and keeps history so the pieces can be rebuilt. RunCommand collects the brep, the
 * curves and a view, and records them with the camera direction and projection type. It then
 * splits, adds the pieces and hides the input. ReplayHistory reads the same slots and calls
 * ExecuteSplit with the stored direction, so the split keeps the view captured when the command
 * ran rather than the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;

namespace ConstraintsUI.SimpleHistory
{
    [CommandStyle(Style.ScriptRunner)]
    [System.Runtime.InteropServices.Guid("B996309C-B196-4BC6-9D4A-441B9B448A5C")]
    public class SplitHairs : Command
    {
        public SplitHairs()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static SplitHairs Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "TestSplitHairs";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result result = RhinoGet.GetOneObject("Select polysurface", false, ObjectType.Brep, out var brepRef);
            if (result != Result.Success)
            {
                return result;
            }
            result = RhinoGet.GetMultipleObjects("Select splitting curves", false, ObjectType.Curve, out var curveRefs);
            if (result != Result.Success)
            {
                return result;
            }
            result = RhinoGet.GetView("Select view", out RhinoView view);
            if (result != Result.Success)
            {
                return result;
            }

            // Captured once here: true for any parallel projection, and passed to Brep.Split as
            // its plan-view flag.
            bool ortho = !view.ActiveViewport.IsPerspectiveProjection;
            Vector3d normal = view.ActiveViewport.CameraDirection;

            HistoryRecord historyRecord = new HistoryRecord(this, 20220617);
            WriteHistory(historyRecord, brepRef, curveRefs, normal, ortho);

            Brep[] results = ExecuteSplit(brepRef, curveRefs, normal, ortho, doc);
            for (int i = 0; i < results.Length; i++)
            {
                // Each piece is linked to the history record so replay can update it.
                doc.Objects.Add(results[i], null, historyRecord, false);
            }

            // The input is hidden even if the split produced no pieces.
            doc.Objects.Hide(brepRef.ObjectId, true);

            return Result.Success;
        }

        private void WriteHistory(HistoryRecord history, ObjRef brepRef, ObjRef[] curveRefs, Vector3d normal, bool ortho)
        {
            // Slot layout: 0 brep, 1 curve count, 2 camera direction, 3 projection flag, then
            // curves from slot 4 onward, so two curves use slots 4 and 5. ReadHistory must read
            // the same layout.
            history.SetObjRef(0, brepRef);
            history.SetInt(1, curveRefs.Length);
            history.SetVector3d(2, normal);
            history.SetBool(3, ortho);
            for (int i = 0; i < curveRefs.Length; i++)
            {
                history.SetObjRef(i + 4, curveRefs[i]);
            }
        }

        private Brep[] ExecuteSplit(ObjRef brepRef, ObjRef[] curveRefs, Vector3d normal, bool ortho, RhinoDoc doc)
        {
            Brep brep = brepRef.Brep();
            if (brep is null)
            {
                return new Brep[0];
            }
            List<Curve> curves = new List<Curve>();
            // Curves that no longer resolve are skipped; the split goes ahead with the rest, and
            // with none the result is empty.
            foreach (ObjRef curveRef in curveRefs)
            {
                Curve curve = curveRef.Curve();
                if (curve != null)
                {
                    curves.Add(curve);
                }
            }

            if (curves.Count == 0)
            {
                return new Brep[0];
            }
            RhinoApp.WriteLine("Splitting polysurface");

            // Uses the absolute tolerance of the document passed in: the active one at command
            // time, or the replay document later.
            return brep.Split(curves, normal, ortho, doc.ModelAbsoluteTolerance);
        }

        private void ReadHistory(ReplayHistoryData history, out ObjRef brepRef, out ObjRef[] curveRefs, out Vector3d normal, out bool ortho)
        {
            List<ObjRef> objRefs = new List<ObjRef>();
            brepRef = history.GetRhinoObjRef(0);
            history.TryGetInt(1, out int count);
            history.TryGetVector3d(2, out normal);
            // The count read from slot 1 bounds how many curve slots are read from slot 4 onward.
            history.TryGetBool(3, out ortho);

            for (int i = 0; i < count; i++)
            {
                objRefs.Add(history.GetRhinoObjRef(i + 4));
            }
            curveRefs = objRefs.ToArray();
        }

        protected override bool ReplayHistory(ReplayHistoryData replayData)
        {
            ReadHistory(replayData, out var brepRef, out var curveRefs, out var normal, out bool ortho);
            Brep[] results = ExecuteSplit(brepRef, curveRefs, normal, ortho, replayData.Document);
            // Pieces update pairwise up to the shorter list; if the curves now cut the brep into
            // more pieces than before, the extra pieces are not added.
            for (int i = 0, count = Math.Min(results.Length, replayData.Results.Length); i < count; i++)
            {
                replayData.Results[i].UpdateToBrep(results[i], null);
            }
            return true;
        }
    }
}
