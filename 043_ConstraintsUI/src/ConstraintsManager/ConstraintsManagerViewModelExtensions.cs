using Rhino;
using System.Drawing;
using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI.Controls;
using Rhino.Display;
using Rhino.Collections;
using Eto.Forms;
using ConstraintsUI.ConstraintsSDK;

namespace ConstraintsUI.ConstraintsManager
{
#pragma warning disable CS0612 // Type or member is obsolete
    // The ViewModel was introduced in Rhino 8, but we support getting
    // the same results by using the docs RuntimeData member, which may
    // be removed in a future release. For now, this gives us a way to
    // fake the ViewModel in Rhino 7 as well.

    static class ConstraintsManagerViewModelExtensions
    {
        /// <summary>
        /// The field initializer reads ConstraintIconHeightWidth, a const, so its value of 16 is
        /// inlined even though it is declared below; a static readonly field in that position would
        /// still read 0 here.
        /// </summary>
        public static readonly Size ConstraintIconSize = new Size(ConstraintIconHeightWidth, ConstraintIconHeightWidth);
        public const int ConstraintIconHeightWidth = 16;

        // If the document doesn't yet have a constraints view model attached to it, create a new one.
        public static ConstraintsManagerViewModel GetConstraintsViewModel(this RhinoDoc doc)
        {
            // The view model is stored per document under the plug-in id, so each open document
            // gets its own instance and repeated calls return the same one.
            ConstraintsManagerViewModel model = doc.RuntimeData.TryGetValue<ConstraintsManagerViewModel>(ConstraintsUIPlugIn.Instance.Id);
            if (model == null)
            {
                model = new ConstraintsManagerViewModel(doc);
                doc.RuntimeData.Add(ConstraintsUIPlugIn.Instance.Id, model);
            }
            return model;
        }
    }
#pragma warning restore CS0612 // Type or member is obsolete
}
