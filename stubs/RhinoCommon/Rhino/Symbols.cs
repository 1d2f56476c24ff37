// Stand-in for the host SDK: Rhino.Symbols (special characters used in user-interface text).
namespace Rhino
{
  public static class Symbols
  {
    public const char DegreeSymbol = '\u00B0';
  }
}
