// Stand-in for the host SDK: Rhino.Input.Custom.GetBaseClass, the base of every command-line prompt.
// Answers come from HostInput: "" is Enter, an option name (or "Name=Value") picks an option, and the
// prompt's own kind (point, number, string, objects) is read by the subclass. No answer cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input.Custom
{
  public abstract class GetBaseClass : IDisposable
  {
    readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
    string m_prompt = string.Empty;
    bool m_accept_nothing, m_accept_number, m_accept_undo, m_accept_string;
    GetResult m_result = GetResult.NoResult;
    CommandLineOption m_option;
    string m_out_of_range; // why the last option value was refused, when it was a number past a limit
    internal Point3d m_point = Point3d.Unset;
    internal double m_number = double.NaN;
    internal string m_string;
    internal readonly List<ObjRef> m_objects = new List<ObjRef>();

    public void SetCommandPrompt(string prompt) => m_prompt = prompt ?? string.Empty;
    public void SetCommandPromptDefault(string defaultValue) => PromptDefault = defaultValue;
    internal string PromptDefault { get; set; }

    public void AcceptNothing(bool enable) => m_accept_nothing = enable;
    /// <summary>
    /// The acceptZero argument is ignored in this stub, so zero is taken like any other number; in
    /// Rhino, passing false makes the prompt refuse zero.
    /// </summary>
    public void AcceptNumber(bool enable, bool acceptZero) => m_accept_number = enable;
    public void AcceptUndo(bool enable) => m_accept_undo = enable;
    public void AcceptString(bool enable) => m_accept_string = enable;
    /// <summary>
    /// Empty in this stub, so no other command can run during the prompt; in Rhino this turns
    /// transparent commands on or off.
    /// </summary>
    public void EnableTransparentCommands(bool enable) { }

    int Add(CommandLineOption option)
    {
      m_options.Add(option);
      return option.Index;
    }

    public int AddOption(string englishOption) => Add(new CommandLineOption(m_options.Count + 1, englishOption));
    public int AddOption(string englishOption, string englishOptionValue) =>
      Add(new CommandLineOption(m_options.Count + 1, englishOption) { StringOptionValue = englishOptionValue });
    /// <summary>
    /// The hidden flag is dropped in this stub, so the option is treated like any other; in Rhino a
    /// hidden option is left out of the prompt text but can still be typed.
    /// </summary>
    public int AddOption(string englishOption, string englishOptionValue, bool hiddenOption) => AddOption(englishOption, englishOptionValue);
    public int AddOption(LocalizeStringPair optionName) => AddOption(optionName.English);
    /// <summary>
    /// The option value is dropped in this stub; Rhino shows it next to the option name.
    /// </summary>
    public int AddOption(LocalizeStringPair optionName, LocalizeStringPair optionValue) => AddOption(optionName.English);

    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) =>
      Add(new CommandLineOption(m_options.Count + 1, englishName) { Toggle = toggleValue });
    public int AddOptionToggle(LocalizeStringPair optionName, ref OptionToggle toggleValue) => AddOptionToggle(optionName.English, ref toggleValue);

    public int AddOptionInteger(string englishName, ref OptionInteger intValue) =>
      Add(new CommandLineOption(m_options.Count + 1, englishName) { Integer = intValue });
    public int AddOptionInteger(LocalizeStringPair optionName, ref OptionInteger intValue) => AddOptionInteger(optionName.English, ref intValue);
    public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => AddOptionInteger(englishName, ref intValue);

    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) =>
      Add(new CommandLineOption(m_options.Count + 1, englishName) { Double = numberValue });
    public int AddOptionDouble(LocalizeStringPair optionName, ref OptionDouble numberValue) => AddOptionDouble(optionName.English, ref numberValue);
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => AddOptionDouble(englishName, ref numberValue);

    public int AddOptionColor(string englishName, ref OptionColor colorValue) =>
      Add(new CommandLineOption(m_options.Count + 1, englishName) { Color = colorValue });
    public int AddOptionColor(LocalizeStringPair optionName, ref OptionColor colorValue) => AddOptionColor(optionName.English, ref colorValue);
    public int AddOptionColor(string englishName, ref OptionColor colorValue, string prompt) => AddOptionColor(englishName, ref colorValue);

    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
      Add(new CommandLineOption(m_options.Count + 1, englishOptionName) { ListValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });
    public int AddOptionList(LocalizeStringPair optionName, IEnumerable<LocalizeStringPair> listValues, int listCurrentIndex) =>
      AddOptionList(optionName.English, listValues.Select(v => v.English), listCurrentIndex);

    public void ClearCommandOptions() => m_options.Clear();

    public CommandLineOption Option() => m_result == GetResult.Option ? m_option : null;
    public int OptionIndex() => Option()?.Index ?? -1;

    public GetResult Result() => m_result;

    internal GetResult SetResult(GetResult result) => m_result = result;

    public Commands.Result CommandResult()
    {
      switch (m_result)
      {
        case GetResult.Cancel:
        case GetResult.NoResult: return Commands.Result.Cancel;
        case GetResult.ExitRhino: return Commands.Result.ExitRhino;
        default: return Commands.Result.Success;
      }
    }

    public Point3d Point() => m_point;
    public double Number() => m_number;
    public string StringResult() => m_string;

    /// <summary>Kind-specific reading of an answer; null when the answer does not fit this prompt.</summary>
    internal virtual GetResult? Interpret(string answer) => null;

    /// <summary>Reads answers until one fits (an unfitting answer is reported and the next one read).</summary>
    internal GetResult Read()
    {
      HostInput.g_active_gets++;
      var outer_kind = HostInput.g_active_kind;
      HostInput.g_active_kind = GetType();
      try
      {
        m_option = null;
        while (true)
        {
          var answer = HostInput.Next(m_prompt);
          if (answer == null)
            return m_result = GetResult.Cancel;
          var text = answer.Trim();
          if (text.Length == 0)
          {
            if (m_accept_nothing)
              return m_result = GetResult.Nothing;
            continue;
          }
          m_out_of_range = null;
          if (m_accept_undo && string.Equals(text, "Undo", StringComparison.OrdinalIgnoreCase))
            return m_result = GetResult.Undo;
          if (TryOption(text))
            return m_result = GetResult.Option;
          var fit = Interpret(text);
          if (fit.HasValue)
            return m_result = fit.Value;
          if (m_accept_number && TryParseNumber(text, out m_number))
            return m_result = GetResult.Number;
          if (m_accept_string)
          {
            m_string = text;
            return m_result = GetResult.String;
          }
          RhinoApp.WriteLine(m_out_of_range ?? "Unknown answer: " + text);
        }
      }
      finally
      {
        HostInput.g_active_gets--;
        HostInput.g_active_kind = outer_kind;
      }
    }

    internal static bool TryParseNumber(string text, out double value) =>
      double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    bool OutOfRange(string name, double value, double lower, double upper)
    {
      if (value < lower)
        m_out_of_range = string.Format(CultureInfo.InvariantCulture, "{0} must be at least {1}.", name, lower);
      else if (value > upper)
        m_out_of_range = string.Format(CultureInfo.InvariantCulture, "{0} must be at most {1}.", name, upper);
      return m_out_of_range != null;
    }

    bool TryOption(string text)
    {
      int eq = text.IndexOf('=');
      string name = (eq >= 0 ? text.Substring(0, eq) : text).Trim().TrimStart('_', '-');
      string value = eq >= 0 ? text.Substring(eq + 1).Trim() : null;
      var option = m_options.FirstOrDefault(o => string.Equals(o.EnglishName, name, StringComparison.OrdinalIgnoreCase));
      if (option == null)
        return false;
      if (option.Toggle != null)
      {
        if (value == null)
          option.Toggle.CurrentValue = !option.Toggle.CurrentValue;
        else if (string.Equals(value, option.Toggle.OnValue, StringComparison.OrdinalIgnoreCase))
          option.Toggle.CurrentValue = true;
        else if (string.Equals(value, option.Toggle.OffValue, StringComparison.OrdinalIgnoreCase))
          option.Toggle.CurrentValue = false;
        else
          return false;
      }
      else if (option.Integer != null)
      {
        value = value ?? HostInput.Next(option.EnglishName);
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) || OutOfRange(option.EnglishName, i, option.Integer.LowerLimit, option.Integer.UpperLimit))
          return false;
        option.Integer.CurrentValue = i;
      }
      else if (option.Double != null)
      {
        value = value ?? HostInput.Next(option.EnglishName);
        if (!TryParseNumber(value, out double d) || OutOfRange(option.EnglishName, d, option.Double.LowerLimit, option.Double.UpperLimit))
          return false;
        option.Double.CurrentValue = d;
      }
      else if (option.ListValues != null)
      {
        value = value ?? HostInput.Next(option.EnglishName);
        int index = Array.FindIndex(option.ListValues, v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
          return false;
        option.CurrentListOptionIndex = index;
      }
      else if (option.Color != null)
      {
        value = value ?? HostInput.Next(option.EnglishName);
        var parts = (value ?? string.Empty).Split(',');
        if (parts.Length != 3 || !parts.All(p => int.TryParse(p.Trim(), out int c) && c >= 0 && c <= 255))
          return false;
        option.Color.CurrentValue = System.Drawing.Color.FromArgb(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()));
      }
      m_option = option;
      return true;
    }

    /// <summary>
    /// Empty in this stub, since nothing is held outside managed memory; Rhino's Dispose frees the
    /// unmanaged getter.
    /// </summary>
    public void Dispose() { }
  }
}
