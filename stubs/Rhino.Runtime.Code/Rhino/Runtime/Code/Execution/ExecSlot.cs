// Stand-in for the host scripting core (Rhino.Runtime.Code): a variable of a traced run.

namespace Rhino.Runtime.Code.Execution;

public class ExecSlot
{
  public ExecSlot(ExecSlotIdentity id, ExecValue value)
  {
    Id = id;
    Value = value;
  }

  public ExecSlot(ExecSlotIdentity id, ExecExpression expression, object value)
    : this(id, new ExecValue(expression, value)) { }

  public ExecSlotIdentity Id { get; }
  public ExecValue Value { get; }
  public ExecExpression Expression => Value.Expression;

  public string GetTypeRepr(bool full) => Value.GetTypeRepr(full);

  public override string ToString() => $"{Id} = {Value}";
}
