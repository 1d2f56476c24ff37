// Stand-in for the Ed (Monaco) editor control's file server (Ed.Core): the control's page files (html,
// scripts, styles) are not in the repository, so no uri has content.
namespace Ed.Core
{
  public static class EdProxy
  {
    public static string GetContent(string uri) => null;
  }
}
