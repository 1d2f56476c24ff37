/*
 * Stands for one stack-frame row in the debugger view. It keeps the thread and frame it came from,
 * shows the frame's name as its only cell and starts collapsed.
 */
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views;

internal sealed class DebugFrameItem : DebuggerViewItem
{
	public ExecThread Thread { get; }

	public ExecFrame Frame { get; }

	public bool IsCurrent { get; }

	public DebugFrameItem(ExecThread thread, ExecFrame frame, bool current) : base()
	{
		Thread = thread;
		Frame = frame;
		IsCurrent = current;

		Values = new object[] { Frame.FrameId.Name };

		Expanded = false;
	}
}
