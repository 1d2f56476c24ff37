// Stand-in for the host SDK: Rhino.UI.IHelp, a window that names its help page.
namespace Rhino.UI
{
  public interface IHelp
  {
    string HelpUrl { get; }
  }
}
