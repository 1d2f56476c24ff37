using Grasshopper2.Types;
using static Grasshopper2.Prose;
using System;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Generic exception type for expression method syntax error detection.
  /// </summary>
  public sealed class ExpressionMethodException : Exception
  {
    /// <summary>
    /// Creates a new expression method exception.
    /// </summary>
    public ExpressionMethodException(string message, object value) : base(Format(message, value))
    {
    }

    /// <summary>
    /// Produces text like "… type 'point'" for a non-null value, or "type 'null'" when value is
    /// null.
    /// </summary>
    static string Format(string message, object value)
    {
      string type = "null";
      if (value is not null)
      {
        type = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      }

      // Only the literal "{type}" placeholder is replaced; a message without it is returned
      // unchanged, and every occurrence is substituted.
      return message.Replace("{type}", $"type '{type}'");
    }
  }
}
