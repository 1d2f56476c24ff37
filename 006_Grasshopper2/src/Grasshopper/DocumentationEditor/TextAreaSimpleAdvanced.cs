using System;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper.DocumentationEditor
{
  /// <summary>
  /// Provides a simple TextControl that allows users to edit the simple and advanced
  /// versions of their documentation files in a single editor.
  /// </summary>
  class TextAreaSimpleAdvanced : TextArea
  {
    /// <summary>
    /// Gets or sets the simple version of the editeable text.
    /// </summary>
    public string TextSimple
    {
      get
      {
        // Both getters parse the whole Text on every call, so reading either part costs a full
        // split.
        ParseContent(Text, out string simple, out string _);
        return simple;
      }
      // The advanced part is read before Text is replaced, so setting the simple part keeps the
      // advanced one.
      set => Text = CreateContent(value, TextAdvanced);
    }

    /// <summary>
    /// Gets or sets the advanced version of the editeable text.
    /// </summary>
    public string TextAdvanced
    {
      get
      {
        ParseContent(Text, out string _, out string advanced);
        return advanced;
      }
      set => Text = CreateContent(TextSimple, value);
    }

    /// <summary>
    /// Sets both versions of the editeable text.
    /// </summary>
    /// <param name="simple"></param>
    /// <param name="advanced"></param>
    public void LoadText(string simple, string advanced)
    {
      // With no advanced part the marker line is left out and Text is only the simple part.
      if (string.IsNullOrWhiteSpace(advanced))
      {
        Text = simple;
        return;
      }
      Text = simple + Environment.NewLine + "----advanced----" + Environment.NewLine + advanced;
    }

    /// <summary>
    /// Parses the text into two components: the simple component and the advanced component.
    /// The split favours content with a single section to be categorized as simple.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <param name="simple">The part of the string that can be safely shown to naive users.</param>
    /// <param name="advanced">The part of the string that contains esoteric information.</param>
    static private void ParseContent(string text, out string simple, out string advanced)
    {
      var simpleBuilder = new StringBuilder();
      var advancedBuilder = new StringBuilder();

      bool isSimple = true;

      // Only Environment.NewLine splits lines; text using another line ending is treated as a
      // single line.
      string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
      foreach (var line in lines)
      {
        if (!isSimple)
        {
          advancedBuilder.AppendLine(line);
          continue;
        }

        if (!string.IsNullOrWhiteSpace(line))
        {
          var lower = line.ToLowerInvariant().Trim();

          // A marker is any line made only of dashes and the word "advanced", in any case and with
          // any number of dashes, for example "--Advanced---". Only the first marker counts; later
          // ones go into the advanced part.
          if (lower.StartsWith("-") && lower.Contains("advanced") && lower.EndsWith("-"))
          {
            lower = lower.Replace("advanced", string.Empty);
            lower = lower.Replace("-", string.Empty);

            if (lower.Length == 0)
            {
              isSimple = false;
              continue;
            }
          }
        }
        simpleBuilder.AppendLine(line);
      }

      // Both parts are trimmed, so leading and trailing blank lines do not survive a round trip.
      simple = simpleBuilder.ToString().Trim();
      advanced = advancedBuilder.ToString().Trim();
    }

    /// <summary>
    /// Creates the display content of the TextArea out of the simple and advanced components.
    /// </summary>
    /// <param name="simple">The part of the string that can be safely shown to naive users.</param>
    /// <param name="advanced">The part of the string that contains esoteric information.</param>
    /// <returns>The string for the text area.</returns>
    static private string CreateContent(string simple, string advanced)
    {
      if (string.IsNullOrWhiteSpace(advanced))
      {
        return simple;
      }
      var builder = new StringBuilder();
      builder.AppendLine(simple);
      builder.AppendLine("-----advanced-----");
      builder.Append(advanced);
      return builder.ToString();
    }
  }
}
