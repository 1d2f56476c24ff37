/*
 * Adds a Constraints page to the object properties panel. The page is shown only when the
 * selection yields exactly one id from the panel. Page refreshes and the displayed control are
 * handed to one ConstraintsObjectPropertiesPanel instance that lives as long as the page.
 */
using System;
using System.Drawing;
using Rhino.UI;

namespace ConstraintsUI
{
    class ConstraintObjectProperties : ObjectPropertiesPage
    {
        public override string EnglishPageTitle
        {
            get { return "Constraints"; }
        }
        public override bool SupportsSubObjects
        {
            get
            {
                return true;
            }
        }
        public override bool AllObjectsMustBeSupported
        {
            get
            {
                return true;
            }
        }
        public override Icon PageIcon(Size sizeInPixels)
        {
            return Utils.ConvertIcon(ConstraintsUIPlugIn.GetConstraintsIcon(sizeInPixels.Width, sizeInPixels.Height));
        }
        public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
        {
            // The panel receives the selected objects here as well as in UpdatePage, and a result
            // of zero ids or of two or more ids hides the page.
            return page.SetIdsForObjects(e.Objects, e.DocRuntimeSerialNumber).Count == 1;
        }
        public override void UpdatePage(ObjectPropertiesPageEventArgs e)
        {
            page.Update(e);
        }
        public override System.Object PageControl
        {
            get { return page; }
        }

        ConstraintsObjectPropertiesPanel page = new ConstraintsObjectPropertiesPanel();
    }
}
