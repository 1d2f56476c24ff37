/*
 * Passes an Eto control through the shared color styling in StackedDialogPageService and returns
 * any other object unchanged.
 */
namespace RhinoWindows.Forms
{
    class EtoStylePageService : Rhino.UI.IEtoStylePageService
    {
        object Rhino.UI.IEtoStylePageService.StyleEtoControls(object eto_control)
        {
            // Input that is not an Eto control, including null, is returned as given.
            if (eto_control is Eto.Forms.Control ctl)
            {
                return StackedDialogPageService.ApplyColorStyles(ctl);
            }

            return eto_control;
        }
    }
}
