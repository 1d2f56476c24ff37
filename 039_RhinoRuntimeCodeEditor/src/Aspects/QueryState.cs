/*
 * A Result tagged with where a query is reading from. Ok, QueryingLocals and QueryingConnection
 * are shared successful instances with empty messages, and Fail wraps an exception. Equality adds
 * the source check only when the other result is also a QueryState, so a plain Result compares by
 * base fields alone.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Registry;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class QueryState : Result
  {
    public static QueryState Ok { get; }
      = new QueryState(true, String.Empty);
    public static QueryState QueryingLocals { get; }
      = new QueryState(true, String.Empty)
      {
        QuerySource = QuerySource.Locals
      };
    public static QueryState QueryingConnection { get; }
      = new QueryState(true, String.Empty)
      {
        QuerySource = QuerySource.Connection
      };

    public static QueryState Fail(Exception exception) =>
      new QueryState(false, String.Empty, exception);

    public QuerySource QuerySource { get; protected set; }

    protected QueryState(bool? success, string message) :
      base(success, message) { }

    protected QueryState(bool? success, string message, Exception exception) :
      base(success, message, exception) { }

    public override bool Equals(Result<Exception> other)
    {
      return
        base.Equals(other) &&
        (
          (other as QueryState) is not QueryState query ||
          QuerySource == query.QuerySource
        );
    }
  }
}
