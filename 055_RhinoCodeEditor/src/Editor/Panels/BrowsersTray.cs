/*
 * Browser tray tabs, each tagged through EnumValueName with a lowercase name for serialization,
 * plus a callback type that receives the tray that changed.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor.Panels
{
  enum BrowsersTray
  {
    [EnumValueName("project")]
    Project,
    [EnumValueName("explorer")]
    Explorer,
    [EnumValueName("search")]
    Search,
    [EnumValueName("templates")]
    Templates,
    [EnumValueName("examples")]
    Examples,
    [EnumValueName("tests")]
    Tests,
    [EnumValueName("help")]
    Help
  }

  delegate void BrowsersTrayChanged (BrowsersTray tray);
}
