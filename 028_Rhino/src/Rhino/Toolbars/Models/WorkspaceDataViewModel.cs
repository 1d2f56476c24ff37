/*
 * Wraps WorkspaceData in the shared data-node view model without adding behaviour.
 */
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.Models {
  internal class WorkspaceDataViewModel : DataNodeViewModel {
    public WorkspaceDataViewModel(WorkspaceData data) : base(data) {
    }
  }
}
