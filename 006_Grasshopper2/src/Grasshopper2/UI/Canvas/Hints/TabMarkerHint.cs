/*
 * Floating hint naming the Shift+Alt+Click gesture (Option on macOS) that finds the object on icon
 * panels. It applies only when an editor exists and its tabs can draw a marker for the object's
 * type.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Rhino.Runtime;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class TabMarkerHint : Hint<DocumentObject> {

  public TabMarkerHint()
    : base("Use Shift+" + MKey + "+Click¶to find this object¶on the icon panels.", Kind.Floating) { }

  public override bool Applies(DocumentObject obj) {
    return Editor.Instance?.Tabs.CanDrawMarker(IO.GetIoId(obj.GetType(), false)) == true;
  }

  private static string MKey => !HostUtils.RunningOnOSX ? "Alt" : "Option";
}
