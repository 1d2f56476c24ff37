using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
// ReSharper disable RedundantArgumentDefaultValue

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Holds a collection of 3D boxes in memory.
    /// </summary>
    [IoId("00000000-f077-4a25-88fb-76708ff51aa1")]
    public class BoxParameter : BakeAwareParameter<Box>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoxParameter"/> class.
        /// </summary>
        public BoxParameter()
            : base(new Nomen("Box", "Volumetric box. An oriented box with six perpendicular faces.",
                  "Params", "Geometric", 4),
                Access.Tree)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoxParameter"/> class.
        /// </summary>
        public BoxParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoxParameter"/> class.
        /// </summary>
        public BoxParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// This overload calls the base class's version.
        /// </summary>
        public BoxParameter(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Gets the icon for this document object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Box();

        /// <summary>
        /// This routine will be called whenever the user right-clicks the control,
        /// in order to collect data from the user.
        /// </summary>
        protected override IPear PickOneItem()
        {
            // Returns null when the picker reports anything other than Success, such as a cancel,
            // so nothing is added.
            if (StandardPickers.GetBox(out var box) == Result.Success)
                return Garden.Pear(box, null);

            return null;
        }

        /// <summary>
        /// This routine will be called whenever the user right-clicks the control with
        /// an existing set of data in the menu, in order to add additional data to it.
        /// </summary>
        protected override ITree PickManyItems()
        {
            // Refuses to pick while a Rhino get is already running, so no second get is started
            // inside it.
            if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
                return null;

            #region Box Picker

            // The preview shows every box picked so far. Disposing it at the end of the block
            // removes the wireframe once picking ends.
            using (var preview = new CustomDisplay(true))
            {
                var boxes = new List<Box>();

                // Keeps prompting until the picker returns anything other than Success. Boxes
                // picked before that are kept.
                while (true)
                {
                    if (StandardPickers.GetBox(out var box) != Result.Success)
                        break;

                    boxes.Add(box);

                    // Corner i is joined to corner i+4, so 0-3 and 4-7 are the two opposite faces.
                    // The twelve lines are four edges of one face, four connecting edges and four
                    // edges of the other face.
                    var c = box.GetCorners();
                    preview.AddLine(new Line(c[0], c[1]));
                    preview.AddLine(new Line(c[1], c[2]));
                    preview.AddLine(new Line(c[2], c[3]));
                    preview.AddLine(new Line(c[3], c[0]));

                    preview.AddLine(new Line(c[0], c[4]));
                    preview.AddLine(new Line(c[1], c[5]));
                    preview.AddLine(new Line(c[2], c[6]));
                    preview.AddLine(new Line(c[3], c[7]));

                    preview.AddLine(new Line(c[4], c[5]));
                    preview.AddLine(new Line(c[5], c[6]));
                    preview.AddLine(new Line(c[6], c[7]));
                    preview.AddLine(new Line(c[7], c[4]));

                    // ReSharper disable once RedundantArgumentDefaultValue
                    RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
                }

                // If the first prompt is cancelled, the result is null rather than an empty tree.
                if (boxes.Count > 0)
                    return Garden.TreeFromList(boxes, null, null);

                return null;
            }

            #endregion
        }

        #region previews

        /// <summary>
        /// Indicates whether this parameter is capable of rendering preview geometry.
        /// </summary>
        public override bool PreviewCapable => true;

        /// <summary>
        /// Render data preview.
        /// </summary>
        protected override void CreatePreviewFromTree(Tree<Box> tree, PreviewBag bag, CancellationToken token)
        {
            bag.AddBoxes(tree.AllPears);
        }

        #endregion
    }

    /// <summary>
    /// Class used to upgrade GH v1 BoxParameter into a v2 object.
    /// </summary>
    public sealed class BoxParameterUpgrader : IUpgradeGh1Parameter
    {
        /// <summary>
        /// Must match the Grasshopper 1 box parameter id, or old files no longer map to this class.
        /// </summary>
        Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("c9482db6-bea9-448d-98ff-fed6d69a8efc");

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            // Returns a parameter with default name and Tree access.
            return new BoxParameter();
        }
    }
}
