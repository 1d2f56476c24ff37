/*
 * Holds the reserved item name under which storables keep their type Guid.
 */
namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    internal static readonly Name IdentifierLocation = new Name("__ioid");
  }
}
