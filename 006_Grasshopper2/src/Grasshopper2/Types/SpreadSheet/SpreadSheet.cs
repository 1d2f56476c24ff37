/*
 * Declares four classes with no fields or behaviour beyond public parameterless constructors.
 */
namespace Grasshopper2.Types.SpreadSheet
{
  public class CellLocation
  {
    public CellLocation()
    {
    }
  }

  public class CellContent
  {
    public CellContent()
    {
    }
  }
  public class Table
  {
    public Table()
    {
    }
  }
  public class Spread
  {
    public Spread()
    {
    }
  }
}
