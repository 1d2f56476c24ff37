using System;
using System.IO;
using Rhino;
using Toolbars;

namespace Rhino.UI.Controls.Internal
{
  /// <summary>Helpers of the toolbar controls: the user's toolbar folder, running a macro, a GUID for C++ code.</summary>
  static class Utilities
  {
    /// <summary>The folder of the user's toolbar files ("UI" in the user's data folder), made when missing.</summary>
    public static bool RhinoRoamingProfileToolBarFolder(out string folder)
    {
      folder = Path.Combine(RhinoApp.GetDataDirectory(true, true), "UI");
      Directory.CreateDirectory(folder);
      return true;
    }

    /// <summary>Runs the macro's script as the host runs typed commands.</summary>
    public static bool RunScript(object sender, Macro macro, bool echo)
    {
      if (macro == null || string.IsNullOrWhiteSpace(macro.Script))
        return false;
      return RhinoApp.RunScript(macro.Script, echo);
    }

    /// <summary>The GUID as a C++ GUID initializer: { 0x12345678, 0x1234, 0x1234, { 0x12, ..., 0x12 } }.</summary>
    public static string GuidToCppStructString(Guid id)
    {
      var b = id.ToByteArray();
      return string.Format("{{ 0x{0:x8}, 0x{1:x4}, 0x{2:x4}, {{ 0x{3:x2}, 0x{4:x2}, 0x{5:x2}, 0x{6:x2}, 0x{7:x2}, 0x{8:x2}, 0x{9:x2}, 0x{10:x2} }} }}",
        BitConverter.ToUInt32(b, 0), BitConverter.ToUInt16(b, 4), BitConverter.ToUInt16(b, 6), b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15]);
    }
  }
}
