/*
 * Shows a console tray holding either plain output text or a clickable exception trace, switching
 * between them as the model's error list gains or loses items. Buttons, text, title, font and
 * run-context fields are bound to an IEditorTerminal data context. Zoom is kept as a ratio to a
 * base font size. Wheel and key gestures step the text font and write the ratio back to the model,
 * and the model's Zoom binding resizes the font from it.
 */
using System;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	public class EditorTerminal : ConsoleTray<IEditorTerminal>
	{
		protected readonly ExceptionStackView m_exstack = new();
		protected readonly PureTextArea m_text = new() { ReadOnly = true, };
		protected readonly Panel m_panel = new()
		{
			Padding = new Padding(Ruler.Spacing),
		};

		/// <summary>
		/// Base font size that zoom ratios are measured against; only the Font setter changes it,
		/// while zooming changes just the text area's font.
		/// </summary>
		protected float m_fontSize;

		public BindableBinding<EditorTerminal, Eto.Drawing.Font> FontBinding => new(this, Binding.Property<Eto.Drawing.Font>(nameof(Font)));
		public Eto.Drawing.Font Font
		{
			get => m_text.Font;
			set
			{
				if (m_text.Font == value) return;

				// Null falls back to the system default font, and the base size is reset to the
				// new font's size.
				m_text.Font = value ?? SystemFonts.Default();
				m_fontSize = value?.Size ?? SystemFonts.Default().Size;
				OnPropertyChanged(nameof(Font));
			}
		}

		public EditorTerminal()
		{
			// Header
			m_header.LeftTray.InsertSeparatorToTray(0, true).ThemeBinding.Bind(this, t => t.Theme);

			var captureBtn = new PushButton(true);
			captureBtn.CommandBinding.BindDataContext<IEditorTerminal>(m => m.ResetZoomCommand);
			captureBtn.ThemeBinding.Bind(this, t => t.Theme);
			m_header.LeftTray.InsertToTray(0, captureBtn);

			var resetBtn = new ToggleButton(true);
			resetBtn.CommandBinding.BindDataContext<IEditorTerminal>(m => m.ToggleCaptureLineByLineCommand);
			resetBtn.ThemeBinding.Bind(this, t => t.Theme);
			m_header.LeftTray.InsertToTray(0, resetBtn);

			var autoClear = new ToggleButton(true);
			autoClear.CommandBinding.BindDataContext<IEditorTerminal>(m => m.ToggleAutoClearCommand);
			autoClear.ThemeBinding.Bind(this, t => t.Theme);
			m_header.LeftTray.InsertToTray(0, autoClear);

			var clearBtn = new PushButton(true);
			clearBtn.CommandBinding.BindDataContext<IEditorTerminal>(m => m.ClearCommand);
			clearBtn.ThemeBinding.Bind(this, t => t.Theme);
			m_header.LeftTray.InsertToTray(0, clearBtn);

			var copyBtn = new PushButton(true);
			copyBtn.CommandBinding.BindDataContext<IEditorTerminal>(m => m.CopyContentsCommand);
			copyBtn.ThemeBinding.Bind(this, t => t.Theme);
			m_header.LeftTray.InsertToTray(0, copyBtn);

			// Exceptions
			m_exstack.ThemeBinding.Bind(this, c => c.Theme);
			m_exstack.DeveloperModeBinding.Bind(this, c => c.DeveloperMode);
			m_exstack.FontBinding.Bind(this, c => c.Font);
			// The view reports the index of the clicked line within the model's error list; the
			// index is resolved back to its item and opened in source, and an index with no item
			// does nothing.
			m_exstack.TraceLineClicked += i =>
			{
				var m = GetModel();
				var k = m?.Errors.GetItemAt(i);
				if (k == null) return;
				m.OpenSourceCommand.Execute(k, System.Threading.CancellationToken.None);
			};

			// Text
			m_text.TextBinding.BindDataContext<IEditorTerminal>(m => m.Text);
			m_text.SelectedTextBinding.BindDataContext<IEditorTerminal>(m => m.SelectedText, DualBindingMode.TwoWay);
			m_text.ThemeBinding.Bind(this, c => c.Theme);
			m_text.MouseWheel += (s, e) =>
			{
				HandleMouseWheel(e);
			};
			m_text.KeyUp += (s, e) =>
			{
				HandleKeyUp(e);
			};
			m_text.MouseDown += (s, e) =>
			{
				// A right click here is marked handled and opens the terminal menu from the model.
				if (e.Buttons == MouseButtons.Alternate)
				{
					e.Handled = true;
					OnTerminalContextMenu();
				}
			};

			m_header.BorderBottom = 0;

			// Each change of the model's Zoom resizes the text font to zoom times the base size;
			// for example a zoom of 1.5 on a 12 point base gives 18 points.
			this.BindDataContext(
				Binding.Delegate<EditorTerminal, float>(null, (et, z) => et.OnTerminalZoomChanged(z)),
				Binding.Property<IEditorTerminal, float>(m => m.Zoom),
				DualBindingMode.OneWay
			);
			// Swaps the panel between the trace view and the text area whenever the model's error
			// list gains or loses items.
			this.BindDataContext(
				Binding.Delegate<EditorTerminal, bool>(null, (t, f) => t.OnTerminalErrorsChanged(f)),
				Binding.Property<IEditorTerminal, bool>(m => m.Errors.HasItems),
				DualBindingMode.OneWay
			);

			TitleBinding.BindDataContext<IEditorTerminal>(m => m.Title);

			// The model's font is converted to an Eto font and assigned to Font; no conversion is
			// supplied for the other direction.
			FontBinding
				.Convert<Rhino.Runtime.Code.Display.Font>(null,
					f => f.ToEtoFont())
				.BindDataContext<IEditorTerminal>(m => m.Font);

			ShowContextIdBinding.BindDataContext<IEditorTerminal>(m => m.Codes.RunContext.TrackContextId);
			HasNewContextBinding.BindDataContext<IEditorTerminal>(m => m.Codes.RunContext.HasNewContext);
			ContextIdBinding.BindDataContext<IEditorTerminal>(m => m.Codes.RunContext.ContextId);

			m_container.Content = m_panel;
			// The text area is shown until the model reports errors.
			OnTerminalErrorsChanged(false);
		}

		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			BackgroundColor = Theme.TrayConsoleTermFieldColor;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Covers right clicks that land outside the text area, which handles its own.
			if (e.Buttons == MouseButtons.Alternate)
			{
				OnTerminalContextMenu();
			}
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			HandleMouseWheel(e);
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			HandleKeyUp(e);
		}

		protected void OnTerminalErrorsChanged(bool hasErrors)
		{
			m_panel.Content = hasErrors ? m_exstack : m_text;
			Invalidate();
		}

		protected void OnTerminalZoomChanged(float zoom)
		{
			ZoomFont(zoom * m_fontSize);
		}

		protected void HandleMouseWheel(MouseEventArgs e)
		{
			// Only wheel turns made with the platform modifier held zoom; positive height zooms
			// in, and a zero delta is ignored.
			if (Keyboard.Modifiers.HasFlag(UI.Extensions.Modifier))
			{
				if (e.Delta.Height != 0f)
				{
					ZoomStep(e.Delta.Height > 0f);
					e.Handled = true;
				}
			}
		}

		protected void HandleKeyUp(KeyEventArgs e)
		{
			if (e.Modifiers.HasFlag(UI.Extensions.Modifier))
			{
				// Modifier with Add zooms in and with Subtract or Minus zooms out.
				var add = e.Key == Keys.Add;
				var dec = e.Key == Keys.Subtract || e.Key == Keys.Minus;
				if (add || dec)
				{
					ZoomStep(add);
					e.Handled = true;
				}
			}
		}

		protected void ZoomStep(bool up)
		{
			// The step is a little under one point and approaches one as the base grows: a 12
			// point base steps by 12/13, about 0.92, so going up from 12 gives about 12.92 points
			// and a ratio of about 1.077.
			var step = m_fontSize / (m_fontSize + 1f);
			var size = up ? step : -step;
			var font = m_text.Font.Size + size;

			ZoomFont(font);

			var model = GetModel();
			if (model == null) return;

			// Stores the new size as a ratio of the base size, which the Zoom binding turns back
			// into the same point size.
			model.Zoom = font / m_fontSize;
		}

		protected void ZoomFont(float size)
		{
			// Sizes outside the open range 4 to 72 points are ignored; raising the Font change
			// lets the exception view pick up the zoomed font through its binding.
			if (size is > 4f and < 72f)
			{
				m_text.Font = m_text.Font.WithSize(size);
				OnPropertyChanged(nameof(Font));
			}
		}

		protected void OnTerminalContextMenu()
		{
			var model = GetModel();
			if (model == null) return;

			// A new menu is built on each call from the model's current menu group and shown over
			// the owning window.
			var group = model.GetMenu();

			var editorMenu = new EditorMenu();

			editorMenu.DataStoreBinding.Bind(group, g => g.Menus);
			editorMenu.ThemeBinding.Bind(this, m => m.Theme);

			editorMenu.Show(FindParent<Window>());
		}
	}
}
