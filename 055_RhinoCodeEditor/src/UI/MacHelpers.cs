/*
 * Sends standard macOS edit commands (cut, copy, paste, select all, delete, undo, redo) to the
 * focused view of the key window and reports whether it accepted them. Each edit method passes its
 * cached selector to PromptFirstResponder, which performs the selector only when the first
 * responder implements it. Results are already-completed tasks.
 */
using System.Threading.Tasks;

namespace RhinoCodeEditor.UI
{
	public static class MacHelpers
	{
		public static Task<bool> MacCut() => PromptFirstResponder(CutSelector);
		public static Task<bool> MacCopy() => PromptFirstResponder(CopySelector);
		public static Task<bool> MacPaste() => PromptFirstResponder(PasteSelector);
		public static Task<bool> MacSelectAll() => PromptFirstResponder(SelectAllSelector);
		public static Task<bool> MacDelete() => PromptFirstResponder(DeleteSelector);
		public static Task<bool> MacUndo() => PromptFirstResponder(UndoSelector);
		public static Task<bool> MacRedo() => PromptFirstResponder(RedoSelector);

		/// <summary>
		/// Selectors are created once when the type initializes and are reused on every call.
		/// </summary>
		public static ObjCRuntime.Selector CutSelector { get; } = new ObjCRuntime.Selector("cut:");
		public static ObjCRuntime.Selector CopySelector { get; } = new ObjCRuntime.Selector("copy:");
		public static ObjCRuntime.Selector PasteSelector { get; } = new ObjCRuntime.Selector("paste:");
		public static ObjCRuntime.Selector SelectAllSelector { get; } = new ObjCRuntime.Selector("selectAll:");
		public static ObjCRuntime.Selector DeleteSelector { get; } = new ObjCRuntime.Selector("delete:");
		public static ObjCRuntime.Selector UndoSelector { get; } = new ObjCRuntime.Selector("undo:");
		public static ObjCRuntime.Selector RedoSelector { get; } = new ObjCRuntime.Selector("redo:");

		public static Task<bool> PromptFirstResponder(ObjCRuntime.Selector selector)
		{
			var window = AppKit.NSApplication.SharedApplication.KeyWindow;
			// No key window or no first responder yields false without sending anything.
			if (window == null)
				return Task.FromResult(false);
			var firstResponder = window.FirstResponder;
			if (firstResponder == null)
				return Task.FromResult(false);

			if (firstResponder.RespondsToSelector(selector))
			{
				// The current event goes as the sender argument; the zero delay queues the call on
				// the run loop, so true means scheduled rather than finished.
				firstResponder.PerformSelector(selector, AppKit.NSApplication.SharedApplication.CurrentEvent, 0d);
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}

	}
}
