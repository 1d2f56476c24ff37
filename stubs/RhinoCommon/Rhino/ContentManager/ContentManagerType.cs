// Stand-in for the host SDK: Rhino.ContentManager.ContentManagerType, a kind of content the host installs.
namespace Rhino.ContentManager
{
  public enum ContentManagerType
  {
    Templates,
  }
}
