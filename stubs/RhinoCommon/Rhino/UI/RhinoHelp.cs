// Stand-in for the host SDK: Rhino.UI.RhinoHelp. No help browser here: the page asked for is written to the console.
namespace Rhino.UI
{
  public static class RhinoHelp
  {
    public static bool Show(string helpUrl)
    {
      RhinoApp.WriteLine("Help: " + helpUrl);
      return true;
    }
  }
}
