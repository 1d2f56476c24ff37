/*
 * Draws a control-board message that turns into an action button while the pointer is over it. The
 * mouse enter, move and leave handlers set the hover flag that Draw reads. While hovering with a
 * command set, the command's title and icon are drawn right-aligned in place of the message text.
 * A mouse press runs the current command, and any failure is logged.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class ControlBoardActionMessage : ControlBoardMessage
	{
		protected ICommand m_command;
		protected Color m_commandColor = Colors.Transparent;
		protected bool m_hover;
		protected PointF m_hoverPoint = PointF.Empty;
		public ICommand Command
		{
			get
			{
				return m_command;
			}
			set
			{
				// The change notification is raised only when a different command instance is
				// assigned.
				if (m_command != value)
				{
					m_command = value;
					OnCommandChanged();
				}
			}
		}
		public ControlBoardActionMessage(string message)
			: base(message)
		{
		}
		public ControlBoardActionMessage(string message, ControlBoardLocation location, int height)
			: base(message, location, height)
		{
		}
		public ControlBoardActionMessage(Color color, string message)
			: base(color, message)
		{
		}
		public ControlBoardActionMessage(Color color, string message, ControlBoardLocation location, int height)
			: base(color, message, location, height)
		{
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			m_commandColor = base.m_color.AdjustByTheme(Theme.Appearance, 0.85f);
		}
		public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
		{
			// A thin bar draws its borders first, under the content, while a full message draws
			// them last, over it.
			if (m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
			}
			DrawMessageColor(graphics, bounds, padding, border);
			if (m_command != null && m_hover)
			{
				DrawCommand(graphics, bounds, padding, border);
			}
			else
			{
				DrawMessageText(graphics, bounds, padding, border);
			}
			if (!m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
			}
		}
		/// <summary>
		/// Works leftward from the right padding edge. With Right 300, padding 8, a 16-pixel icon,
		/// a spacing of, say, 4 and a title 60 wide, the icon lands at x 276 and the text at 212.
		/// </summary>
		protected virtual void DrawCommand(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
		{
			SizeF sizeF = graphics.MeasureString(m_font, m_command.Title);
			float textY = (bounds.Height - sizeF.Height) / 2f;
			float x = bounds.Right - padding.Right;
			// With no icon for the command, the title sits directly against the right padding.
			if (m_command != null && Theme.TryGetIcon(m_command, out var icon, IconStyle.Default, IconSize.Compact))
			{
				float iconY = (bounds.Height - icon.Size.Height) / 2f;
				x -= icon.Size.Width;
				graphics.DrawImage(icon, new PointF(x, iconY));
				x -= Ruler.Spacing;
			}
			x -= sizeF.Width;
			graphics.DrawText(m_font, m_textColor, x, textY, m_command.Title);
		}
		protected virtual void OnCommandChanged()
		{
			OnPropertyChanged("Command");
		}
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			m_hover = true;
			m_hoverPoint = e.Location;
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			m_hover = true;
			m_hoverPoint = e.Location;
		}
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			m_hover = false;
			m_hoverPoint = PointF.Empty;
		}
		protected override async void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The command is copied to a local before the await, so reassigning Command mid-run
			// does not change what runs.
			ICommand command = m_command;
			if (command == null)
			{
				return;
			}
			try
			{
				await command.Execute();
			}
			catch (Exception ex)
			{
				// An async void handler has no caller to receive an exception, so errors are
				// logged here.
				RhinoCode.Logger.Error($"Error running action | {ex}");
			}
		}
	}
}
