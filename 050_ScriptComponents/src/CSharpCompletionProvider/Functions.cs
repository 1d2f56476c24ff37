using System;
using System.Collections.Generic;
using System.Linq;

namespace CSharpCompletionProvider
{
    
/// <summary>
/// Helpers for completion ranking and preselection; every method accepts null or empty text and
/// returns an empty or default result instead of throwing.
/// </summary>
internal static class Functions
    {
        private static char[] splitChars = { ' ', '\t', '(', '[', '\n', '\r' };

    /// <summary>
    /// Checks if the text before the cursor ends with "=" or "new".
    /// If yes, it will strip off the "new" from the end, remove any spaces and then the "="
    /// and then it will return the word in front of the assigned name
    /// e.g.  "Foo bar = new " will return "Foo"
    /// </summary>
    /// <param name="code">The current code i.e. the text before the cursor</param>
    /// <returns>[0] false or true if something was found, [1] the word found, else null </returns>
        internal static (bool found, string possibleLabel) LastWordBeforeAssignment(string code)
    {    //Will parse out word before '=' @ end of code (w/ optional new)
        if (string.IsNullOrWhiteSpace(code)) return default; //Nothing in code
        string iCode = code.TrimEnd();

        // "new" on its own also passes, so "Foo bar = new" and "Foo bar =" are both handled.
        if (!iCode.EndsWith("=") && !iCode.EndsWith("new"))
            return default; //Not the correct ends

        if (iCode.EndsWith("new")) //so can handle 'a = '
            iCode = iCode.Substring(0, iCode.Length - 3).TrimEnd();
        if (iCode.Length == 0) return default; //nothing left before "new"
        // Drops the last character, expected to be '='; with only "new" at the end this removes
        // whatever came before it.
        iCode = iCode.Substring(0, iCode.Length - 1).TrimEnd(); //chomp off '='
        //after chomp make sure anything left
        if (!iCode.Contains(" "))
            return default; //only one word left - shouldn't be
        // Cuts off the assigned name, e.g. "Foo bar" becomes "Foo", then the last split token is
        // the type.
        iCode = iCode.Substring(0, iCode.LastIndexOf(" "));
        string[] words = iCode.Split(splitChars);
        
        return (true, words.Last());
    }

        /// <summary>
        /// Possibly selects a completion item based on the contents and code
        /// </summary>
        /// <param name="code">The code so far, just up to the cursur</param>
        /// <param name="label">The completion item's label</param>
        /// <returns>True if the item could/should be preselected</returns>
    internal static bool Preselect(string code, string label)
    {
        bool selDone = false; //We haven't selected anything

        if (string.IsNullOrWhiteSpace(code))
        {
            return selDone;
        }
        else if (!(code.TrimEnd().EndsWith("=") || code.TrimEnd().EndsWith("new")))
        {
            return selDone;
        }
        else if (string.IsNullOrWhiteSpace(label))
        {
            return selDone;
        }
        else
        {
            var (found, likelyLabel) = LastWordBeforeAssignment(code);
            if(!found) return selDone;
            // Matches by suffix, so label "Bar" preselects for "Foo.Bar baz = new", and "List" for
            // "MyList x =".
            selDone = likelyLabel.EndsWith(label);
        }
        return selDone;
    }

    internal static List<string> TextAsLines(string text)
    {  //Creates a list of the non-empty lines from the editor
        // Blank lines are dropped, so line numbers count only non-empty lines, not editor lines.
        var lines = (text ?? "").Split(new[] { '\r', '\n' }).Where(ln => !string.IsNullOrWhiteSpace(ln));
        return lines?.ToList() ?? new List<string>();
    }
  
    internal static string TextBeforePosition(string text, int lineNumber, int column)
    {
        if (string.IsNullOrEmpty(text)) return "";
        List<string> lines = TextAsLines(text);
        if (lineNumber < 1 || lineNumber > lines.Count) return "";
        if (column < 1) return "";
        // Column is clamped to the line length, so a column past the end takes the whole line.
        column = Math.Min(column, lines[lineNumber - 1].Length);
        // Lines are joined with "\n" whatever the original line breaks were.
        return lines.Take(lineNumber)
            .Select((ln, idx) => idx + 1 == lineNumber ? ln.Substring(0, column) : ln)
            .Aggregate((a, b) => a + "\n" + b);
    }


