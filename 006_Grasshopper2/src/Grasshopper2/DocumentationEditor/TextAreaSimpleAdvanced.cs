using Eto.Forms;
using System;
using System.Text;

namespace Grasshopper2.DocumentationEditor
{
	/// <summary>
	/// Provides a text area which supports editing of simple and advanced text.
	/// </summary>
	internal class TextAreaSimpleAdvanced : TextArea
	{
		/// <summary>
		/// Gets or sets the Simple text.
		/// </summary>
		public string TextSimple
		{
			// Each read parses the whole Text again.
			get
			{
				ParseContent(Text, out var simple, out _);
				return simple;
			}
			// The advanced text is read before Text is replaced, so setting one part keeps the
			// other.
			set { Text = CreateContent(value, TextAdvanced); }
		}

		/// <summary>
		/// Gets or sets the Advanced text.
		/// </summary>
		public string TextAdvanced
		{
			get
			{
				ParseContent(Text, out _, out var advanced);
				return advanced;
			}
			set { Text = CreateContent(TextSimple, value); }
		}

		/// <summary>
		/// Sets the Simple and Advanced texts individually.
		/// </summary>
		/// <param name="simple">The simple text.</param>
		/// <param name="advanced">The advanced text.</param>
		public void LoadText(string simple, string advanced)
		{
			// Without advanced text no separator is written, so the whole text reads back as
			// simple.
			if (string.IsNullOrWhiteSpace(advanced))
			{
				Text = simple;
				return;
			}

			Text = simple + Environment.NewLine + "----advanced----" + Environment.NewLine + advanced;
		}

		/// <summary>
		/// Lines after the first separator are all advanced, even further separator lines; both
		/// parts are trimmed.
		/// </summary>
		static void ParseContent(string text, out string simple, out string advanced)
		{
			var simpleBuilder = new StringBuilder();
			var advancedBuilder = new StringBuilder();
			var isSimple = true;
			// Splitting only on Environment.NewLine means text with other line endings stays one
			// line.
			foreach (var line in text.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
			{
				if (!isSimple)
				{
					advancedBuilder.AppendLine(line);
				}
				else
				{
					// Only a non-blank line made up of dashes and the word
					// "advanced" separates the simple from the advanced text.
					if (!string.IsNullOrWhiteSpace(line))
					{
						var trimmedLine = line.ToLowerInvariant().Trim();
						if (trimmedLine.StartsWith("-") &&
							trimmedLine.Contains("advanced") &&
							trimmedLine.EndsWith("-"))
						{
							trimmedLine = trimmedLine.Replace("advanced", string.Empty);
							trimmedLine = trimmedLine.Replace("-", string.Empty);
							// The line must be nothing but dashes around "advanced", in any case,
							// such as "--Advanced--"; other text keeps it simple.
							if (trimmedLine.Length == 0)
							{
								isSimple = false;
								continue;
							}
						}
					}
					simpleBuilder.AppendLine(line);
				}
			}

			simple = simpleBuilder.ToString().Trim();
			advanced = advancedBuilder.ToString().Trim();
		}

		static string CreateContent(string simple, string advanced)
		{
			if (string.IsNullOrWhiteSpace(advanced))
			{
				return simple;
			}

			var builder = new StringBuilder();
			builder.AppendLine(simple);
			// The dash count does not matter to ParseContent, so this matches the separator that
			// LoadText writes.
			builder.AppendLine("-----advanced-----");
			builder.Append(advanced);
			return builder.ToString();
		}
	}
}
