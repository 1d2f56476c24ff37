/*
 * Floating window that shows one object proxy in three panes. The top pane draws the object with
 * its author, numbered pins and a state label. The middle pane shows an HTML page with the proxy's
 * name, info and, when it emits a component, its numbered inputs and outputs. The bottom pane is a
 * notes box saved to a per-proxy file in the temp folder. Setting Proxy is the way in: it saves
 * the notes of the outgoing proxy, then refreshes all three panes. The drawing repaints on
 * ObjectBrowserForm.StateChanged, subscribed only between Shown and Closing.
 */
using DocumentationPlatform.Display;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using System;
using System.IO;
using System.Reflection;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Canvas
{
	public sealed class ObjectPreviewForm : Form
	{
		private readonly Drawable _preview;
		private readonly WebView _web;
		private readonly TextArea _txt;

		private ObjectProxy _proxy;
		private string _index;

		public ObjectPreviewForm()
		{
			Minimizable   = false;
			Maximizable   = false;
			ShowInTaskbar = false;
			Width         = 500;
			Height        = 800;

			_preview      = CreatePreview();
			_web          = CreateWeb();
			_txt          = CreateTxt();

			var stack = new StackLayout
			{
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				VerticalContentAlignment = VerticalAlignment.Stretch,
				Orientation = Orientation.Vertical,
				Padding = 5,
				Spacing = 5
			};

			stack.Items.Add(new StackLayoutItem(_preview, false));
			stack.Items.Add(new StackLayoutItem(_web, true));
			stack.Items.Add(new StackLayoutItem(_txt, false));

			Content = stack;

			// Tying the subscription to Shown and Closing keeps the static event from referencing
			// the form after it closes.
			Shown += (_, __) => ObjectBrowserForm.StateChanged += StateChangedHandler;
			Closing += (_, __) => ObjectBrowserForm.StateChanged -= StateChangedHandler;
		}

		private void StateChangedHandler(object sender, EventArgs e)
		{
			_preview.InvalidateSafe();
		}

		private Drawable CreatePreview()
		{
			var preview  = new Drawable();
			preview.Width                  = 300;
			preview.Height                 = 150;

			preview.Paint += PreviewPaintHandler;

			return preview;
		}

		private void PreviewPaintHandler(object sender, PaintEventArgs e)
		{
			e.Graphics.Clear(SystemColors.Control);
			var proxy = Proxy;
			if (proxy is null)
			{
				return;
			}

			// The author name uses the full client frame; the object is drawn inside the frame
			// adjusted by -10 on each side.
			var frame = new Rectangle(Point.Empty, _preview.ClientSize);
			DrawAuthorName(e.Graphics, frame);

			frame = frame.AdjustSides(-10);

			proxy.DrawDirect(e.Graphics, frame, null, OverlayPainter, null);
			DrawStateLabel(e.Graphics);
		}

		/// <summary>
		/// Numbers each pin from 1 in half-transparent black, 10 pixels outside it: right-aligned
		/// left of inputs, left-aligned right of outputs. Pins with empty bounds are skipped, but
		/// the number still advances.
		/// </summary>
		private void OverlayPainter(Graphics graphics, IDocumentObject obj)
		{
			if (obj is Component c)
			{
				var color = new Color(0f, 0f, 0f, 0.5f);

				for (var i = 0; i < c.Parameters.InputCount; i++)
				{
					var p = c.Parameters.Input(i);
					if (!p.Attributes.Bounds.IsEmpty)
					{
						graphics.DrawAnchoredText(StandardFonts.Sans(), color,
							(i + 1).ToString(), TextAnchor.CentreRight,
							p.Attributes.Bounds.MiddleLeft.Move(-10, 0));
					}
				}

				for (var i = 0; i < c.Parameters.OutputCount; i++)
				{
					var p = c.Parameters.Output(i);
					if (!p.Attributes.Bounds.IsEmpty)
					{
						graphics.DrawAnchoredText(StandardFonts.Sans(), color,
							(i + 1).ToString(), TextAnchor.CentreLeft,
							p.Attributes.Bounds.MiddleRight.Move(10, 0));
					}
				}
			}
		}

		private void DrawStateLabel(Graphics graphics)
		{
			// Only runs after PreviewPaintHandler has checked Proxy for null. Example: index "3"
			// and state name "X" give "3 X", or "3 X (Obsolete)", on a background 4 wide and 2
			// tall larger than the text at the top-left corner.
			if (ObjectBrowserForm.StateStyling(ObjectBrowserForm.ResolveState(Proxy.Id), out var name, out var color, out var frame))
			{
				if (Proxy.Obsolete)
				{
					name += " (Obsolete)";
				}

				var stateFont  = StandardFonts.Mono(style: FontStyle.Bold);
				var labelText  = $"{_index} {name}";
				var labelSize  = graphics.MeasureString(stateFont, labelText);
				var labelFrame = new RectangleF(0, 0, labelSize.Width + 4, labelSize.Height + 2);
				graphics.FillRectangle(frame, labelFrame);
				graphics.DrawTextInFrame(stateFont, color, labelText, labelFrame, TextAlignment.Center);
			}
		}

		private void DrawAuthorName(Graphics graphics, Rectangle frame)
		{
			var type = Proxy.Type;
			var name = "unknown author";

			// The author comes from an AuthorAttribute on the proxy's type; without one the
			// fallback text is shown.
			if (type.GetCustomAttribute(typeof(AuthorAttribute)) is AuthorAttribute attribute)
			{
				name = attribute.Author;
			}

			graphics.DrawAnchoredText(OsFonts.Label(), SystemColors.ControlText.WithA(0.25f), name, TextAnchor.UpperRight, frame.TopRight);
		}

		private WebView CreateWeb()
		{
			var web = new WebView
			{
				BackgroundColor = SystemColors.Control
			};

			return web;
		}

		private void UpdateWeb()
		{
			var proxy = Proxy;

			// The whole page is rebuilt on each proxy change; a null proxy gives a single message
			// paragraph.
			var builder = new HtmlBuilder(includeHtmlCode: true);

			using (builder.BeginHtml())
			{
				using (builder.BeginHead())
				{ }

				using (builder.MultiSpan("body", ("style", "font-family: sans-serif")))
				{
					if (proxy is null)
					{
						using (builder.SingleSpan("p"))
						{
							builder.Append("No object is selected in the browser.");
						}
					}
					else
					{
						using (builder.SingleSpan("p"))
						{
							builder.Append($"Name: {proxy.Nomen.Name}");
						}

						using (builder.SingleSpan("p"))
						{
							builder.Append($"Info: {proxy.Nomen.Info}");
						}

						// Emit(null) makes a fresh instance only to read its parameters; proxies
						// that do not emit a Component get no lists.
						if (proxy.Emit(null) is Component c) // generate a dummy component and use its list of inputs and outputs.
						{
							if (c.Parameters.InputCount > 0)
							{
								using (builder.MultiSpan("p"))
								{
									builder.Append("List of inputs:");

									using (builder.MultiSpan("ol"))
									{
										for (var i = 0; i < c.Parameters.InputCount; i++)
										{
											var param = c.Parameters.Input(i);
											using (builder.SingleSpan("li"))
											{
												using (builder.SingleSpan("strong"))
												{
													builder.Append($"{param.DisplayName} - {param.Nomen.Name}: ");
												}
												builder.Append(param.Nomen.Info);
											}
										}
									}
								}
							}

							if (c.Parameters.OutputCount > 0)
							{
								using (builder.MultiSpan("p"))
								{
									builder.Append("List of outputs:");

									using (builder.MultiSpan("ol"))
									{
										for (var i = 0; i < c.Parameters.OutputCount; i++)
										{
											var param = c.Parameters.Output(i);
											using (builder.SingleSpan("li"))
											{
												using (builder.SingleSpan("strong"))
												{
													builder.Append($"{param.DisplayName} - {param.Nomen.Name}: ");
												}
												builder.Append(param.Nomen.Info);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			_web.LoadHtml(builder.ToString());
		}

		private void UpdateTxt()
		{
			try
			{
				// A missing file or any read error leaves the notes box empty.
				var file = CommentFile;
				if (File.Exists(file))
				{
					_txt.Text = File.ReadAllText(file);
				}
				else
				{
					_txt.Text = string.Empty;
				}
			}
			catch
			{
				_txt.Text = string.Empty;
			}
		}

		private void UpdateCommentFile()
		{
			// Whitespace-only notes delete the file, so no file is kept for empty notes; without a
			// proxy nothing happens, and all IO errors are swallowed.
			try
			{
				var file = CommentFile;
				if (file is not null)
				{
					if (string.IsNullOrWhiteSpace(_txt.Text))
					{
						File.Delete(file);
					}
					else
					{
						File.WriteAllText(file, _txt.Text);
					}
				}
			}
			catch
			{ }
		}

		private TextArea CreateTxt()
		{
			var txt  = new TextArea();
			txt.Height = 100;

			// Edits only kick a DelayedMethod configured with a one-second span, which then calls
			// UpdateCommentFile.
			var method = new DelayedMethod(UpdateCommentFile, TimeSpan.FromSeconds(1), int.MaxValue, true);
			txt.TextChanged += (_, __) => method.Kick();

			return txt;
		}

		/// <summary>
		/// Resolves to a folder under the temp path, with a trailing separator added if missing and
		/// the folder created if absent, ignoring failures. The file name is the 16 characters
		/// starting at index 8 of the id's 32-digit "N" form. Returns null when there is no proxy.
		/// </summary>
		private string CommentFile
		{
			get
			{
				if (Proxy is not null)
				{
					var separator = Path.DirectorySeparatorChar;

					var dir = Path.GetTempPath();
					if (!dir.EndsWith($"{separator}"))
					{
						dir += $"{separator}";
					}

					dir = $"{dir}GH2ObjProofComments{separator}";

					try
					{
						if (!Directory.Exists(dir))
						{
							Directory.CreateDirectory(dir);
						}
					}
					catch
					{ }

					return $"{dir}{Proxy.Id.ToString("N").Substring(8, 16)}.txt";
				}

				return null;
			}
		}

		public ObjectProxy Proxy
		{
			get => _proxy;
			set
			{
				// Reassigning the same proxy reference does nothing, so its notes are not
				// reloaded.
				if (ReferenceEquals(value, _proxy))
				{
					return;
				}

				// Write the current notes to the outgoing proxy before the pending save could
				// resolve to the new one.
				UpdateCommentFile();

				_proxy = value;
				_index = string.Empty;

				if (value is not null)
				{
					// _index stays empty unless the form is owned by an ObjectBrowserForm.
					if (Owner is ObjectBrowserForm browser)
					{
						_index = browser.ResolveIndex(value.Id);
					}
				}

				// These run after _proxy is set, because all three read the Proxy property.
				_preview.Invalidate();
				UpdateWeb();
				UpdateTxt();
			}
		}
	}
}
