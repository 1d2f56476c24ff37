/*
 * Shows a small information icon that carries a tip's header, message, commands and optional
 * learn-more link as bindable properties. Each setter raises a change and repaints. Showing the
 * card passes these values to the card view model. When a link is set, the cursor becomes a
 * pointer over the dot and a mouse release opens the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class ControlBoardTipDot : MessageDot<IEditorAspectCard>
	{
		protected string m_header = string.Empty;
		protected string m_message = string.Empty;
		protected Uri m_learnMore;
		protected IEnumerable<ICommand> m_commands = Enumerable.Empty<ICommand>();
		/// <summary>
		/// Each read of a binding property creates a new binding object.
		/// </summary>
		public BindableBinding<ControlBoardTipDot, string> HeaderBinding => new BindableBinding<ControlBoardTipDot, string>(this, Binding.Property<string>("Header"));
		public string Header
		{
			get
			{
				return m_header;
			}
			set
			{
				// Null is stored as an empty string, so the getter never returns null.
				string text = value ?? string.Empty;
				if (m_header != text)
				{
					m_header = text;
					OnPropertyChanged("Header");
					Invalidate();
				}
			}
		}
		public BindableBinding<ControlBoardTipDot, string> MessageBinding => new BindableBinding<ControlBoardTipDot, string>(this, Binding.Property<string>("Message"));
		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				string text = value ?? string.Empty;
				if (m_message != text)
				{
					m_message = text;
					OnPropertyChanged("Message");
					Invalidate();
				}
			}
		}
		public BindableBinding<ControlBoardTipDot, IEnumerable<ICommand>> CommandsBinding => new BindableBinding<ControlBoardTipDot, IEnumerable<ICommand>>(this, Binding.Property<IEnumerable<ICommand>>("Commands"));
		public IEnumerable<ICommand> Commands
		{
			get
			{
				return m_commands;
			}
			set
			{
				// The comparison uses the raw value before null becomes an empty sequence, so
				// assigning null always raises a change.
				if (m_commands != value)
				{
					m_commands = value ?? Enumerable.Empty<ICommand>();
					OnPropertyChanged("Commands");
					Invalidate();
				}
			}
		}
		public BindableBinding<ControlBoardTipDot, Uri> LearnMoreUriBinding => new BindableBinding<ControlBoardTipDot, Uri>(this, Binding.Property<Uri>("LearnMoreUri"));
		public Uri LearnMoreUri
		{
			get
			{
				return m_learnMore;
			}
			set
			{
				// A null current value counts as different, so assigning null over null still
				// raises a change.
				if (!(m_learnMore?.Equals(value)) ?? true)
				{
					m_learnMore = value;
					OnPropertyChanged("LearnMoreUri");
					Invalidate();
				}
			}
		}
		public ControlBoardTipDot()
		{
		}
		public ControlBoardTipDot(IEditorAspectCard card)
			: base(card)
		{
		}
		protected override void ShowCard(Point position)
		{
			// The last argument only tells the card whether a link exists.
			m_cardVM?.Show(position, m_header, m_message, m_commands, m_learnMore != null);
		}
		protected override void HideCard()
		{
			m_cardVM?.Hide();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_learnMore != null)
			{
				base.Cursor = Cursors.Pointer;
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Any mouse release opens the link when one is set.
			m_learnMore?.ToString().OpenUrl();
		}
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			if (m_learnMore != null)
			{
				base.Cursor = Cursors.Arrow;
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Theme != null)
			{
				IconStyle iconStyle = m_isHover ? IconStyle.Hover : IconStyle.Default;
				if (Theme.TryGetIcon(MessageKind.Information, out var icon, iconStyle))
				{
					// Centres the icon vertically. A height of 24 and an icon of 16 give 4. For
					// 25, the 4.5 rounds to the even value 4.
					int num = Convert.ToInt32(((float)base.Size.Height - icon.Height) / 2f);
					e.Graphics.DrawImage(icon, 0f, num);
				}
			}
		}
	}
}
