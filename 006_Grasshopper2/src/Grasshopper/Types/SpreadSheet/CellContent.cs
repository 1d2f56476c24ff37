/*
 * Defines a class whose only member is an empty parameterless constructor.
 */
using System.CodeDom;

namespace Grasshopper.Types.SpreadSheet
{
  public class CellContent
  {
    public CellContent()
    {

    }
  }
}
