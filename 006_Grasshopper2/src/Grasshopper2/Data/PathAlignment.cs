/*
 * Chooses which end paths are aligned along. Leading is 0, the default.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Data;

public enum PathAlignment
{
  [UiInfo("Paths are aligned along their leading elements.")] [UiTint("Lime 8")]
  Leading,

  [UiInfo("Paths are aligned along their trailing elements.")] [UiTint("Pink 8")]
  Trailing
}
