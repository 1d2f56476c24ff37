// Stand-in for the host SDK: Rhino.Input.Custom.CommandLineOption, an option offered at a prompt.
namespace Rhino.Input.Custom
{
  public class CommandLineOption
  {
    internal CommandLineOption(int index, string englishName)
    {
      Index = index;
      EnglishName = englishName;
    }

    public int Index { get; }
    public string EnglishName { get; }
    public string LocalName => EnglishName;
    /// <summary>The value shown beside the option's name (AddOption with a value), else null.</summary>
    public string StringOptionValue { get; internal set; }
    public int CurrentListOptionIndex { get; internal set; } = -1;

    internal string[] ListValues;
    internal OptionToggle Toggle;
    internal OptionInteger Integer;
    internal OptionDouble Double;
    internal OptionColor Color;
  }
}
