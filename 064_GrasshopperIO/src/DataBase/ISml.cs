/*
 * Write-only counterpart of IBinary, sending output to an SmlWriter instead.
 */
namespace GrasshopperIO.DataBase
{
  public interface ISml
  {
    void Write(SmlWriter writer, WriteContext context);
  }
}
