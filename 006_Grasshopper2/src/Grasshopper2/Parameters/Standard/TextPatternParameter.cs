/*
 * Defines a parameter whose string values are text patterns, along with two settings that decide
 * how a pattern is tested against text: the pattern kind and case sensitivity. Both settings
 * default to wildcard and case-insensitive, are saved and loaded in a fixed order, and are edited
 * through two rows of radio toggles in the input panel. A toggle that really changes a setting
 * re-solves the parameter through the document. The static Match turns every kind into a regular
 * expression, runs it under the culture of the given language, and returns the capture groups as
 * fragments. The instance Match passes in the stored settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-2f89-4cd9-884c-63cd4f5368b8"), Author("JaneRoe")]
public class TextPatternParameter : Parameter<string>
{
    #region Constructor

    /// <summary>
    /// Chains to the Nomen constructor, so the wildcard and case-insensitive defaults set there
    /// also apply to parameters made this way.
    /// </summary>
    public TextPatternParameter() : this(new("Text Pattern", "Text Pattern. A search or text matching pattern used in text comparisons.", "Params", "Data", 0, Rank.Hidden, null), Access.Tree) { }

    public TextPatternParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {
      this.PatternKind = TextPatternKind.Wildcard;
      this.CaseSensitive = false;
    }

    /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
    public TextPatternParameter(string name, string userName, string info, Access access = Access.Tree) : this(new(name, info), access)
    {
      // Set after chaining, because the Nomen passed on is built only from name and info.
      this.UserName = userName;
    }

    #endregion

    #region Serialisation

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // The keys and their order must match the reader constructor. The kind is written as its
      // integer value, so renumbering TextPatternKind members would change how existing files
      // load.
      writer.Boolean("CaseSensitive", this.CaseSensitive);
      writer.Integer32("PatternKind", (int)this.PatternKind);
    }

    public TextPatternParameter(IReader reader) : base(reader)
    {
      this.CaseSensitive = reader.Boolean("CaseSensitive");
      // The integer is cast without a range check, so for a value that is not a TextPatternKind
      // member, Match reaches its closing ArgumentException unless the pattern is empty.
      this.PatternKind = (TextPatternKind)reader.Integer32("PatternKind");
    }

    #endregion

    #region Members

    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.TextPattern;

    public TextPatternKind PatternKind { get; set; }

    public bool CaseSensitive { get; set; }
    #endregion

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      // Base panel content comes first, so the "Data" category exists when the pattern category is
      // moved below it.
      this.AppendPatternToInputPanel(panel);
    }

    private void AppendPatternToInputPanel(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("Pattern Behaviour"))
      {
        var casingBar = panel.AddBar(true);
        casingBar.ElementHeight = 20;

        var sensitiveNomen = new Nomen("Sensitive", "The pattern is case sensitive.", "Casing", "Casing", 0, Rank.Normal, null);
        var caseInsensitiveNomen = new Nomen("iNsEnSiTiVe", "The pattern is not case sensitive.", "Casing", "Casing", 0, Rank.Normal, null);

        // Acts only when the toggle is switched on and the setting actually differs, so a repeated
        // or switch-off call changes nothing and triggers no re-solution.
        void UpdateCaseSensitivity(bool state)
        {
          if (state && !this.CaseSensitive)
          {
            this.CaseSensitive = true;
            // With no document, the new setting is still kept, but no expiry is scheduled.
            this.Document?.Solution.DelayedExpire(this);
          }
        }

        void UpdateCaseInsensitivity(bool state)
        {
          if (state && this.CaseSensitive)
          {
            this.CaseSensitive = false;
            this.Document?.Solution.DelayedExpire(this);
          }
        }
        // Each toggle starts from the current setting, so exactly one of the pair is on.
        var sensitiveToggle = casingBar.AddRadioToggle(null, sensitiveNomen, this.CaseSensitive, UpdateCaseSensitivity);
        var caseInsensitiveToggle = casingBar.AddRadioToggle(null, caseInsensitiveNomen, !this.CaseSensitive, UpdateCaseInsensitivity);
        sensitiveToggle.OnColour = Eto.Drawing.OpenColor.Pink7;
        caseInsensitiveToggle.OnColour = Eto.Drawing.OpenColor.Grape7;

        var modeBar = panel.AddBar(true);
        modeBar.ElementHeight = 20;
        var equalsIcon = UI.Icon.AbstractIcon.FromName("ModifierEqualsPattern");
        var startsWithIcon = UI.Icon.AbstractIcon.FromName("ModifierStartsWithPattern");
        var containsIcon = UI.Icon.AbstractIcon.FromName("ModifierContainsPattern");
        var endsWithIcon = UI.Icon.AbstractIcon.FromName("ModifierEndsWithPattern");
        var wildcardIcon = UI.Icon.AbstractIcon.FromName("ModifierWildcardPattern");
        var regexIcon = UI.Icon.AbstractIcon.FromName("ModifierRegexPattern");

        var equalsNomen = new Nomen("Equality", "The text must match the pattern exactly.", "Matching", "Matching", 0, Rank.Normal, null);
        var startsWithNomen = new Nomen("Starts With", "The text must start with the pattern.", "Matching", "Matching", 0, Rank.Normal, null);
        var containsNomen = new Nomen("Contains", "The text must contain the pattern.", "Matching", "Matching", 0, Rank.Normal, null);
        var endsWithNomen = new Nomen("Ends With", "The text must end with the pattern.", "Matching", "Matching", 0, Rank.Normal, null);
        var wildcardNomen = new Nomen("Wildcards", "The text must match the wildcard pattern.", "Matching", "Matching", 0, Rank.Normal, null);
        var regexNomen = new Nomen("Regex", "The text must match the Regex pattern.", "Matching", "Matching", 0, Rank.Normal, null);

        // Shared by all six kind toggles with the same on-and-different rule as the casing
        // handlers.
        void UpdateKind(bool state, TextPatternKind kind)
        {
          if (state && this.PatternKind != kind)
          {
            this.PatternKind = kind;
            this.Document?.Solution.DelayedExpire(this);
          }
        }

        // Each lambda passes its own fixed kind, so one handler serves every toggle.
        var equalsToggle = modeBar.AddRadioToggle(equalsIcon, equalsNomen, this.PatternKind == TextPatternKind.Equals, s => UpdateKind(s, TextPatternKind.Equals));
        var startsWithToggle = modeBar.AddRadioToggle(startsWithIcon, startsWithNomen, this.PatternKind == TextPatternKind.StartsWith, s => UpdateKind(s, TextPatternKind.StartsWith));
        var containsToggle = modeBar.AddRadioToggle(containsIcon, containsNomen, this.PatternKind == TextPatternKind.Contains, s => UpdateKind(s, TextPatternKind.Contains));
        var endsWithToggle = modeBar.AddRadioToggle(endsWithIcon, endsWithNomen, this.PatternKind == TextPatternKind.EndsWith, s => UpdateKind(s, TextPatternKind.EndsWith));
        var wildcardToggle = modeBar.AddRadioToggle(wildcardIcon, wildcardNomen, this.PatternKind == TextPatternKind.Wildcard, s => UpdateKind(s, TextPatternKind.Wildcard));
        var regexToggle = modeBar.AddRadioToggle(regexIcon, regexNomen, this.PatternKind == TextPatternKind.Regex, s => UpdateKind(s, TextPatternKind.Regex));

        equalsToggle.OnColour = Eto.Drawing.OpenColor.Blue3;
        startsWithToggle.OnColour = Eto.Drawing.OpenColor.Indigo3;
        containsToggle.OnColour = Eto.Drawing.OpenColor.Violet3;
        endsWithToggle.OnColour = Eto.Drawing.OpenColor.Grape3;
        wildcardToggle.OnColour = Eto.Drawing.OpenColor.Pink3;
        regexToggle.OnColour = Eto.Drawing.OpenColor.Red3;
      }

      // Runs after the using block has closed the category.
      panel.MoveCategoryBelow("Pattern Behaviour", "Data");
    }

    public bool Match(string text, string pattern, Language language, [NotNullWhen(true)] out string[] fragments)
    {
      return Match(text, pattern, language, this.PatternKind, this.CaseSensitive, out fragments);
    }

    /// <summary>
    /// An empty or null pattern matches only empty or null text: pattern "" with text "abc" gives
    /// false, and with text "" gives true, with no fragments in either case.
    /// </summary>
    public static bool Match(string text, string pattern, Language language, TextPatternKind kind, bool caseSensitive, [NotNullWhen(true)] out string[] fragments)
    {
      if (string.IsNullOrEmpty(pattern))
      {
        fragments = Array.Empty<string>();
        return string.IsNullOrEmpty(text);
      }
      // Null text is treated as empty only once the pattern is known to be non-empty.
      text ??= string.Empty;

      // This culture supplies the wildcard separators and also serves as the current culture while
      // the regex runs.
      var cultureInfo = language.Info();
      switch (kind)
      {
        case TextPatternKind.Equals:
          // Regex.Escape makes metacharacters literal, so pattern "a.b" becomes "^a\.b$", which
          // matches "a.b" but not "axb".
          pattern = "^" + Regex.Escape(pattern) + "$";
          goto case TextPatternKind.Regex;
        case TextPatternKind.Contains:
          // The two groups become the fragments around the pattern: with "lo" on "hello world",
          // group 1 is "hel" and group 2 is " world".
          pattern = "^(.*)" + Regex.Escape(pattern) + "(.*)$";
          goto case TextPatternKind.Regex;
        case TextPatternKind.StartsWith:
          // StartsWith yields a single fragment with the remainder after the pattern, and EndsWith
          // a single fragment with the text before it.
          pattern = "^" + Regex.Escape(pattern) + "(.*)$";
          goto case TextPatternKind.Regex;
        case TextPatternKind.EndsWith:
          pattern = "^(.*)" + Regex.Escape(pattern) + "$";
          goto case TextPatternKind.Regex;
        case TextPatternKind.Wildcard:
          // The culture's decimal and group separators are passed to the wildcard conversion
          // together with the pattern.
          var decSym = cultureInfo.NumberFormat.NumberDecimalSeparator;
          var groupSym = cultureInfo.NumberFormat.NumberGroupSeparator;
          pattern = Prose.ConvertWildcardToRegexWithGroups(pattern, decSym, groupSym);
          goto case TextPatternKind.Regex;
        case TextPatternKind.Regex:
          {
            // Stays empty when the match fails or the pattern has no capture groups.
            fragments = Array.Empty<string>();

            var originalCulture = CultureInfo.CurrentCulture;

            try
            {
              // The culture swap is undone in finally, so an invalid pattern (ArgumentException)
              // or a timeout (RegexMatchTimeoutException) still restores the caller's culture.
              CultureInfo.CurrentCulture = cultureInfo;

              var regexOptions = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
              // Singleline lets '.' match newlines, so the (.*) groups can span multi-line text.
              regexOptions |= RegexOptions.Singleline;

              // The 30-second timeout limits how long a pathological pattern can run before Regex
              // throws.
              var match = Regex.Match(
                text,
                pattern,
                regexOptions,
                TimeSpan.FromSeconds(30d));

              // Group 0 is the whole match, so fragments hold groups 1 through n in order. A group
              // that took part in no match contributes an empty string.
              if (match.Success && match.Groups.Count > 1)
              {
                fragments = new string[match.Groups.Count - 1];

                for (var i = 1; i < match.Groups.Count; i++)
                  fragments[i - 1] = match.Groups[i].Value;
              }

              return match.Success;
            }
            finally
            {
              CultureInfo.CurrentCulture = originalCulture;
            }
          }
      }

      // Reached only for a kind value outside the switch cases.
      throw new ArgumentException("Unknown pattern type: " + kind);
    }
  }
