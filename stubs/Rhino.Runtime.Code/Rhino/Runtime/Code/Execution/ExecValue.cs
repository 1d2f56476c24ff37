// Stand-in for the host scripting core (Rhino.Runtime.Code): the value of a variable of a traced run, expandable into its members.

namespace Rhino.Runtime.Code.Execution;

public class ExecValue
{
  protected readonly object m_value;
  protected readonly Dictionary<ExecExpression, ExecSlot> m_slots = new Dictionary<ExecExpression, ExecSlot>();
  protected bool m_expanded;
  protected bool m_unrolledSeqs;

  public ExecValue(ExecExpression expression, object value) : this(expression, value, ExecValueKind.Value) { }

  protected ExecValue(ExecExpression expression, object value, ExecValueKind kind)
  {
    Expression = expression;
    m_value = value;
    Kind = kind;
  }

  /// <summary>A value that could not be evaluated.</summary>
  public static ExecValue Errored(ExecExpression expression) => new ExecValue(expression, null, ExecValueKind.Errored);

  /// <summary>A value that is not there to evaluate (no debugger).</summary>
  public static ExecValue Missing(ExecExpression expression) => new ExecValue(expression, null, ExecValueKind.Missing);

  public ExecValueKind Kind { get; }

  /// <summary>True when the last expansion listed the items of a sequence.</summary>
  public bool IsUnrolled => m_unrolledSeqs;

  public string GetTypeRepr(bool full) => m_value is null ? "None" : full ? m_value.GetType().FullName : m_value.GetType().Name;

  public bool TryExpand(out ExecSlot[] slots, bool unrollSeqs)
  {
    slots = Expand(unrollSeqs);
    return slots.Length > 0;
  }

  public bool TryGetException(out Exception exception)
  {
    exception = m_value as Exception;
    return exception is not null;
  }

  public ExecExpression Expression { get; }
  public object Value => m_value;

  public bool TryGetValue<T>(out T value)
  {
    if (m_value is T t) { value = t; return true; }
    value = default;
    return false;
  }

  public bool CanExpand => m_value is not null && !(m_value is string) && !m_value.GetType().IsPrimitive;

  /// <summary>The public properties of the value as variables.</summary>
  public virtual ExecSlot[] Expand(bool unrollSeqs)
  {
    if (!CanExpand) return Array.Empty<ExecSlot>();
    if (m_expanded) return m_slots.Values.ToArray();
    foreach (var property in m_value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
    {
      object value;
      try { value = property.GetValue(m_value); }
      catch { continue; }
      var expression = Expression.EvalGet(property.Name);
      var id = new ExecSlotIdentity(ExecSlotKind.Attribute, ExecSlotAccess.Variable, property.PropertyType.Name, property.Name);
      if (TryCreateSlot(id, new ExecValue(expression, value), out var slot))
        m_slots[expression] = slot;
    }
    m_expanded = true;
    m_unrolledSeqs = unrollSeqs;
    return m_slots.Values.ToArray();
  }

  protected virtual bool TryCreateSlot(ExecSlotIdentity id, ExecValue value, out ExecSlot slot)
  {
    slot = new ExecSlot(id, value);
    return true;
  }

  public override string ToString() => m_value?.ToString() ?? "None";
}
