/*
 * Classifies parser tokens as comparison, boolean or bracket tokens, and maps operator tokens onto
 * the metadata Operator and boolean filter enums. Both mapping methods throw for any token outside
 * their own set.
 */
using System;
using Grasshopper2.Data.Meta;

namespace Grasshopper2.Display;

static class TokenExtensions
{
  /// <summary>
  /// This range test is correct only while the comparison tokens are declared as one unbroken block
  /// from Equal to LargerOrEqual.
  /// </summary>
  internal static bool IsComparisonOperator(this Token token) => token is >= Token.Equal and <= Token.LargerOrEqual;

  /// <summary>
  /// Matches Or, And and Xor by name, so their declaration order does not matter.
  /// </summary>
  internal static bool IsBooleanOperator(this Token token) => token is Token.Or or Token.And or Token.Xor;

  internal static bool IsOperator(this Token token) => IsBooleanOperator(token) || IsComparisonOperator(token);

  internal static bool IsBracket(this Token token) => token is Token.RoundOpen or Token.RoundClose;

  internal static Operator ToMetaOperator(this Token token) => token switch
  {
    Token.Equal => Operator.Equals,
    Token.Unequal => Operator.NotEquals,
    Token.Smaller => Operator.SmallerThan,
    Token.SmallerOrEqual => Operator.SmallerThanOrEqual,
    Token.Larger => Operator.LargerThan,
    Token.LargerOrEqual => Operator.LargerThanOrEqual,
    _ => throw new InvalidOperationException($"The '{token}' token is not a kind of operator.")
  };

  /// <summary>
  /// A token that is not boolean throws InvalidCastException here, not the
  /// InvalidOperationException of ToMetaOperator, so check IsBooleanOperator before calling.
  /// </summary>
  internal static RuleFilter.BooleanFilter.BOP ToBooleanOperator(this Token token) => token switch
  {
    Token.Or => RuleFilter.BooleanFilter.BOP.OR,
    Token.And => RuleFilter.BooleanFilter.BOP.AND,
    Token.Xor => RuleFilter.BooleanFilter.BOP.XOR,
    _ => throw new InvalidCastException()
  };
}
