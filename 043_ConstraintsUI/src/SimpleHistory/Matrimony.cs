/*
 * Rhino command that joins the selected polysurfaces with the model's absolute tolerance, keeping
 * history so the joined result follows later edits to the inputs. The history record stores the
 * input count in slot 0 and the references in slots 1 to n. ReplayHistory reads them back in that
 * layout and reruns the same join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;

namespace ConstraintsUI.SimpleHistory
{
    [CommandStyle(Style.ScriptRunner)]
    [System.Runtime.InteropServices.Guid("FCF56803-24D4-42AD-BA79-4604CDE4D902")]
    public class Matrimony : Command
    {
        public Matrimony()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static Matrimony Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "TestMatrimony";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result result = RhinoGet.GetMultipleObjects("Select objects to join", false, ObjectType.Brep, out var refs);
            if (result != Result.Success)
            {
                return result;
            }

            HistoryRecord historyRecord = new HistoryRecord(this, 20220617);
            WriteHistory(historyRecord, refs);

            // Every input is hidden after the join, even when it produced no result.
            foreach (Brep brep in Execute(refs, doc))
            {
                doc.Objects.Add(brep, null, historyRecord, false);
            }
            foreach (ObjRef objRef in refs)
            {
                doc.Objects.Hide(objRef.ObjectId, true);
            }

            return Result.Success;
        }

        private void WriteHistory(HistoryRecord historyRecord, ObjRef[] refs)
        {
            // Slot 0 holds the count so ReadHistory knows how many reference slots follow: three
            // inputs use slots 1, 2 and 3.
            historyRecord.SetInt(0, refs.Length);
            for (int i = 0; i < refs.Length; i++)
            {
                historyRecord.SetObjRef(i + 1, refs[i]);
            }
        }

        private void ReadHistory(ReplayHistoryData replayData, out ObjRef[] refs)
        {
            List<ObjRef> objRefs = new List<ObjRef>();
            // The count read here bounds the loop; the slots must match the layout WriteHistory
            // used.
            replayData.TryGetInt(0, out int count);
            for (int i = 0; i < count; i++)
            {
                objRefs.Add(replayData.GetRhinoObjRef(i + 1));
            }
            refs = objRefs.ToArray();
        }

        private Brep[] Execute(ObjRef[] refs, RhinoDoc doc)
        {
            List<Brep> breps = new List<Brep>();

            foreach (ObjRef objRef in refs)
            {
                // References that no longer resolve to a brep are skipped rather than failing the
                // join.
                Brep brep = objRef.Brep();
                if (brep != null)
                {
                    breps.Add(brep);
                }
            }

            // Joining needs at least two breps, so one or none gives no result.
            if (breps.Count < 2)
            {
                return new Brep[0];
            }
            return Brep.JoinBreps(breps, doc.ModelAbsoluteTolerance);
        }

        protected override bool ReplayHistory(ReplayHistoryData replayData)
        {
            ReadHistory(replayData, out var refs);
            Brep[] results = Execute(refs, replayData.Document);
            // Results update pairwise up to the shorter list, so a join that now yields more
            // pieces than before drops the extras.
            for (int i = 0, count = Math.Min(results.Length, replayData.Results.Length); i < count; i++)
            {
                replayData.Results[i].UpdateToBrep(results[i], null);
            }
            return true;
        }
    }
}
