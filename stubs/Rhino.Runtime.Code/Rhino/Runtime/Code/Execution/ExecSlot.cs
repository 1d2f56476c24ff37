// Stand-in for the host scripting core (Rhino.Runtime.Code): a variable of a traced run.

namespace Rhino.Runtime.Code.Execution;

public class ExecSlot : ExecValue
{
  /// <summary>A variable is a value with a name: it evaluates and expands as its value.</summary>
  public ExecSlot(ExecSlotIdentity id, ExecValue value)
    : base(value.Expression, value.Value, value.Kind)
  {
    Id = id;
    Value = value;
  }

  public ExecSlot(ExecSlotIdentity id, ExecExpression expression, object value)
    : this(id, new ExecValue(expression, value)) { }

  public ExecSlotIdentity Id { get; }
  /// <summary>The value of the variable.</summary>
  public new ExecValue Value { get; }

  public override string ToString() => $"{Id} = {Value}";
}