    /// <summary>
    /// The leading underscore sorts these keys before plain labels, e.g. ("b","Rhino") gives
    /// "_b_Rhino".
    /// </summary>
    private static string sortKey(string s, string label) => $"_{s}_{label}"; //forces items to sort to the top

    private static string sortUsing(string u)
    {  //sorts ordering of the using directive below
        switch (u)
        {
            // Fixed order for using completions: System, Rhino, Grasshopper, Eto, then all others
            // alphabetically.
            case "System": return sortKey("a", "System");
            case "Rhino": return sortKey("b", "Rhino");
            case "Grasshopper": return sortKey("c", "Grasshopper");
            case "Eto": return sortKey("d", "Eto");
            default: return sortKey("z", u);
        }
    }

    /// <summary>
    /// Puts namespaces of a "using " first, local variables and parameters next, snippets next, Rhino items next, other stuff last
    /// </summary>
    /// <param name="details">document.details e.g. "Module System.Section6 , Snippet", returned from EdCompletionItem</param>
    /// <param name="label">The label of the item the details property, belongs to.</param>
    /// <returns>The text used to sort the item</returns>
        internal static string sortText(string details, string label, bool isUsingDirective)
    {
        // Lower-cased before matching, so every test below must use lower-case text.
        details = details?.ToLower() ?? ""; //make no difference if lower or upper case letters
        if (isUsingDirective && details.Contains("namespace")) return sortUsing(label);
        // The args parameter of Main is demoted to the bottom group, ahead of the general
        // parameter rule.
        if (details == "(parameter) string[] args") return sortKey("z", label);
                                                                                     //other variables, parameters
        else if (details.Contains("(local variable)") || details.Contains("(parameter)")) return sortKey("_a", label);
        else if (details.Contains("snippet")) return sortKey("b", label);
        /*RHINO or outside item */
        else if (details.Contains("rhino")) return sortKey("c", label);
        else return sortKey("z", label);

    }

    /// <summary>
    /// Checks if a line is a using directive
    /// </summary>
    /// <param name="line">The line to check</param>
    /// <returns>True if the line starts with "using" and contains no "("</returns>
    internal static bool LineIsAUsingDirective(string line)
    {
        bool iUsingDirective;
        //because we mostly send in 1 line at a time doesn't seem to need a regex match
        if (line?.Trim()?.StartsWith("using") == true && line?.Trim().Contains("(") == false) iUsingDirective = true;
        else iUsingDirective = false;

        return iUsingDirective;
    }

    internal static string LineFromPosition(string text, int position)
    {
        return null;
    }
    
    /// <summary>
    /// Returns the index of the parameter set where the cursor currently sits
    /// </summary>
    /// <param name="spans">A list of tuples with the start and end indicies of each set of parameters</param>
    /// <param name="position">The character position of the cursor</param>
    /// <returns>The index of the parameter set, 0 if not found, 0... [i]</returns>
    internal static int ActiveParameterIndex(IEnumerable<(int index0, int index1)> spans, int position)
    {
        // First finds a parameter set whose inclusive [index0, index1] span holds the cursor.
        var match = spans.Select((s, idx) => (idx, range: (position >= s.index0 && position <= s.index1)))
                      .FirstOrDefault(t => t.range);
        // Otherwise checks the gaps between consecutive spans; a gap after span i yields i + 1,
        // e.g. spans (0,5),(10,15) and position 7 give 1. No match at all gives 0.
        if (!match.range)
            match = spans.Zip(spans.Skip(1), (f, s) => (f, s))
                      .Select(pair => (index0: pair.f.index1, index1: pair.s.index0))
                      .Select((s, idx) => (idx + 1, range: (position >= s.index0 && position <= s.index1)))
                      .FirstOrDefault(t => t.range);
        return match.idx;
    }

        /// <summary>
        /// Checks the word before the cursor. Currently always lets everything continue.
        /// </summary>
        /// <returns>True if everything should continue as normal</returns>
    internal static bool WordBeforeCursorCouldBe_this(string code, int cursorPosition)
    {
        return true;
    }
}
}
