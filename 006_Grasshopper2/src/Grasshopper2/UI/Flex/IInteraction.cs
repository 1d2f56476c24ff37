/*
 * Responder that also carries a name, an icon and whether it had an effect.
 */
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.Flex;

public interface IInteraction : IResponsive
{
  Nomen Nomen { get; }
  IIcon Icon { get; }
  bool HadEffect { get; }
}
