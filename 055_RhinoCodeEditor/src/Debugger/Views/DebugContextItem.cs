/*
 * Defines the rows of the debugger's task view. An abstract base holds a task state and whether
 * the row is current. Context rows raise PropertyChanged when their lock display or lock flag
 * changes, so bound views can follow those two values. Each concrete row fills the inherited
 * Values array with a single display cell: the context name for context rows, or "name id" text
 * for plain thread rows. TryGetThreadInfo builds a two-line text of managed and native ids, but
 * only for native thread ids.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Debugger.Views;

internal abstract class DebugTaskItem : DebuggerViewItem
{
	public DebugTaskState State { get; protected set; }

	public bool IsCurrent { get; protected set; }

	protected DebugTaskItem(DebugTaskState state, bool current) : base()
	{
		State = state;
		IsCurrent = current;
	}
}

internal abstract class DebugContextItem : DebugTaskItem, INotifyPropertyChanged
{
	private bool _showLock;
	private bool _locked;

	public ContextIdentity Context { get; }

	public bool IsShowingContextLock
	{
		get => _showLock;
		set
		{
			// Notifies only on a real change, so assigning the value a row already has raises no
			// PropertyChanged event.
			if (value != _showLock)
			{
				_showLock = value;
				OnPropertyChanged();
			}
		}
	}

	public bool IsLockedContext
	{
		get => _locked;
		set
		{
			if (value != _locked)
			{
				_locked = value;
				OnPropertyChanged();
			}
		}
	}

    public string Description { get; set; } = string.Empty;

	protected DebugContextItem(ContextIdentity context, DebugTaskState state, bool current) : base(state, current)
	{
        Context = context;
        IsCurrent = current;

        // The only display cell is the context name, and DebugContextThreadItem keeps this, so
        // context rows that carry a thread also show the context name.
        Values = new object[] { context.Name };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// CallerMemberName supplies the calling property's name, so the IsLockedContext setter raises
	/// the event with "IsLockedContext".
	/// </summary>
	private void OnPropertyChanged([CallerMemberName] string? memberName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
	}
}

internal sealed class DebugContextGenericItem : DebugContextItem
{
	public DebugContextGenericItem(ContextIdentity context, DebugTaskState state, bool current) : base(context, state, current)
	{
    }
}

internal sealed class DebugContextThreadItem : DebugContextItem
{
	public ExecThread Thread { get; } = ExecThread.Empty;

	public DebugContextThreadItem(ContextIdentity context, DebugTaskState state, ExecThread thread, bool current) : base(context, state, current)
	{
		Thread = thread;
	}
}

internal sealed class DebugThreadItem : DebugTaskItem
{
	public ExecThread Thread { get; } = ExecThread.Empty;

	public DebugThreadItem(DebugTaskState state, ExecThread thread, bool current) : base(state, current)
	{
		Thread = thread;

		Values = new object[] { GetThreadName(thread.Id) };
	}

	public static string GetThreadName(ExecThreadId threadId)
	{
		// Joins name and numeric id with a space, for example Name "Main" and Id 1 give "Main 1".
		return $"{threadId.Name} {threadId.Id}";
	}

	public static bool TryGetThreadInfo(ExecThreadId threadId, out string? info)
	{
		info = null;

		// An empty id returns false with info left null.
		if (threadId == ExecThreadId.Empty)
		{
			return false;
		}

		// Only native thread ids produce text; every other kind of id falls through and returns
		// false with info null.
		if (threadId is ExecThreadIdNative nThreadId)
		{
			var builder = new System.Text.StringBuilder();
			builder.Append(Rhino.UI.Localization.LocalizeString("Managed Thread Id: ", 5));
			// AppendLine puts the managed id on the first line, and the native id ends the second
			// line with no trailing newline.
			builder.AppendLine(threadId.Id.ToString());
			builder.Append(Rhino.UI.Localization.LocalizeString("Native Thread Id: ", 6));
			builder.Append(nThreadId.NativeThreadId);

			info = builder.ToString();
			return true;
		}

		return false;
	}
}
