/*
 * Runs the color panel as a blocking dialog with Cancel and Accept buttons added to it.
 * ShowDialog(Window) shows the panel, then pumps application events itself until _isActive goes
 * false, which Deactivate does when the panel closes or stops being key. Only Accept sets success;
 * any other way out returns Cancel and puts back the earlier color. The Control overload runs the
 * same loop with the parent's window, then clears the panel's target and action.
 */
using Eto;
using Eto.Drawing;
using Eto.Mac.Forms;
using Eto.Forms;
using System.Reflection;
using AppKit;
using Foundation;
using ObjCRuntime;
using Rhino.UI;
using Rhino.UI.Forms;

namespace RhinoMac.Controls
{
	class ModalColorDialogHandler : ColorDialogHandler, ModalColorDialog.IHandler
	{
		Control _parent;
		bool _isActive;

		ModalColorDialog Widget => (ModalColorDialog)base.Widget;
		ColorDialog.ICallback Callback => (ColorDialog.ICallback)base.Callback;

		public bool IsActive => _isActive;

		DialogResult ModalColorDialog.IHandler.ShowDialog(Control parent)
		{
			var result = ShowDialog(parent?.ParentWindow);
			DetatchParent();
			return result;
		}

		public override DialogResult ShowDialog(Eto.Forms.Window parent)
		{
			var success = false;
			var assembly = GetType().Assembly;
			var acceptBtn = new Button { Text = Rhino.UI.LOC.STR("Accept", assembly)};
			acceptBtn.Click += (sender, e) =>
			{
				success = true;
				Control.Close();
			};
			var cancelBtn = new Button { Text = Rhino.UI.LOC.STR("Cancel", assembly) };
			cancelBtn.Click += (sender, e) =>
			{
				success = false;
				Control.Close();
			};
			var accessoryLayout = new TableLayout
			{
				Padding = 6,
				Spacing = new Size(4, 4),
				Rows = { new TableRow(null, cancelBtn, acceptBtn) }
			};
			Control.AccessoryView = accessoryLayout.ToNative(true);
			var origColor = this.Color;
			base.ShowDialog(parent);
			_isActive = true;
			_parent = parent;

			// All mask bits are set so events of every kind are taken; waiting until the distant
			// future blocks until one arrives, and dispatching each to its window or the
			// application keeps the rest of the UI working.
			var eventMask = (NSEventMask)ulong.MaxValue;
			while (_isActive)
			{
				var evt = NSApplication.SharedApplication.NextEvent(eventMask, NSDate.DistantFuture, NSRunLoopMode.ModalPanel, true);
				if (evt.Window != null)
					evt.Window.SendEvent(evt);
				else
					NSApplication.SharedApplication.SendEvent(evt);
			}
			Control.Close();

			Control.AccessoryView = null;
			// Example: the user picks a new color, then clicks another window; the panel resigns
			// key, the loop ends with success false, so the color reverts and Cancel is returned.
			if (!success)
				this.Color = origColor;
			return success ? DialogResult.Ok : DialogResult.Cancel;
		}

		/// <summary>
		/// Depth-first search, checking a view before its subviews, for the first view of type T
		/// with a matching Identifier; null when none matches.
		/// </summary>
		static T GetChild<T>(NSView view, string identifier) where T : NSView
		{
			if (view is T && view.Identifier == identifier)
				return (T)view;
			foreach (var child in view.Subviews)
			{
				var item = GetChild<T>(child, identifier);
				if (item != null)
					return item;
			}
			return null;
		}

		void DetatchParent()
		{
			if (_parent != null)
			{
				Control.SetTarget(null);
				Control.SetAction(null);
				_parent = null;
			}
		}

		protected override void OnWillClose(Foundation.NSNotification notification)
		{
			base.OnWillClose(notification);
			Deactivate();
		}

		protected override void OnDidResignKey(Foundation.NSNotification notification)
		{
			base.OnDidResignKey(notification);
			Deactivate();
		}

		public void Deactivate()
		{
			DetatchParent();
			if (_isActive)
			{
				_isActive = false;
			}
		}
	}
}
