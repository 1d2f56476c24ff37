// Stand-in for the host SDK: Rhino.DocObjects.InstanceDefinitionUpdateType, how a block definition is kept.
namespace Rhino.DocObjects
{
  public enum InstanceDefinitionUpdateType
  {
    Static = 0,
    Embedded = 1,
    LinkedAndEmbedded = 2,
    Linked = 3
  }
}
