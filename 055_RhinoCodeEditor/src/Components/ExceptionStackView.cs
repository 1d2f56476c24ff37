/*
 * Draws the model's exception trace lines top to bottom with word wrap, and lets the user click
 * caret and path lines. Painting records which line lies under the last mouse position. Mouse
 * moves therefore repaint, and a mouse up reports that line's index in the model's error list.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	public class ExceptionStackView : BaseDrawable
	{
		protected Font m_font = SystemFonts.Default();
		protected bool m_devMode;

		protected Point? m_mouse;
		/// <summary>
		/// Index of the clickable line under the mouse; it is set only while painting and cleared
		/// at the start of each paint.
		/// </summary>
		protected int? m_line;

		public event Action<int> TraceLineClicked;

		public BindableBinding<ExceptionStackView, bool> DeveloperModeBinding => new(this, Binding.Property<bool>(nameof(DeveloperMode)));
		/// <summary>
		/// Get or set whether to display all trace lines, including caret lines
		/// </summary>
		public bool DeveloperMode
		{
			get => m_devMode;
			set
			{
				if (m_devMode != value)
				{
					m_devMode = value;
					OnPropertyChanged(nameof(DeveloperMode));
					Invalidate();
				}
			}
		}

		public BindableBinding<ExceptionStackView, Font> FontBinding => new(this, Binding.Property<Font>(nameof(Font)));
		/// <summary>
		/// Get or set the font to use
		/// </summary>
		public Font Font
		{
			get => m_font;
			set
			{
				if (m_font == value) return;

				m_font = value ?? SystemFonts.Default();
				OnPropertyChanged(nameof(Font));
				Invalidate();
			}
		}

		protected IEditorTerminal GetModel() => DataContext as IEditorTerminal;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			m_line = null;
			Cursor = Cursors.Default;

			var graph = e.Graphics;
			var model = GetModel();
			if (Theme == null || model == null || model.Errors.Count <= 0)
				return;

			graph.Clear(Theme.TrayConsoleTermFieldColor);

			using var borderPen = new Pen(Theme.BorderColor, 1f);
			using var foreBrush = new SolidBrush(Theme.TextActiveColor);
			using var backBrush = new SolidBrush(Theme.TextColor);
			using var draw = new FormattedText
			{
				Font = m_font,
				Wrap = FormattedTextWrapMode.Word,
				MaximumWidth = Size.Width,
			};

			// index counts every item, hidden caret lines included, so it stays the item's
			// position in the model's errors.
			var index = 0;
			// With no mouse position this is 0, and because a line's top is never negative, the
			// strict hover test below never matches.
			var mouse = m_mouse?.Y ?? 0;
			var width = Convert.ToInt32(e.ClipRectangle.Width);
			var height = 0;
			foreach (var line in model.Errors.GetItems())
			{
				var caret = line.Kind == ExecuteTraceLineKind.Caret;
				if (caret && !m_devMode)
				{
					index++;
					continue;
				}

				draw.Text = line.Text;
				draw.ForegroundBrush = caret ? backBrush : foreBrush;

				var tm = Convert.ToInt32(draw.Measure().Height);

				graph.DrawText(draw, new PointF(0, height));

				var next = height + tm;
				// Only caret and path lines can be hovered. A line spanning y 20 to 36 matches
				// mouse y from 21 to 35, so a mouse exactly on a boundary picks neither line.
				if ((caret || line.Kind == ExecuteTraceLineKind.Path)
					&& mouse > height
					&& mouse < next)
				{
					m_line = index;
					graph.DrawRectangle(borderPen, 0, height, width - 1, tm);
					Cursor = Cursors.Pointer;
				}
				
				height = next;
				index++;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			m_mouse = (Point)e.Location;
			// m_line still holds the hit from the previous paint; the repaint that follows updates
			// it for the new position.
			ToolTip = m_line != null ? GetModel()?.TraceBackTip : null;
			Invalidate();
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			m_mouse = null;
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Uses the line found by the latest paint, so clicks on other lines or on empty space
			// report nothing.
			if (m_line != null)
				TraceLineClicked?.Invoke(m_line.Value);
		}


	}
}
