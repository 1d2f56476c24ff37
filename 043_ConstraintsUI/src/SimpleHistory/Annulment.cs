/*
 * Rhino command that takes one polysurface or extrusion and adds each of its faces as a separate
 * object, recording history so the faces are rebuilt when the input changes. RunCommand stores the
 * input reference in slot 0 of a history record, adds the face breps with that record and hides
 * the input. ReplayHistory reads the same slot back and reruns the same face extraction.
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
    [System.Runtime.InteropServices.Guid("9BFB95C6-CB2F-4C80-AE20-3029CDC7CB5F")]
    public class Annulment : Command
    {
        public Annulment()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static Annulment Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "TestAnnulment";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Result result = RhinoGet.GetOneObject("Select polysurface", false, ObjectType.Brep, out var brepRef);
            if (result != Result.Success)
            {
                return result;
            }

            // The results carry this record, which is what links them to ReplayHistory later.
            HistoryRecord historyRecord = new HistoryRecord(this, 20220620);
            WriteHistory(historyRecord, brepRef);

            foreach (Brep brep in Execute(brepRef))
            {
                doc.Objects.Add(brep, null, historyRecord, false);
            }

            // The input is hidden, not deleted, even when no faces were produced.
            doc.Objects.Hide(brepRef.ObjectId, true);

            return Result.Success;
        }

        private void WriteHistory(HistoryRecord hr, ObjRef objRef)
        {
            hr.SetObjRef(0, objRef);
        }

        private void ReadHistory(ReplayHistoryData replayData, out ObjRef objRef)
        {
            objRef = replayData.GetRhinoObjRef(0);
        }

        private Brep[] Execute(ObjRef objRef)
        {
            RhinoObject obj = objRef.Object();
            if (obj is null)
            {
                return new Brep[0];
            }
            Brep brep = null;
            // An extrusion is converted first so both kinds yield a Brep; any other geometry gives
            // an empty result.
            if (obj.Geometry is Extrusion extrusion)
            {
                brep = extrusion.ToBrep();
            }
            else if (obj.Geometry is Brep _brep)
            {
                brep = _brep;
            }
            if (brep is null)
            {
                return new Brep[0];
            }

            List<Brep> faceBreps = new List<Brep>();
            // Each face becomes its own single-face brep in face order, so result i comes from
            // face i.
            foreach (BrepFace face in brep.Faces)
            {
                faceBreps.Add(face.DuplicateFace(true));
            }
            return faceBreps.ToArray();
        }

        protected override bool ReplayHistory(ReplayHistoryData replayData)
        {
            ReadHistory(replayData, out var objRef);
            Brep[] results = Execute(objRef);
            // Results are matched by position up to the shorter list: if the input now has more
            // faces, the extras are dropped; if fewer, the remaining old results keep their
            // shapes.
            for (int i = 0, count = Math.Min(results.Length, replayData.Results.Length); i < count; i++)
            {
                replayData.Results[i].UpdateToBrep(results[i], null);
            }
            return true;
        }
    }
}
