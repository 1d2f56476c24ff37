/*
 * Contract for round-tripping a type through binary streams with context objects.
 */
using System.IO;

namespace GrasshopperIO.DataBase
{
  public interface IBinary
  {
    void Write(BinaryWriter writer, WriteContext context);
    void Read(BinaryReader reader, ReadContext context);
  }
}
