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
    public int CurrentListOptionIndex { get; internal set; } = -1;

    internal string[] ListValues;
    internal OptionToggle Toggle;
    internal OptionInteger Integer;
    internal OptionDouble Double;
    internal OptionColor Color;
  }
}
