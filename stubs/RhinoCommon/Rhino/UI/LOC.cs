// Stand-in for the host SDK: Rhino.UI.LOC, short forms of Localization. The stand-in runs in English.
namespace Rhino.UI
{
  public static class LOC
  {
    public static string STR(string english) => english;
    public static string STR(string english, object assemblyFromObject) => english;
    public static string COMMANDNAME(string english) => english;
    public static LocalizeStringPair CON(string english) => new LocalizeStringPair(english, english);
    public static LocalizeStringPair COV(string english) => new LocalizeStringPair(english, english);
  }
}
