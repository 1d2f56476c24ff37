/*
 * Forwards the standard cut:, copy: and paste: actions to the first responder of the key window,
 * as an Edit menu would. The result is false when there is no key window, no first responder, or a
 * responder that does not implement the selector. The tasks returned are already completed,
 * because all of the work happens synchronously on the calling thread.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Extensions
{
	public static class MacHelpers
	{
		public static Selector CutSelector { get; } = new Selector("cut:");
		public static Selector CopySelector { get; } = new Selector("copy:");
		public static Selector PasteSelector { get; } = new Selector("paste:");

		public static Task MacCut() => PromptFirstResponder(CutSelector);
		public static Task MacCopy() => PromptFirstResponder(CopySelector);
		public static Task MacPaste() => PromptFirstResponder(PasteSelector);

		public static Task<bool> PromptFirstResponder(Selector selector)
		{
			var window = NSApplication.SharedApplication.KeyWindow;
			if (window is null) return Task.FromResult(false);
			var responder = window.FirstResponder;
			if (responder is null) return Task.FromResult(false);
			if (responder.RespondsToSelector(selector))
			{
				// With a zero delay the selector is still queued on the current run loop rather
				// than called at once. So true means the action was scheduled, with the current
				// event as its argument.
				responder.PerformSelector(selector, NSApplication.SharedApplication.CurrentEvent, (float)0);
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}
	}
}
