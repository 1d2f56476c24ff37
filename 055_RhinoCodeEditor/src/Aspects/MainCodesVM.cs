/*
 * Picks which stored code becomes active when a legacy editor workspace is read, then starts
 * loading that workspace's code snapshots from that index.
 */
using System.Diagnostics.CodeAnalysis;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Aspects
{
  public class MainCodesVM : EditorCodesVM, IMainCodes
  {
    public MainCodesVM(LaunchConfigs configs) : base(configs)
    {
    }

    public bool TryReadLegacy(LegacyEditorWorkspace workspace)
    {
      var count = workspace.State.Codes.Count();
      // A missing active index falls back to 0 before Clamp is applied with 0 and count - 1.
      var index = (workspace.State.ActiveCodeIndex ?? 0).Clamp(0, count - 1);
      
      TryReadSnapshotsAsync(workspace.State.Codes, index);

      // Returns true whatever the snapshot read started above goes on to do.
      return true;
    }
  }
}
