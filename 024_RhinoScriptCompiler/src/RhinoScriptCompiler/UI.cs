using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace RhinoScriptCompiler
{
  /// <summary>
  /// User Interface Utility routines
  /// </summary>
  internal static class UI
  {
    #region members

    /// <summary>
    /// The formatting symbol that toggles emphasis on and off.
    /// </summary>
    const char Emphasis = '_';

    /// <summary>
    /// The formatting symbol that toggles mnemonics on and off.
    /// </summary>
    const char Mnemonic = '&';

    /// <summary>
    /// The formatting symbol that that highlights things as comments.
    /// </summary>
    internal const char Comment = '|';

    /// <summary>
    /// The formatting symbol that that highlights things as success.
    /// </summary>
    internal const char Success = '*';

    /// <summary>
    /// The formatting symbol that that highlights things as warnings.
    /// </summary>
    internal const char Warning = '?';

    /// <summary>
    /// The formatting symbol that that highlights things as errors.
    /// </summary>
    internal const char Error = '!';

    /// <summary>
    /// The color to use for an emphasized text.
    /// </summary>
    const ConsoleColor EMPHASIS_COLOR = ConsoleColor.Cyan;

    /// <summary>
    /// The color to use for mnemonic text.
    /// </summary>
    const ConsoleColor MNEMONIC_COLOR = ConsoleColor.Cyan;

    /// <summary>
    /// The color to use for error text.
    /// </summary>
    const ConsoleColor ERROR_COLOR = ConsoleColor.Red;

    /// <summary>
    /// The color to use for warning text.
    /// </summary>
    const ConsoleColor WARNING_COLOR = ConsoleColor.Yellow;

    /// <summary>
    /// The color to use for comment text.
    /// </summary>
    const ConsoleColor COMMENT_COLOR = ConsoleColor.Gray;

    /// <summary>
    /// The color to use for success text.
    /// </summary>
    const ConsoleColor SUCCESS_COLOR = ConsoleColor.Green;

    #endregion

    #region formatted text

    /// <summary>
    /// Struct for a formatted character,
    /// </summary>
    internal struct FormattedChar
    {
      internal readonly char Symbol;
      internal readonly ConsoleColor Color;

      internal FormattedChar(char symbol, ConsoleColor color)
      {
        this.Color = color;
        this.Symbol = symbol;
      }

      internal void WriteToConsole()
      {
        // Spaces are written without changing the colour, since a foreground colour has no visible
        // effect on them.
        if (this.Symbol == ' ')
        {
          Console.Write(' ');
        }
        else
        {
          var oldColor = Console.ForegroundColor;
          Console.ForegroundColor = this.Color;
          Console.Write(this.Symbol);
          Console.ForegroundColor = oldColor;
        }
      }
    }

    /// <summary>
    /// Class for a formatted text.
    /// </summary>
  internal class FormattedText : IEnumerable<FormattedChar>
    {
      #region members

      readonly List<FormattedChar> m_symbols = new List<FormattedChar>();

      #endregion

      public int Count
      {
        get
        {
          return m_symbols.Count;
        }
      }

      public FormattedChar this[int index]
      {
        get
        {
          return m_symbols[index];
        }
      }

      public void AddSymbol(char symbol, ConsoleColor color)
      {
        this.m_symbols.Add(new FormattedChar(symbol, color));
      }

      public void AddSymbol(FormattedChar symbol)
      {
        this.m_symbols.Add(symbol);
      }

      public void Trim(int length, bool dotDotDot, bool pad)
      {
        // A zero or negative length empties the text instead of throwing, unlike the string
        // overload.
        if (length <= 0)
        {
          this.m_symbols.Clear();
          return;
        }

        if (this.Count == length)
        {
          return;
        }

        if (this.Count < length)
        {
          if (pad)
          {
            while (this.Count < length)
            {
              AddSymbol(' ', ConsoleColor.Black);
            }
          }
          return;
        }

        this.m_symbols.RemoveRange(length, this.Count - length);

        if (dotDotDot)
        {
          // Up to the last three kept characters become dots, but index 0 is never replaced, so a
          // one-character result keeps its character. Each dot takes the colour of the character
          // before it. For example, trimming 10 symbols to 5 turns indices 2 to 4 into dots.
          for (int i = Math.Max(1, this.Count - 3); i < this.Count; i++)
          {
            this.m_symbols[i] = new FormattedChar('.', this.m_symbols[i - 1].Color);
          }
        }
      }

      [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
      public override string ToString()
      {
        var sb = new System.Text.StringBuilder();
        foreach (var symbol in this.m_symbols)
        {
          sb.Append(symbol.Symbol);
        }
        return sb.ToString();
      }

      /// <summary>
      /// Splits on single spaces only, so leading, trailing or repeated spaces produce empty words.
      /// Write still prints a separating space for each of them, which keeps the original spacing.
      /// The result always holds at least one word.
      /// </summary>
      public List<FormattedText> ToWords()
      {
        var words = new List<FormattedText>();

        var word = new FormattedText();
        words.Add(word);

        foreach (var symbol in this.m_symbols)
        {
          if (symbol.Symbol == ' ')
          {
            word = new FormattedText();
            words.Add(word);
            continue;
          }

          word.AddSymbol(symbol);
        }

        words.TrimExcess();
        return words;
      }

      public void WriteToConsole()
      {
        if (m_symbols.Count == 0)
        {
          return;
        }

        // Consecutive symbols with the same colour are written in one call, and the colour is
        // switched only where a run ends. The caller's colour is restored at the end.
        var oldColor = Console.ForegroundColor;
        var currentColor = m_symbols[0].Color;
        Console.ForegroundColor = currentColor;
        var sb = string.Empty;

        foreach (var symbol in this.m_symbols)
        {
          if (symbol.Color == currentColor)
          {
            sb += symbol.Symbol;
          }
          else
          {
            Console.Write(sb);
            currentColor = symbol.Color;
            Console.ForegroundColor = currentColor;
            sb = symbol.Symbol.ToString(CultureInfo.InvariantCulture);
          }
        }

        if (sb.Length > 0)
        {
          Console.Write(sb);
        }

        Console.ForegroundColor = oldColor;
      }

      public IEnumerator<FormattedChar> GetEnumerator()
      {
        return this.m_symbols.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return this.m_symbols.GetEnumerator();
      }
    }
    #endregion

    #region formatting

    /// <summary>
    /// Escapes all the markup symbols in a string so it's safe to use within
    /// the context of a Write or WriteLine call.
    /// </summary>
    /// <param name="text">The text to escape.</param>
    /// <returns>The escaped text.</returns>
    internal static string EscapeMarkup(string text)
    {
      if (text == null)
      {
        return string.Empty;
      }

      // Each markup symbol is doubled so ParseMarkup reads it as a literal, for example "a_b!"
      // becomes "a__b!!". None of the replacement texts contains another symbol, so the order of
      // these calls does not matter.
      text = text.Replace(Emphasis.ToString(CultureInfo.InvariantCulture), Emphasis.ToString(CultureInfo.InvariantCulture) + Emphasis);
      text = text.Replace(Error.ToString(CultureInfo.InvariantCulture), Error.ToString(CultureInfo.InvariantCulture) + Error);
      text = text.Replace(Warning.ToString(CultureInfo.InvariantCulture), Warning.ToString(CultureInfo.InvariantCulture) + Warning);
      text = text.Replace(Comment.ToString(CultureInfo.InvariantCulture), Comment.ToString(CultureInfo.InvariantCulture) + Comment);
      text = text.Replace(Success.ToString(CultureInfo.InvariantCulture), Success.ToString(CultureInfo.InvariantCulture) + Success);
      text = text.Replace(Mnemonic.ToString(CultureInfo.InvariantCulture), Mnemonic.ToString(CultureInfo.InvariantCulture) + Mnemonic);

      return text;
    }

    private static Tag CharToTag(char symbol)
    {
      if (symbol == Emphasis)
        return Tag.Emphasis;
      if (symbol == Error)
        return Tag.Error;
      if (symbol == Warning)
        return Tag.Warning;
      if (symbol == Comment)
        return Tag.Comment;
      if (symbol == Success)
        return Tag.Success;
      if (symbol == Mnemonic)
        return Tag.Mnemonic;
      return Tag.None;
    }

    private static ConsoleColor TagToColor(Tag tag, ConsoleColor defaultColor)
    {
      switch (tag)
      {
        case Tag.None:
          return defaultColor;
        case Tag.Emphasis:
          return EMPHASIS_COLOR;
        case Tag.Mnemonic:
          return MNEMONIC_COLOR;
        case Tag.Comment:
          return COMMENT_COLOR;
        case Tag.Success:
          return SUCCESS_COLOR;
        case Tag.Warning:
          return WARNING_COLOR;
        case Tag.Error:
          return ERROR_COLOR;
      }

      return defaultColor;
    }

    /// <summary>
    /// Creates a FormattedText object for rendering that respects the markup
    /// symbols in the string.
    /// </summary>
    /// <param name="text">The text to format.</param>
    /// <returns>The formatted string.</returns>
    internal static FormattedText ParseMarkup(string text)
    {
      var result = new FormattedText();

      if (string.IsNullOrEmpty(text))
      {
        return result;
      }

      // Untagged text takes whatever foreground colour is set when parsing happens, which lets
      // callers such as WriteError tint the plain parts.
      var defaultColor = Console.ForegroundColor;

      var currentTagStack = new Stack<Tag>();
      // The stack always holds Tag.None at the bottom, so Peek never fails; the tag on top decides
      // the colour of each plain character.
      currentTagStack.Push(Tag.None);

      for (int i = 0; i < text.Length; i++)
      {
        char symbol = text[i];

        Tag symbolTag = CharToTag(symbol);
        
        if(symbolTag != Tag.None)
        {
          // Get the next char to deal with escaping of parsing characters by is doubling the symbol
          char nextchar = char.MaxValue;
          if (i < text.Length - 1)
          {
            nextchar = text[i + 1];
          }

          // A doubled markup symbol is an escape: "a__b" yields the single character '_' in the
          // current colour and no tag change, which is the form EscapeMarkup produces.
          if (symbol == nextchar)
          {
            // doubled, skip detecting this character as a tag, and skip the next as well, no color change and only add once.
            i++;
          }
          else
          {
            // A mnemonic colours only the one character after it and never opens a tag, so "&File"
            // shows 'F' in MNEMONIC_COLOR and "ile" in the current colour.
            if (symbolTag == Tag.Mnemonic)
            {
              // Just skip over to the next character and add it as is, don't check for tags
              i++;
              // Parse any remaining tags on the last character
              if (i == text.Length )
              {
                result.AddSymbol(symbol, TagToColor(currentTagStack.Peek(), defaultColor));
                continue;
              }

              result.AddSymbol(nextchar, TagToColor(Tag.Mnemonic, defaultColor));
              continue;
            }

            // Only the tag on top of the stack can be closed. In "_a!b_" the second '_' meets
            // Error on top, so it pushes Emphasis again instead of closing the first one.
            if (currentTagStack.Peek() == symbolTag)
            {
              currentTagStack.Pop();
              continue;
            }

            currentTagStack.Push(symbolTag);
            continue;
          }
        }

        result.AddSymbol(symbol, TagToColor(currentTagStack.Peek(), defaultColor));
      }

      return result;
    }

    internal static string Trim(string text, int length, bool trim, bool pad)
    {
      // A negative length throws, while zero returns an empty string even when text is null.
      if (length < 0)
      {
        throw new ArgumentException("length cannot be a negative integer");
      }

      if (length == 0)
      {
        return string.Empty;
      }

      if (text == null)
      {
        text = string.Empty;
      }

      // no need to change anything
      if (text.Length == length)
      {
        return text;
      }

      // text length is smaller than target
      if (text.Length < length)
      {
        if (pad)
        {
          text = text + new string(' ', length - text.Length);
        }

        return text;
      }

      // text length is larger than target
      if (text.Length > length)
      {
        // For targets of one to three characters there is no room for an ellipsis, so the text is
        // cut hard.
        switch (length)
        {
          case 1:
            return text.Substring(0, 1);
          case 2:
            return text.Substring(0, 2);
          case 3:
            return text.Substring(0, 3);
        }

        // For longer targets the last three places become "...", for example "abcdefgh" trimmed to
        // 6 gives "abc...".
        return text.Substring(0, length - 3) + "...";
      }

      return text;
    }

    #endregion

    #region console functions

    /// <summary>
    /// Clears the screen.
    /// </summary>
    internal static void Clear()
    {
      // Redirected output has no screen to clear, so only the banner is written.
      if (!Console.IsOutputRedirected)
      {
        Console.Clear();
      }

      WriteRMACopyright();
      WriteLine();
    }

    public static void WriteRMACopyright()
    {
      UI.Write("|" + "Rhino!ceros! Script Compiler" + "|");
      WriteLine();
      UI.Write("|Visit _forum.example_ for answers to your questions.|");
      WriteLine();
      WriteLine();
    }


    /// <summary>
    /// Writes the specified text in the console.
    /// </summary>
    /// <param name="text">The text to write with markup.</param>
    internal static void Write(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return;
      }

      Write(ParseMarkup(text));
    }

    internal static void Write(string text, int c0, int c1 = 0)
    {
      if (string.IsNullOrEmpty(text))
      {
        return;
      }

      Write(ParseMarkup(text), c0, c1);
    }

    internal static void Write(FormattedText text)
    {
      // Redirected output has no window width or cursor, so the plain text without markup is
      // written with a line break instead of being wrapped.
      if (Console.IsOutputRedirected)
      {
        Console.WriteLine(text.ToString());
        return;
      }

      Write(text, 0, Console.WindowWidth);
    }

    internal static void Write(FormattedText text, int c0, int c1)
    {
      if (text == null)
      {
        return;
      }

      if (text.Count == 0)
      {
        return;
      }

      // Redirected output gets plain text and a newline, and the column bounds are ignored.
      if (Console.IsOutputRedirected)
      {
        Console.WriteLine(text.ToString());
        return;
      }

      // A c1 of 0 means the full window width, which the clamp below reduces to WindowWidth - 1.
      if (c1 == 0)
      {
        // ReSharper disable once RedundantAssignment (just logically easier to follow)
        c1 = Console.WindowWidth;
      }

      c0 = Math.Max(c0, 0);
      // The right edge stays one column short of the window, so writing never lands in the last
      // column where the console would wrap by itself.
      c1 = Math.Min(c1, Console.WindowWidth - 1);

      // Once clamped, c0 must still be left of c1, otherwise there is no column to write into.
      if (c1 <= c0)
      {
        throw new ArgumentException("c1 must be larger than c0");
      }

      while (Console.CursorLeft < c0)
      {
        Console.Write(' ');
      }

      var oldColor = Console.ForegroundColor;

      var words = text.ToWords();
      for (int i = 0; i < words.Count; i++)
      {
        FormattedText word = words[i];
        var l = word.Count;
        int left = Console.CursorLeft;
        int remainingSpace = c1 - left;
        bool fitsInRemainingSpace = l <= remainingSpace;
        bool fitsInBuffer = l <= c1 - c0;
        bool isLast = i == words.Count - 1;

        // A word wider than the whole span is broken character by character. A word that fits the
        // span but not the rest of the line moves whole to the next line.
        if (!fitsInBuffer)
        {
          WriteCharacters(word, c0, c1);
          // A space follows every word but the last, and only while the cursor is still inside the
          // span.
          if (!isLast && Console.CursorLeft < c1)
          {
            Console.Write(' ');
          }

          continue;
        }

        if (!fitsInRemainingSpace)
        {
          Console.WriteLine();

          while (Console.CursorLeft < c0)
          {
            Console.Write(' ');
          }
        }

        word.WriteToConsole();
        if (!isLast && Console.CursorLeft < c1)
        {
          Console.Write(' ');
        }
      }

      Console.ForegroundColor = oldColor;
    }

    private static void WriteCharacters(IEnumerable<FormattedChar> chars, int c0, int c1)
    {
      while (Console.CursorLeft < c0)
      {
        Console.Write(' ');
      }

      foreach (var symbol in chars)
      {
        symbol.WriteToConsole();

        // Wraps as soon as the cursor reaches c1, then indents the next line to c0.
        if (Console.CursorLeft < c1)
        {
          continue;
        }

        Console.WriteLine();

        while (Console.CursorLeft < c0)
        {
          Console.Write(' ');
        }
      }
    }

    /// <summary>
    /// Writes an empty line to the console.
    /// </summary>
    internal static void WriteLine()
    {
      Console.WriteLine();
    }

    /// <summary>
    /// Writes the specified text as a comment
    /// </summary>
    /// <param name="text">The text to write to the console.</param>
    internal static void WriteComment(string text)
    {
      // Plain text is written in grey, and the colour is restored afterwards even if markup
      // changed it while writing.
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Gray;
      Write(text);
      Console.ForegroundColor = oldColor;
    }

    /// <summary>
    /// Writes the default separator. The default separator is '-' in a wide line fashion.
    /// </summary>
    internal static void WriteSeparator()
    {
      WriteSeparator('-');
    }

    /// <summary>
    /// Writes a separator using the specified symbol.
    /// </summary>
    /// <param name="symbol">The symbol for the separator.</param>
    internal static void WriteSeparator(char symbol)
    {
      int width = Console.WindowWidth - 1;
      Console.WriteLine(new string(symbol, width));
    }

    /// <summary>
    /// Writes a header for items inspection.
    /// </summary>
    /// <param name="text">The text to write to the console.</param>
    internal static void WriteHeader(string text)
    {
      var formatedText = ParseMarkup(text);

      // The width is centred on WindowWidth - 1 with a space on each side of the text. For an
      // 80-column window and a 5-character text: total 79, text block 7, left 39 - 3 = 36, right
      // 79 - 43 = 36.
      int totalWidth = Console.WindowWidth - 1;
      int formattedTextLength = formatedText.Count + 2;
      int leftWidth = totalWidth / 2 - formattedTextLength / 2;
      int rightWidth = totalWidth - (leftWidth + formattedTextLength);

      // If either side would have fewer than two '=' the header falls back to the plain text.
      if (leftWidth >= 2 && rightWidth >= 2)
      {
        Console.Write(new string('=', leftWidth) + " ");
        Write(formatedText);
        Console.Write(" " + new string('=', rightWidth));
        Console.WriteLine();
      }
      else
      {
        Write(text);
        Console.WriteLine();
      }
    }

    /// <summary>
    /// Writes a header for items inspection.
    /// </summary>
    /// <param name="name">The name of the item.</param>
    /// <param name="value">The text to write to the console.</param>
    /// <param name="emptyIsInvalid">Empty is not valid.</param>
    internal static void WriteValue(string name, string value, bool emptyIsInvalid)
    {
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.White;

      var formattedName = ParseMarkup(name);
      Write(formattedName);

      // An empty value shows "<unset>" in red when it counts as invalid, and "<empty>" in dark
      // grey otherwise.
      if (string.IsNullOrEmpty(value))
      {
        if (emptyIsInvalid)
        {
          Console.ForegroundColor = ConsoleColor.Red;
          Console.Write("<unset>");
          Console.WriteLine();
        }
        else
        {
          Console.ForegroundColor = ConsoleColor.DarkGray;
          Console.Write("<empty>");
          Console.WriteLine();
        }
      }
      else
      {
        Console.ForegroundColor = ConsoleColor.Green;
        // Value lines after the first are indented by the visible length of the name, without
        // markup, so they line up under the first value line.
        var valueLines = value.Split(
          new[] { Environment.NewLine },
          StringSplitOptions.None);
        Console.WriteLine(valueLines[0]);
        var indent = new string(' ', formattedName.Count);
        for (int i = 1; i < valueLines.Length; i++)
        {
          Console.WriteLine(indent + valueLines[i]);
        }
      }

      Console.ForegroundColor = oldColor;
    }

    /// <summary>
    /// Writes the specified message.
    /// </summary>
    /// <param name="message">The message to write.</param>
    internal static void WriteMessage(string message)
    {
      WriteMessage(message, false);
    }

    /// <summary>
    /// Writes the specified message.
    /// </summary>
    /// <param name="message">The message to write.</param>
    /// <param name="waitForUser">True to wait for the user to press any key.</param>
    internal static void WriteMessage(string message, bool waitForUser)
    {
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.White;

      Write(message);
      Console.WriteLine();

      if (waitForUser)
      {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("Press any key to continue");
        Console.ReadKey(true);
      }

      Console.ForegroundColor = oldColor;
    }

    /// <summary>
    /// Writes the specified warning.
    /// </summary>
    /// <param name="message">The warning to write.</param>
    internal static void WriteWarning(string message)
    {
      WriteWarning(message, false);
    }

    /// <summary>
    /// Writes the specified warning.
    /// </summary>
    /// <param name="message">The warning to write.</param>
    /// <param name="waitForUser">True to wait for the user to press any key.</param>
    internal static void WriteWarning(string message, bool waitForUser)
    {
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Yellow;

      Write(message);
      Console.WriteLine();

      if (waitForUser)
      {
        Console.ForegroundColor = System.ConsoleColor.White;
        Console.WriteLine("Press any key to continue");
        Console.ReadKey(true);
      }

      Console.ForegroundColor = oldColor;
    }

    /// <summary>
    /// Writes the specified error.
    /// </summary>
    /// <param name="message">The error to write.</param>
    internal static void WriteError(string message)
    {
      WriteError(message, false);
    }

    /// <summary>
    /// Writes the specified error.
    /// </summary>
    /// <param name="message">The error to write.</param>
    /// <param name="waitForUser">True to wait for the user to press any key.</param>
    internal static void WriteError(string message, bool waitForUser)
    {
      WriteError(message, waitForUser, null);
    }


    /// <summary>
    /// Writes the specified error.
    /// </summary>
    /// <param name="message">The error to write.</param>
    /// <param name="ex">The exception associated with this error.</param>
    internal static void WriteError(string message, Exception ex)
    {
      WriteError(message, false, ex);
    }

    /// <summary>
    /// Writes the specified error.
    /// </summary>
    /// <param name="message">The error to write.</param>
    /// <param name="waitForUser">True to wait for the user to press any key.</param>
    /// <param name="ex">The exception associated with this error.</param>
    internal static void WriteError(string message, bool waitForUser, Exception ex)
    {
      var oldColor = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Red;

      Write(message);
      Console.WriteLine();

      if (ex != null)
      {
        // Lists the exception and every inner exception down the chain, each with its type name
        // and message, inside braces.
        Console.WriteLine("{");
        while (ex != null)
        {
          Console.WriteLine(" Exception:" + ex.GetType().Name);
          Console.WriteLine(" Message:" + ex.Message);
          ex = ex.InnerException;
        }
        Console.WriteLine("}");
      }

      if (waitForUser)
      {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("Press any key to exit");
        Console.ReadKey(true);
      }

      Console.ForegroundColor = oldColor;
    }

    /// <summary>
    /// Waits for a key press from the user.
    /// </summary>
    /// <returns>The key the user has pressed.</returns>
    internal static ConsoleKey GetKey()
    {
      return GetKey(null);
    }

    /// <summary>
    /// Waits for a key press from the user.
    /// </summary>
    /// <param name="prompt">The prompt to use.</param>
    /// <returns>The key the user has pressed.</returns>
    internal static ConsoleKey GetKey(string prompt)
    {
      if (!string.IsNullOrEmpty(prompt))
      {
        Console.Write(prompt);
      }

      return Console.ReadKey(true).Key;
    }

    /// <summary>
    /// Waits for a key press from the user that is contained in the specified characters.
    /// </summary>
    /// <param name="allowedChars">The allowed characters.</param>
    /// <returns>The constrained key the user has pressed.</returns>
    internal static ConsoleKey GetKeyConstrained(string allowedChars)
    {
      return GetKeyConstrained(null, allowedChars);
    }

    /// <summary>
    /// Waits for a key press from the user that is contained in the specified characters.
    /// </summary>
    /// <param name="prompt">The prompt to use.</param>
    /// <param name="allowedChars">The allowed characters.</param>
    /// <returns>The constrained key the user has pressed.</returns>
    internal static ConsoleKey GetKeyConstrained(string prompt, string allowedChars)
    {
      if (!string.IsNullOrEmpty(prompt))
      {
        Write(prompt);
      }

      // The comparison ignores case: both the allowed set and the typed character are upper-cased.
      // Escape always returns, even when it is not allowed. allowedChars must not be null.
      allowedChars = allowedChars.ToUpperInvariant();
      ConsoleKeyInfo info;
      do
      {
        info = Console.ReadKey(true);
        if (info.Key == ConsoleKey.Escape)
          return ConsoleKey.Escape;
      } while (!allowedChars.Contains(info.KeyChar.ToString(CultureInfo.InvariantCulture).ToUpperInvariant()));

      return info.Key;
    }

    /// <summary>
    /// Waits for the user to input a string.
    /// </summary>
    /// <param name="prompt">The prompt to use.</param>
    /// <param name="defaultValue">The default value to use.</param>
    /// <returns>The string the user has entered.</returns>
    internal static string GetString(string prompt, string defaultValue)
    {
      return GetStringInternal(prompt, defaultValue, false);
    }

    internal static string GetStringNewLine(string prompt, string defaultValue)
    {
      return GetStringInternal(prompt, defaultValue, true);
    }

    private static string GetStringInternal(string prompt, string defaultValue, bool inputOnNewLine)
    {
      var oldColor = Console.ForegroundColor;

      if (defaultValue == null)
      {
        defaultValue = string.Empty;
      }

      if (!string.IsNullOrEmpty(prompt))
      {
        if (string.IsNullOrEmpty(defaultValue))
        {
          Write(prompt);
        }
        else
        {
          Write(prompt);
          Console.Write(" (");
          Console.ForegroundColor = System.ConsoleColor.DarkCyan;
          Console.Write(defaultValue);
          Console.ForegroundColor = oldColor;
          Console.Write(")");
        }
      }

      if (inputOnNewLine)
      {
        Console.WriteLine(": ");
      }
      else
      {
        Console.Write(": ");
      }

      Console.ForegroundColor = ConsoleColor.Green;
      var result = string.Empty;

      while (true)
      {
        var key = Console.ReadKey(true);
        // Enter returns what was typed, even when that is empty, so an empty answer does not fall
        // back to the default.
        if (key.Key == ConsoleKey.Enter)
        {
          Console.WriteLine();
          break;
        }

        // Escape cancels the typed text and returns the default value, which is an empty string
        // when none was given.
        if (key.Key == ConsoleKey.Escape)
        {
          result = defaultValue;
          Console.WriteLine();
          break;
        }

        // Cursor movement keys and Delete are ignored, because editing happens only at the end of
        // the line.
        if (key.Key == ConsoleKey.Delete ||
          key.Key == ConsoleKey.LeftArrow ||
          key.Key == ConsoleKey.UpArrow ||
          key.Key == ConsoleKey.DownArrow ||
          key.Key == ConsoleKey.RightArrow)
        {
          continue;
        }

        if (key.Key == ConsoleKey.Backspace)
        {
          if (result.Length > 0)
          {
            result = result.Substring(0, result.Length - 1);
            BackSpace();
          }
          continue;
        }

        result += key.KeyChar;
        Console.Write(key.KeyChar);
      }

      // Keys still buffered after the answer is taken are discarded, so they do not leak into the
      // next prompt.
      while (Console.KeyAvailable)
        Console.ReadKey();

      Console.ForegroundColor = oldColor;
      return result;
    }

    /// <summary>
    /// Prints dots to the console to create a waiting animation.
    /// Default of 3
    /// </summary>
    public static void DotDotDot()
    {
      UI.DotDotDot(3);
    }

    public static void DotDotDot(int count)
    {
      for (int i = 0; i < count; i++)
      {
        Console.Write('.');
      }
    }
    #endregion
    public static void BackSpace()
    {
      // Steps back one column, blanks it and steps back again. This does nothing at column 0, so
      // it cannot erase back onto the previous line.
      if (Console.CursorLeft > 0)
      {
        Console.CursorLeft -= 1;
        Console.Write(" ");
        Console.CursorLeft -= 1;
      }
    }
  }
}
