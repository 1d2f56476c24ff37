namespace Grasshopper2.Data.Rules
{
  /// <summary>
  /// Combines rules; the trailing comments give the logic symbol used in notation.
  /// </summary>
  public enum RuleOperator
  {
    Conjunction, // AND:  ^
    Disjunction  // OR:   v
  }
}
