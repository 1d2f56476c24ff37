/*
 * STR returns the English text unchanged, with no lookup.
 */
namespace RhinoCodePlatform.Projects.UI
{
  public static class LOC
  {
    public static string STR(string english) => english;
  }
}
