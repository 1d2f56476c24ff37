/*
 * Callback types for a call stack view: toggling a context's lock, and selecting a stack frame
 * within a thread.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Execution;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Debugger.Views
{
  delegate void CallStackViewContextLockToggled   (ContextIdentity         contextId);
  delegate void CallStackViewStackFrameSelectionChanged(ExecThread thread, ExecFrame frame);
}
