/*
 * Base class for editor dialogs that keeps the RCE it was built with, defaults its style scope to
 * the theme, and gives derived dialogs an empty style hook plus a helper that reports missing web
 * access on a status board.
 */
using RhinoCodeEditor.Components;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;

using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Dialogs
{
  internal class BaseRCEDialog : BaseDialog, IStyledControl
  {
    protected RCE m_rce;
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public BaseRCEDialog(RCE rce) : base(rce) => m_rce = rce;

    public virtual void UpdateStyle(RCE b) { }


    // --------------------------------------
    // template methods
    // --------------------------------------
    protected static async Task EnsureInternetAccess(Components.StatusBoard statusTray)
    {
      // A successful check returns at once; a failed check only posts an error message and throws
      // nothing, so callers carry on either way.
      if (await RhinoCode.IsWebConnectedAsync("https://www.google.com")) return;
      statusTray.ShowMessage(MessageKind.Error, "Internet access is required");
    }
  }
}
