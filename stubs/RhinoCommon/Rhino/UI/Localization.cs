// Stand-in for the host SDK: Rhino.UI.Localization. The stand-in runs in English: every string is its
// own translation.
using System;

namespace Rhino.UI
{
  public static class Localization
  {
    /// <summary>
    /// Every overload here returns the English text as given, whatever the context id, key or
    /// language id set through SetLanguageId. This differs from the host, which returns the
    /// translation for its current language when that language is not English.
    /// </summary>
    public static string LocalizeString(string english, int contextId) => english;
    public static string LocalizeString(string english, object assemblyOrObject, int contextId) => english;

    public static string LocalizeDialogItem(object assemblyOrObject, string key, string english) => english;

    /// <summary>The string for the key; in English, the English text given.</summary>
    public static string Get(string key, string english) => english;

    public static int CurrentLanguageId { get; private set; } = 1033;
    public static bool RunningAsEnglish => CurrentLanguageId == 1033;
    public static void SetLanguageId(int id) => CurrentLanguageId = id;

    /// <summary>English name of a unit: e.g. "Millimeters", "millimeter", "mm".</summary>
    public static string UnitSystemName(UnitSystem units, bool capitalize, bool singular, bool abbreviate)
    {
      string name;
      if (abbreviate)
      {
        switch (units)
        {
          case UnitSystem.Microns: return "µm";
          case UnitSystem.Millimeters: return "mm";
          case UnitSystem.Centimeters: return "cm";
          case UnitSystem.Meters: return "m";
          case UnitSystem.Kilometers: return "km";
          case UnitSystem.Inches: return "in";
          case UnitSystem.Feet: return "ft";
          case UnitSystem.Yards: return "yd";
          case UnitSystem.Miles: return "mi";
        }
      }
      name = units.ToString();
      if (singular)
        name = name == "Feet" ? "Foot" : name == "Inches" ? "Inch" : name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
      return capitalize ? name : name.ToLowerInvariant();
    }

    public static LocalizeStringPair LocalizeCommandOptionName(string english, int contextId) => new LocalizeStringPair(english, english);
    public static LocalizeStringPair LocalizeCommandOptionValue(string english, int contextId) => new LocalizeStringPair(english, english);

    /// <summary>Compares as people sort names: runs of digits by value, letters without case.</summary>
    public static int LogicalSort(string x, string y)
    {
      x = x ?? string.Empty;
      y = y ?? string.Empty;
      int i = 0, j = 0;
      while (i < x.Length && j < y.Length)
      {
        if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
        {
          int si = i, sj = j;
          while (i < x.Length && char.IsDigit(x[i])) i++;
          while (j < y.Length && char.IsDigit(y[j])) j++;
          string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
          int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
          if (c != 0)
            return c;
        }
        else
        {
          int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
          if (c != 0)
            return c;
          i++;
          j++;
        }
      }
      return (x.Length - i).CompareTo(y.Length - j);
    }
  }
}
