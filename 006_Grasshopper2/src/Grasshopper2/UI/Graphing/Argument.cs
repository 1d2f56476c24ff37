using System;

using Eto.Drawing;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.UI.Graphing;


public sealed class ArgumentEventArgs : EventArgs
{
  public ArgumentEventArgs(FunctionArguments collection, int[] arguments)
  {
    Collection = collection;
    Arguments = arguments;
  }

  public FunctionArguments Collection { get; }
  public int[] Arguments { get; }
}

/// <summary>
/// Specifies the input and output parameters to a <see cref="FunctionUi"/>.
/// </summary>
public abstract class Argument : IStorable
{
  /// <summary>
  /// Marks an argument with no parent; int.MinValue can therefore never be used as an index.
  /// </summary>
  public const int UnsetIndex = int.MinValue;

  internal Argument(int index, int parent, Nomen nomen)
  {
    if (index == UnsetIndex)
      throw new ArgumentException($"The index may not be equal to {index}.");

    // An argument may not be its own parent.
    if (index == parent)
      throw new ArgumentException("The 'index' and 'parent' must be different.");

    Index = index;
    Parent = parent;

    Id = Guid.NewGuid();
    // A null nomen is replaced by a generic name built from the index.
    Nomen = nomen ?? new Nomen($"Argument {index}", $"Argument {index} for function.");
  }

  public event EventHandler<EventArgs>? ArgumentChanged;
  protected void OnArgumentChanged()
  {
    ArgumentChanged?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// The index of this argument.
  /// </summary>
  public int Index { get; }

  /// <summary>
  /// The index of the parent.
  /// </summary>
  public int Parent { get; }

  public Guid Id { get; }

  /// <summary>
  /// The name of this argument.
  /// </summary>
  public Nomen Nomen { get; set; }

  internal RectangleF Bounds { get; set; }

  #region casts

  /// <summary>
  /// Returns true if this is a vector argument.
  /// </summary>
  public bool IsVector => this is VectorArgument;

  /// <summary>
  /// Returns true if this is a scalar argument.
  /// </summary>
  public bool IsScalar => this is ScalarArgument;

  // General methods

  /// <summary>
  /// Attempts to convert this argument to a vector.
  /// </summary>
  /// <param name="vector"></param>
  /// <returns>True if the argument was a vector, otherwise false.</returns>
  public bool AsVector(out VectorArgument? vector)
  {
    vector = this as VectorArgument;
    return vector is not null;
  }

  /// <summary>
  /// Attempts to convert this argument to a scalar.
  /// </summary>
  /// <param name="scalar"></param>
  /// <returns>True if the argument was a scalar, otherwise false.</returns>
  public bool AsScalar(out ScalarArgument? scalar)
  {
    scalar = this as ScalarArgument;
    return scalar is not null;
  }

  /// <summary>
  /// Casts this to a VectorArgument or else throws an exception.
  /// </summary>
  /// <returns></returns>
  public Point2d ToVector()
  {
    // Throws InvalidCastException when this is not a VectorArgument.
    var vector = (VectorArgument)this;
    return vector.Location;
  }

  /// <summary>
  /// Casts this to a ScalarArgument. If it references another piece of geometry this method throws an exception.
  /// </summary>
  /// <returns></returns>
  public double ToScalar()
  {
    var scalar = (ScalarArgument)this;
    // A referenced scalar yields a number only when its referent is a constant or scalar function;
    // any other referent throws.
    if (scalar.IsReferenced)
    {
      if (scalar.Referent is ConstantFunction constant)
        return constant.Constant;

      if (scalar.Referent is ScalarFunction scalarFunction)
        return scalarFunction.A;

      throw new InvalidOperationException("The ToScalar method cannot be called on a Referent argument.");
    }
    else
      return (double)scalar.Number.Value;
  }

  /// <summary>
  /// Casts this to a <see cref="Function"/>.
  /// </summary>
  /// <returns></returns>
  public Function ToFunction()
  {
    // Throws InvalidCastException when this is not a ScalarArgument. An unreferenced number is
    // wrapped in a new ScalarFunction.
    var scalar = (ScalarArgument)this;
    if (scalar.IsReferenced)
    {
      return scalar.Referent!;
    }
    else
      return new ScalarFunction((double)scalar.Number.Value);
  }

  #endregion

  #region io

  /// <summary>
  /// The Id is read back instead of generated, so identity survives a save and load.
  /// </summary>
  protected Argument(IReader reader)
  {
    Id = reader.Guid128("Id");

    Index = reader.Integer32("Index");
    Parent = reader.Integer32("Parent");
    Nomen = reader.Storable<Nomen>("Nomen");
  }

  public virtual void Store(IWriter writer)
  {
    writer.Guid128("Id", Id);

    writer.Storable("Nomen", Nomen);
    writer.Integer32("Index", Index);
    writer.Integer32("Parent", Parent);
  }

  #endregion

}
