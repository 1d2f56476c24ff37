// Stand-in for the host SDK: Rhino.PlugIns.DescriptionType, the fields of a plug-in description.
namespace Rhino.PlugIns
{
  public enum DescriptionType
  {
    Email = 2,
    Organization = 5,
    WebSite = 7,
    Authors = 9,
    ContactInfo = 10,
    WebSiteUrl = 11
  }
}
