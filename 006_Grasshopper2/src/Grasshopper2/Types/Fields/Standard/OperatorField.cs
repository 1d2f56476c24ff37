/*
 * Base for fields built from other fields. It keeps the operands in a read-only array that
 * subclasses reach through the indexer, and it serialises that array under one key. When nulls are
 * not removed, any null operand is rejected.
 */
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard;

public abstract class OperatorField : Field
{
  protected OperatorField(bool removeNulls, params Field[] operands)
  {
    // With removeNulls set, null operands are dropped silently. Otherwise the first null one
    // throws, so the array never holds null.
    if (removeNulls)
      operands = operands.RemoveAll(f => f == null);
    else
      for (var i = 0; i < operands.Length; i++)
        if (operands[i] == null)
          throw new ArgumentNullException(nameof(operands));

    _operands = operands;
  }

  private readonly Field[] _operands;

  public int Count => _operands.Length;

  public Field this[int index] => _operands[index];

  /// <summary>
  /// Reads the array written by Store under the same "_operands" key.
  /// </summary>
  public OperatorField(GrasshopperIO.IReader reader) => _operands = reader.StorableArray<Field>("_operands");

  public override void Store(GrasshopperIO.IWriter writer) => writer.StorableArray("_operands", _operands);
}
