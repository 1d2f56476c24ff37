/*
 * Adds a Result status to a padded text box and a padded text area, using the same code in both
 * classes. Setting Status raises a change notification and repaints. While the status is a
 * failure, the control is painted with the active entry-field color and an error-colored border
 * instead of its normal look. Without a theme, nothing is painted.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Components
{
	public class SafeTextBox : PaddedTextBox
	{
		protected Result m_status = Result.Ok;

		public BindableBinding<SafeTextBox, Result> StatusBinding => new BindableBinding<SafeTextBox, Result>(this, Binding.Property<Result>(nameof(Status)));

		public Result Status
		{
			get => m_status;
			set
			{
				// Null becomes Result.Ok so OnPaint can always read Status.Failure; there is no
				// equality check, so every set notifies and repaints.
				m_status = value ?? Result.Ok;
				OnPropertyChanged(nameof(Status));
				Invalidate();
			}
		}
		public void SelectAll() => m_textCtrl.SelectAll();
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Theme is not null)
			{
				if (Status.Failure)
				{
					e.Graphics.Clear(Theme.EntryFieldActiveColor);
					DrawBorder(e, Theme.GetMessageColor(MessageKind.Error));
				}
				else
				{
					base.OnPaint(e);
				}
			}
		}
	}
	public class SafeTextArea : PaddedTextArea
	{
		protected Result m_status = Result.Ok;

		public BindableBinding<SafeTextArea, Result> StatusBinding => new BindableBinding<SafeTextArea, Result>(this, Binding.Property<Result>(nameof(Status)));

		public Result Status
		{
			get => m_status;
			set
			{
				m_status = value ?? Result.Ok;
				OnPropertyChanged(nameof(Status));
				Invalidate();
			}
		}
		public void SelectAll() => m_textCtrl.SelectAll();
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Theme is not null)
			{
				if (Status.Failure)
				{
					e.Graphics.Clear(Theme.EntryFieldActiveColor);
					DrawBorder(e, Theme.GetMessageColor(MessageKind.Error));
				}
				else
				{
					base.OnPaint(e);
				}
			}
		}
	}
}
