using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Display;

namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// Parameter for text dots, points in 3D space with an associated label text.
    /// </summary>
    [IoId("00000000-6894-4be1-a74b-71758ae1c251")]
    [Author("KimL")]
    public class TextDotParameter : BakeAwareParameter<TextDot>, IDragAware
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextDotParameter"/> class.
        /// </summary>
        public TextDotParameter() : base(new Nomen("TextDot", "Text dot. A point in 3D space with an associated label text.", "Params",
            "Geometric", 5), Access.Tree) { }



        /// <summary>
        /// Initializes a new instance of the <see cref="TextDotParameter"/> class.
        /// </summary>
        public TextDotParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="TextDotParameter"/> class.
        /// </summary>
        public TextDotParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TextDotParameter"/> class from
        /// a serialized archive.
        /// </summary>
        public TextDotParameter(IReader reader) : base(reader) { }

        /// <summary>
        /// The custom icon of this object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.TextDot;

        /// <summary>
        /// Gets a value indicating whether this object can contribute to a display pipeline.
        /// </summary>
        public override bool DisplayCapable => true;


        /// <summary>
        /// Creates document preview geometry from the current data tree.
        /// </summary>
        protected override void CreateDisplayFromTree(Tree<TextDot> tree, DisplayBag bag, System.Threading.CancellationToken token)
        {
            // Input and object parameters return right after adding the dots, and every other kind
            // adds the same dots too, so all kinds preview every text dot in the tree.
            if (Kind == Parameters.Kind.Input || Kind == Parameters.Kind.Floating)
            {
                bag.AddTexts(tree.AllPears);
                return;
            }
            else
            {
                bag.AddTexts(tree.AllPears);
            }
        }

        #region Movable Support
        /// <summary>
        /// Drag bounds are the same as display bounds.
        /// </summary>
        BoundingBox IDragAware.DragBounds => DisplayBounds();

        /// <summary>
        /// Dots are hit at their anchor point, like points; only persistent data can be dragged.
        /// </summary>
        bool IDragAware.HitShape(DragRay ray, out DragHit hit)
        {
            hit = null;
            var data = PersistentData;
            if (data == null || data.ItemCount == 0)
                return false;

            foreach (var leaf in data.EnumerateLeaves())
            {
                if (leaf.Pear == null)
                    continue;

                var location = leaf.Pear.Item.Point;
                if (ray.PixelDistance(ray.Ray.To, location) < ray.PointRadius)
                {
                    var dotHit = ray.CreateHitAt(this, location, leaf.Site, PointKind.Active);
                    // The nearest dot along the ray wins.
                    if (dotHit.ParameterOnRay < 0.0 || dotHit.ParameterOnRay >= ray.MaximumParameter)
                        continue;
                    hit = dotHit;
                    ray.UpdateMaximum(dotHit.ParameterOnRay);
                }
            }

            return hit != null;
        }

        /// <summary>
        /// Moves the anchor point of the hit dot and writes a new tree back to persistent data.
        /// </summary>
        bool IDragAware.DragShape(Vector3d motion, DragHit hit)
        {
            var pear = (Pear<TextDot>)hit.Tree.Pears[hit.Site];
            var dot = (TextDot)pear.Item.Duplicate();
            dot.Point += motion;
            PersistentData = PersistentData.WithSite(hit.Site, pear.WithItem(dot));
            return true;
        }
        #endregion


        #region Prompt Support
        /// <summary>
        /// Handles logic to create a default pear.
        /// </summary>
        /// <returns></returns>
        protected override IPear PickOneItem()
        {
            // If the Rhino getter session cannot be started, no picking happens and null is
            // returned, so nothing is added.
            if (!Editor.BeginRhinoGetter())
            {
                return null;
            }

            var pick = new Rhino.Geometry.Point3d();
            // The point prompt allows Enter for nothing, but only a Success result goes on to ask
            // for a label; any other result falls through to null.
            if (RhinoGet.GetPoint("Pick a location for a textdot", true, out pick) == Rhino.Commands.Result.Success)
            {
                var text = string.Empty;
                // The label starts empty and an empty label is not allowed, so a dot is only made
                // once the user types some text.
                if (RhinoGet.GetString("text dot label", false, ref text) == Rhino.Commands.Result.Success)
                {

                    return Garden.Pear(new Rhino.Geometry.TextDot(text, pick));

                }
            }
            // A cancelled point or label pick ends up here, and null means the pick was abandoned.
            return null;
        }

        /// <summary>
        /// Handles logic to create a trees of pears.
        /// </summary>
        /// <returns></returns>
        protected override ITree PickManyItems()
        {
            // Picking many dots needs the same Rhino getter session as picking one, and null is
            // returned if it cannot start.
            if (!Editor.BeginRhinoGetter())
            {
                return null;
            };

            List<Rhino.Geometry.TextDot> TextDot = new List<Rhino.Geometry.TextDot>();
            // The custom display draws a blue marker at each point placed so far and is disposed
            // when the using block ends, whatever the exit path.
            using (CustomDisplay display = new CustomDisplay(true))
            {
                // Unset until the first pick, so the first prompt has no base point or rubber-band
                // line.
                var lastPt = Point3d.Unset;
                // Initial text.
                string text = "??";
                // Each pass asks for one point. Typed strings and option clicks only change the
                // label for later dots, and the loop only ends on cancel or on Enter with nothing.
                while (true)
                {
                    var gp = new GetPoint();
                    // The prompt counts from one, so with two dots already placed it asks for the
                    // third point.
                    gp.SetCommandPrompt("Pick the " + (TextDot.Count + 1).ToEnglishOrdinal() + " point.");
                    if (lastPt.IsValid)
                    {
                        // After the first pick, a line is drawn from the last placed point to show
                        // the order the dots are being placed in.
                        gp.SetBasePoint(lastPt, true);
                        gp.DrawLineFromPoint(lastPt, true);

                    }
                    gp.AddOption("Text", text);
                    // Accepting a string lets the user type a new label straight into the point
                    // prompt rather than opening the Text option.
                    gp.AcceptString(true);
                    gp.AcceptNothing(true);

                    var res = gp.Get();
                    switch (res)
                    {
                        case GetResult.Point:
                            // The dot takes whatever label is current when it is picked, so
                            // changing the text affects only the dots picked after it.
                            TextDot.Add(new Rhino.Geometry.TextDot(text, gp.Point()));
                            display.AddPoint(gp.Point(), OpenColor.Blue9.ToGdi(), Rhino.Display.PointStyle.RoundSimple, 8);
                            lastPt = gp.Point();
                            continue;
                        case GetResult.String:
                            text = gp.StringResult();
                            // A blank typed label falls back to the placeholder, so a dot never
                            // gets empty text.
                            if (string.IsNullOrWhiteSpace(text))
                            {
                                text = "??";
                            }
                            continue;
                        case GetResult.Option:
                            var msg = text;
                            if (RhinoGet.GetString("TextDot content", true, ref msg) == Rhino.Commands.Result.Success)
                            {
                                // A blank answer from the option prompt leaves the previous label
                                // as it was, unlike a blank typed string, which resets it to the
                                // placeholder.
                                if (!string.IsNullOrWhiteSpace(msg))
                                {
                                    text = msg;
                                }
                            }
                            continue;
                        // Cancel throws away every dot picked so far. The redraw clears the
                        // temporary markers from the viewport.
                        case GetResult.Cancel:
                            display.Dispose();
                            RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
                            return null;
                        // Finishing with nothing returns all dots picked so far, in pick order. If
                        // none were picked, the tree is built from an empty list.
                        case GetResult.NoResult:
                        case GetResult.Nothing:
                            display.Dispose();
                            RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
                            return Garden.TreeFromList(TextDot);
                        default:
                            continue;
                    }
                }
            }

        }

        #endregion

    }

    /// <summary>
    /// Handles migrating the TextDot parameter.
    /// </summary>
    public sealed class TextDotParameterMigrator : IMigrateParameter
    {
        /// <summary>
        /// The GUID of this type.
        /// </summary>
        Guid IMigrateBase.Grasshopper1Id => new Guid("2773c606-0a71-46d2-9921-e63e22e09e3b");

        /// <summary>
        /// Given a wrapper, create a Future instance based on it.
        /// </summary>
        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new TextDotParameter();
    }
}
