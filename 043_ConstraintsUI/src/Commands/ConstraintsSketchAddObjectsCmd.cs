/*
 * Command that asks for a constraints set and then for curves to add to the sketch. A failed set
 * lookup ends it with Cancel. Any non-success from the curve pick, including a failure, is also
 * reported as Cancel; otherwise it returns Success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using static ConstraintsUI.Utils;
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.Commands;
using ConstraintsUI.ConstraintsSDK.Solver;

namespace ConstraintsUI.Commands
{
    public class ConstraintsSketchAddObjectsCmd : ConstraintsCreationCmd
    {
        public ConstraintsSketchAddObjectsCmd()
        {
            Instance = this;
        }

        public static ConstraintsSketchAddObjectsCmd Instance { get; private set; }

        public override string EnglishName => "ConstraintsSketchAddObjects";

        /// <summary>
        /// Should work off of the selected ConstraintsSet
        /// </summary>
        protected override Result Run(RhinoDoc doc, RunMode mode)
        {

            if (!GetConstraintsSet(doc, out var id, true))
                return Result.Cancel;

            var rc = RhinoGet.GetMultipleObjects("Select objects to add to sketch", true, ObjectType.Curve, out var objRefs);
            if (rc != Result.Success)
                return Result.Cancel;

            return Result.Success;
        }
    }
}
